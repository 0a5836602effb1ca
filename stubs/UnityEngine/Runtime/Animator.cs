// Stand-in for the Unity engine: Animator (headless). Clips are art the host supplies: a trigger
// that names a clip plays it for its length, moving the object by the clip's root motion, then the
// state is "Base Layer.Idle" again; a trigger with no clip is ignored.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        // Root motion: points of a path, in the object's own axes when the clip starts, passed at
        // even steps of the clip's time, and a turn about Y over the whole clip.
        [SerializeField] internal float m_Length;
        [SerializeField] internal Vector3[] m_Path = new Vector3[0];
        [SerializeField] internal float m_TurnY;

        public float length { get { return m_Length; } }

        public static AnimationClip Create(string name, float length, float turnY, params Vector3[] path)
        {
            return new AnimationClip { _name = name, m_Length = length, m_TurnY = turnY, m_Path = path };
        }

        internal Vector3 PathAt(float t)
        {
            if (m_Path.Length == 0) return Vector3.zero;
            if (m_Path.Length == 1) return m_Path[0] * t;
            float f = Mathf.Clamp01(t) * (m_Path.Length - 1);
            int i = Math.Min((int)f, m_Path.Length - 2);
            return Vector3.Lerp(m_Path[i], m_Path[i + 1], f - i);
        }
    }

    public struct AnimatorStateInfo
    {
        public int nameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
    }

    public class Animator : Behaviour
    {
        internal static readonly List<string> Fired = new List<string>();

        [SerializeField] internal List<AnimationClip> m_Clips = new List<AnimationClip>();
        public bool applyRootMotion = true;

        AnimationClip _playing;
        float _time;
        string _pending;
        Quaternion _startRotation;

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name) hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public void SetTrigger(string name)
        {
            if (!isActiveAndEnabled) return;
            Fired.Add(gameObject.name + ":" + name);
            if (m_Clips.Any(c => c != null && c.name == name)) _pending = name;
            if (_playing == null) Begin();
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo
            {
                nameHash = StringToHash("Base Layer." + (_playing == null ? "Idle" : _playing.name)),
                normalizedTime = _playing == null ? 0f : _time / _playing.length,
                length = _playing == null ? 0f : _playing.length,
            };
        }

        void Begin()
        {
            if (_pending == null) return;
            _playing = m_Clips.First(c => c != null && c.name == _pending);
            _pending = null;
            _time = 0f;
            _startRotation = transform.rotation;
        }

        // Root motion is applied frame by frame, so whatever else moves the object adds to it.
        void Advance(float deltaTime)
        {
            if (_playing == null) return;
            float before = _time / _playing.length;
            _time = Math.Min(_time + deltaTime, _playing.length);
            float after = _time / _playing.length;
            if (applyRootMotion)
            {
                Vector3 step = _startRotation * (_playing.PathAt(after) - _playing.PathAt(before));
                transform.position += step;
                transform.RotateAround(transform.position, Vector3.up, _playing.m_TurnY * (after - before));
            }
            if (_time >= _playing.length)
            {
                _playing = null;
                Begin();
            }
        }

        internal static void UpdateAll(float deltaTime)
        {
            var playing = new List<Animator>();
            foreach (GameObject go in World.SceneObjects())
                foreach (Component c in go._components)
                    if (c is Animator a && a._playing != null && a.isActiveAndEnabled) playing.Add(a);
            foreach (Animator a in playing) a.Advance(deltaTime);
        }
    }
}
