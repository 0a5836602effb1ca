// Stand-in for the Unity engine: audio (headless; what starts playing is recorded for the host).
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        [SerializeField] internal float m_Length;

        public float length { get { return m_Length; } }

        public static AudioClip Create(string name, float length) { return new AudioClip { _name = name, m_Length = length }; }
    }

    public class AudioSource : Behaviour
    {
        internal static readonly List<string> Started = new List<string>();

        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        internal double _endsAt = double.NegativeInfinity;

        // A clip plays for its length in real time; a looping one until it is stopped.
        public bool isPlaying
        {
            get { return clip != null && (loop ? _endsAt == double.PositiveInfinity : Time._realtime < _endsAt); }
        }

        public void Play()
        {
            if (clip == null || !isActiveAndEnabled) return;
            _endsAt = loop ? double.PositiveInfinity : Time._realtime + clip.length;
            Started.Add(clip.name);
        }

        public void Stop() { _endsAt = double.NegativeInfinity; }
    }

    public class AudioListener : Behaviour { }
}
