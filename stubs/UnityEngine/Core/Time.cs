// Stand-in for the Unity engine: Time and Debug (headless; the host steps the frames).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal static double _time, _levelStart, _realtime;
        static float _timeScale = 1f;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeSinceLevelLoad { get { return (float)(_time - _levelStart); } }
        public static float realtimeSinceStartup { get { return (float)_realtime; } }

        public static float timeScale
        {
            get { return _timeScale; }
            set { _timeScale = Math.Max(0f, value); }
        }

        // deltaTime is the frame time scaled by timeScale; real time goes on unscaled.
        internal static void BeginFrame(float frameTime)
        {
            frameCount++;
            unscaledDeltaTime = frameTime;
            deltaTime = frameTime * _timeScale;
            _time += deltaTime;
            _realtime += frameTime;
        }

        internal static void Reset()
        {
            _time = _levelStart = _realtime = 0;
            _timeScale = 1f;
            deltaTime = unscaledDeltaTime = 0f;
            frameCount = 0;
        }
    }

    public static class Debug
    {
        internal static readonly List<string> Errors = new List<string>();
        internal static bool Echo = true;

        // As the engine's log: a line of its own in the output.
        public static void Log(object message) { Console.WriteLine("log: " + message); }

        public static void LogError(object message) { Report("error: " + message); }

        public static void LogException(Exception exception) { Report("exception: " + exception); }

        static void Report(string text)
        {
            Errors.Add(text);
            if (Echo) Console.Error.WriteLine(text);
        }
    }
}
