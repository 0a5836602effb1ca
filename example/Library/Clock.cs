/*
 * Runs a Timer through one sequence of start, pause, resume, slowed time, stop, restart and reset,
 * logging its time and state after each wait. The timer sits in a static field because Load runs
 * the build lambda, and Wait reads it again after advancing frames.
 */
using System.Collections.Generic;
using UnityEngine;
using valdetix.Utils;
using static Example.Build;
using static Example.Library.Scene;

namespace Example.Library
{
    /// <summary>
    /// L5: a Timer started, paused, resumed, run in slow motion, stopped, started again and reset.
    /// </summary>
    public static class TimerJob
    {
        static Timer _timer;

        public static List<string> Run()
        {
            Load(() => _timer = Node("Timer").AddComponent<Timer>());
            // One frame passes after loading before the timer gets its first call.
            Frames(1);
            _timer.StartCounting();
            Wait("started", 1f);
            _timer.PauseCounting();
            Wait("paused", 0.5f);
            _timer.StartCounting();
            Wait("resumed (the pause is left out)", 0.5f);
            Time.timeScale = 0.5f;
            Wait("at time scale 0.50 (real time counts)", 1f);
            // Time scale goes back to 1 before the stop, so the later waits run at normal speed.
            Time.timeScale = 1f;
            _timer.StopCounting();
            Wait("stopped", 0.5f);
            _timer.StartCounting();
            Wait("started after the stop (from zero)", 0.5f);
            _timer.ResetCounting();
            Say("reset: " + N(_timer.ActualTime));
            Wait("after the reset", 0.5f);
            return Done();
        }

        static void Wait(string what, float seconds)
        {
            // Seconds rounds to whole frames; 0.5 s is 30 frames when FrameTime is 1/60.
            Seconds(seconds);
            Say(what + ": " + At(seconds) + " later " + N(_timer.ActualTime) + ", " + _timer.TimerState);
        }
    }
}
