using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Example.Library
{
    /// <summary>
    /// The framework's short example, `dotnet run --project example -- library`: each job builds a
    /// small scene on the engine stand-in, plays the caller's part and says what each part did.
    /// </summary>
    public static class LibraryExample
    {
        public static string Run()
        {
            var text = new StringBuilder();
            Job(text, "L1 touch manager", TouchJob.Run);
            Job(text, "L2 two fingers", TwoFingersJob.Run);
            Job(text, "L3 GameCtrl", ActionsJob.Run);
            Job(text, "L4 PlayersController", TurnsJob.Run);
            Job(text, "L5 Timer", TimerJob.Run);
            Job(text, "L6 helpers", HelpersJob.Run);
            Job(text, "L7 timed moves", TimedMovesJob.Run);
            return text.ToString();
        }

        static void Job(StringBuilder text, string title, Func<List<string>> job)
        {
            text.AppendLine(title);
            foreach (string line in job()) text.AppendLine("  " + line);
        }
    }

    /// <summary>
    /// The engine's side of a job: a fresh engine with the job's scene as its one level, frames at
    /// 60 a second, and the lines that the parts say.
    /// </summary>
    public static class Scene
    {
        static List<string> _lines = new List<string>();

        public static void Say(string line) { _lines.Add(line); }

        public static void Load(Action build)
        {
            Host.Reset(null);
            _lines = new List<string>();
            Host.RegisterLevel(0, build);
            Host.LoadLevel(0);
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Host.Step();
        }

        public static void Seconds(float seconds) { Frames((int)Math.Round(seconds / Host.FrameTime)); }

        // Runs frames until the condition holds, at most the given seconds.
        public static void Until(Func<bool> done, float seconds)
        {
            for (int i = 0; i < seconds / Host.FrameTime && !done(); i++) Host.Step();
        }

        // The lines said, and what the engine reported as errors, if anything.
        public static List<string> Done()
        {
            foreach (string error in Host.Errors) Say(error.Split('\n')[0]);
            return _lines;
        }

        public static string N(float value)
        {
            return (Math.Abs(value) < 0.005f ? 0f : value).ToString("0.00", CultureInfo.InvariantCulture);
        }

        public static string At(float seconds) { return N(seconds) + " s"; }

        public static string Count(int count, string noun) { return count + " " + noun + (count == 1 ? "" : "s"); }
    }
}
