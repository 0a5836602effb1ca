using System.Collections.Generic;
using UnityEngine;
using valdetix.TouchManager;
using static Example.Build;
using static Example.Library.Scene;

namespace Example.Library
{
    /// <summary>
    /// The caller's touch manager: says what each finger does.
    /// </summary>
    public class Fingers : Manager
    {
        public override void OnTouchBegan(TTouch ttouch) { Say("TTouch " + ttouch.ID + " began at " + ttouch.ActualPosition); }

        public override void OnTouchMoved(TTouch ttouch)
        {
            Say("TTouch " + ttouch.ID + " moved to " + ttouch.ActualPosition + ", dragged " + ttouch.Dragged + ", angle " + N(ttouch.Angle));
        }

        public override void OnTouchEnded(TTouch ttouch) { Say("TTouch " + ttouch.ID + " ended at " + ttouch.ActualPosition); }

        public override void OnTouchCanceled(TTouch ttouch) { Say("TTouch " + ttouch.ID + " canceled"); }
    }

    /// <summary>
    /// The caller's handled objects manager: the nearest hit wins.
    /// </summary>
    public class Picker : HandledObjectsManager
    {
        protected override void ApplyRaycastPriorities(ref List<RaycastHit> allHits)
        {
            allHits.Sort((a, b) => a.distance.CompareTo(b.distance));
        }
    }

    /// <summary>
    /// The caller's listener on a Selectable: says its selection and each change of its highlight.
    /// </summary>
    public sealed class SelectableLog
    {
        readonly string _mode;
        bool _lit;

        public SelectableLog(Selectable selectable, string mode)
        {
            _mode = mode;
            selectable.SetOnSelectedHandler(s => Say("Selectable " + s.name + " selected " + _mode));
            selectable.SetOnDeselectedHandler(s => Say("Selectable " + s.name + " deselected " + _mode));
            selectable.SetOnDeselectedByCodeHandler(s => Say("Selectable " + s.name + " deselected by code"));
            selectable.SetOnHighlightEnabledHandler(Highlight);
        }

        void Highlight(Selectable s, bool on)
        {
            if (on != _lit) Say("Selectable " + s.name + " highlight " + (on ? "on" : "off"));
            _lit = on;
        }
    }

    /// <summary>
    /// L1: a camera looking at two boxes, A selected on press and B on release, and one finger.
    /// </summary>
    public static class TouchJob
    {
        // Where the boxes are on the 1920 by 1080 screen, and the gap between them.
        static readonly Vector2 OnA = new Vector2(760, 540), OnB = new Vector2(1160, 540), Between = new Vector2(960, 540);

        static Selectable _a, _b;

        public static List<string> Run()
        {
            Load(Build);
            Frames(1);
            Say("A selects on press; B highlights while the finger is over it and selects on release");
            Finger(TouchPhase.Began, OnA);
            Finger(TouchPhase.Moved, OnA + new Vector2(12, 5));
            Finger(TouchPhase.Ended, OnA + new Vector2(12, 5));
            Finger(TouchPhase.Began, OnA);
            Finger(TouchPhase.Ended, OnA);

            Finger(TouchPhase.Began, OnB);
            Finger(TouchPhase.Moved, Between);
            Finger(TouchPhase.Moved, OnB);
            Finger(TouchPhase.Ended, OnB);

            Say("B.Disabled = true");
            _b.Disabled = true;
            Finger(TouchPhase.Began, OnB);
            Finger(TouchPhase.Ended, OnB);
            Say("B selected " + _b.IsSelected + "; B.Disabled = false");
            _b.Disabled = false;
            Finger(TouchPhase.Began, OnB);
            Finger(TouchPhase.Canceled, OnB);
            Say("B selected " + _b.IsSelected);

            Say("A.Select()");
            _a.Select();
            Say("A selected " + _a.IsSelected + "; A.Deselect()");
            _a.Deselect();
            return Done();
        }

        // One frame with finger 0 in that phase at that point of the screen.
        static void Finger(TouchPhase phase, Vector2 position)
        {
            Host.SetTouches(new Touch { fingerId = 0, phase = phase, position = position });
            Host.Step();
            Host.SetTouches();
        }

        static void Build()
        {
            Camera camera = Eye();
            _a = Box("A", -2, Selectable.SelectionMode.TOUCH_BEGAN_REACTION, "on press");
            _b = Box("B", 2, Selectable.SelectionMode.TOUCH_ENDED_REACTION, "on release");
            Add<Fingers>(Node("Touches"), "_handledObjectsManager", Add<Picker>(Node("Picker"), "_camera", camera));
        }

        // The main camera, 10 units before the origin, looking along +Z.
        public static Camera Eye()
        {
            GameObject eye = Node("Main Camera", null, new Vector3(0, 0, -10));
            eye.tag = "MainCamera";
            return eye.AddComponent<Camera>();
        }

        static Selectable Box(string name, float x, Selectable.SelectionMode mode, string modeName)
        {
            GameObject box = Node(name, null, new Vector3(x, 0, 0));
            box.AddComponent<BoxCollider>();
            Selectable selectable = Add<Selectable>(box, "_selectionMode", mode, "_highlightObj", Node("Glow", box));
            new SelectableLog(selectable, modeName);
            return selectable;
        }
    }

    /// <summary>
    /// The caller's two-finger manager: hands the fingers that are down to the zoom and the
    /// rotator each frame.
    /// </summary>
    public class TwoFingers : Manager
    {
        [SerializeField] DoubleTouchZoom _zoom;
        [SerializeField] DoubleTouchRotator _rotator;
        readonly Dictionary<int, TTouch> _down = new Dictionary<int, TTouch>();

        public override void OnTouchBegan(TTouch ttouch) { _down[ttouch.ID] = ttouch; }

        public override void OnTouchMoved(TTouch ttouch) { }

        public override void OnTouchEnded(TTouch ttouch) { _down.Remove(ttouch.ID); }

        public override void OnTouchCanceled(TTouch ttouch) { _down.Remove(ttouch.ID); }

        protected override void Update()
        {
            base.Update();
            _zoom.AnalyzeTouches(_down);
            _rotator.AnalyzeTouches(_down);
        }
    }

    /// <summary>
    /// The caller's listener on the zoom and the rotator: says when each starts, moves and ends.
    /// </summary>
    public sealed class GestureLog : ZoomingListener, RotatorListener
    {
        readonly DoubleTouchZoom _zoom;
        readonly DoubleTouchRotator _rotator;

        public GestureLog(DoubleTouchZoom zoom, DoubleTouchRotator rotator)
        {
            _zoom = zoom;
            _rotator = rotator;
            zoom.SetListener(this);
            rotator.SetListener(this);
        }

        public void ZoomingActivated() { Say("zoom activated"); }
        public void ZoomingProgressStarted() { Say("zoom progress started"); }
        public void ZoomingInProgress() { Say("zoom delta " + N(_zoom.Delta)); }
        public void ZoomingFinished() { Say("zoom finished"); }
        public void RotatorActivated() { Say("rotation activated"); }
        public void RotatorProgressStarted() { Say("rotation progress started"); }
        public void RotationInProgress() { Say("rotation delta " + N(_rotator.Delta)); }
        public void RotationFinished() { Say("rotation finished"); }
    }

    /// <summary>
    /// L2: two fingers pinch apart, turn, then lift.
    /// </summary>
    public static class TwoFingersJob
    {
        public static List<string> Run()
        {
            Load(Build);
            Frames(1);
            Pair(TouchPhase.Began, new Vector2(860, 540), new Vector2(1060, 540));
            Pair(TouchPhase.Moved, new Vector2(845, 540), new Vector2(1075, 540));
            // A turn about the middle, still 230 apart: the line from finger 0 to 1 goes (184, 138).
            Pair(TouchPhase.Moved, new Vector2(868, 471), new Vector2(1052, 609));
            Pair(TouchPhase.Ended, new Vector2(868, 471), new Vector2(1052, 609));
            return Done();
        }

        // One frame with fingers 0 and 1 in that phase.
        public static void Pair(TouchPhase phase, Vector2 first, Vector2 second)
        {
            Say("fingers " + phase.ToString().ToLowerInvariant() + (phase == TouchPhase.Moved ? " to " : " at ") + first + " and " + second + ", " + N(Vector2.Distance(first, second)) + " apart");
            Host.SetTouches(new Touch { fingerId = 0, phase = phase, position = first }, new Touch { fingerId = 1, phase = phase, position = second });
            Host.Step();
            Host.SetTouches();
        }

        public static void Build()
        {
            Camera camera = TouchJob.Eye();
            GameObject gestures = Node("Gestures");
            var zoom = gestures.AddComponent<DoubleTouchZoom>();
            var rotator = gestures.AddComponent<DoubleTouchRotator>();
            new GestureLog(zoom, rotator);
            Add<TwoFingers>(gestures, "_zoom", zoom, "_rotator", rotator,
                "_handledObjectsManager", Add<Picker>(Node("Picker"), "_camera", camera));
        }
    }
}
