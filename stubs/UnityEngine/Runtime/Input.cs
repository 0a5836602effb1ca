// Stand-in for the Unity engine: Input, fed by the host (headless).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { Escape = 27 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        internal static Touch[] _touches = new Touch[0];
        internal static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();
        internal static bool _mouseHeld, _mouseUp, _mouseDown;
        internal static Vector3 _mousePosition;

        public static Touch[] touches { get { return _touches.ToArray(); } }

        public static int touchCount { get { return _touches.Length; } }

        public static bool GetKeyDown(KeyCode key) { return _keysDown.Contains(key); }

        /// <summary>
        /// Only the left button (0) is tracked in this stub; Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && _mouseHeld; }

        public static bool GetMouseButtonUp(int button) { return button == 0 && _mouseUp; }
    }
}
