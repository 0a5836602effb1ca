/*
 * Tests for the framework library. They first run the example jobs, each of which plays a scripted
 * scene and returns its log lines, and then call single types directly. InOrder checks a log for
 * expected texts in sequence and for the absence of engine errors. Other tests load a scene or
 * open the actions job, advance it with Scene.Frames or Scene.Seconds, and read the log with
 * Scene.Done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Example.Library;
using UnityEngine;
using valdetix.TouchManager;
using valdetix.Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The framework example's jobs, run through the example's own code, then the rules beside them.
    /// </summary>
    public class LibraryTests
    {
        // Lines holding these texts in this order, and no engine error.
        static void InOrder(List<string> lines, params string[] expected)
        {
            // A line starting with "error:" or "exception:" fails the test even when every
            // expected text is present.
            Assert.DoesNotContain(lines, l => l.StartsWith("error:") || l.StartsWith("exception:"));
            int at = 0;
            foreach (string line in expected)
            {
                // Each search starts just past the previous match, so the texts must appear in
                // this order, though other lines may sit between them. On failure the message
                // prints the whole log.
                int found = lines.FindIndex(at, l => l.Contains(line));
                Assert.True(found >= 0, "no \"" + line + "\" after line " + at + " in:\n" + string.Join("\n", lines));
                at = found + 1;
            }
        }

        [Fact]
        public void L1_TouchesSelectInBothModes()
        {
            List<string> lines = TouchJob.Run();
            InOrder(lines, "Selectable A selected on press", "TTouch 0 began at (760.00, 540.00)",
                "TTouch 0 moved to (772.00, 545.00), dragged True, angle 22.62", "Selectable A deselected on press",
                "Selectable B highlight on", "Selectable B highlight off", "Selectable B highlight on", "Selectable B selected on release",
                "B.Disabled = true", "Selectable B highlight off", "B selected False; B.Disabled = false",
                "TTouch 0 canceled", "B selected False", "A selected True; A.Deselect()", "Selectable A deselected by code");
            // B's highlight goes on, off and on again, yet release selects it exactly once.
            Assert.Single(lines, "Selectable B selected on release");
        }

        [Fact]
        public void L2_ZoomAndRotationReportTheirDeltas()
        {
            InOrder(TwoFingersJob.Run(), "zoom activated", "rotation activated", "zoom progress started", "zoom delta 30.00",
                "rotation progress started", "rotation delta 0.00", "zoom delta 0.00", "rotation delta 36.87", "zoom finished", "rotation finished");
        }

        [Fact]
        public void L3_ActionsWaitAndRunTheirSteps()
        {
            InOrder(ActionsJob.Run(), "frame 1: A before", "frame 1: A coroutine starts", "frame 1: D before", "frame 1: D after",
                "frame 3: A coroutine, 2 frames", "frame 3: A after", "frame 3: P before", "frame 3: P after", "frame 3: B before",
                "frame 4: B coroutine, 1 frame", "frame 4: B after", "frame 4: C before", "frame 4: C after",
                "ExecutedAction told of 12 steps, ready True");

            // Prioritized actions added on the end of X run right after it, in the order they were
            // added: P, then Q.
            ActionsJob.Open();
            var x = new Step("X", 1);
            x.AddPrioritizedActionOnEnd(new Step("P", 0));
            x.AddPrioritizedActionOnEnd(new Step("Q", 0));
            valdetix.Ctrl.GameCtrl.Push(x);
            Scene.Frames(3);
            InOrder(Scene.Done(), "X after", "P after", "Q after");
        }

        [Fact]
        public void L4_TurnsPassAndWrap()
        {
            InOrder(TurnsJob.Run(), "COMMON_MOVE_PROCESSED False: Ann has 1 move left",
                "COMMON_MOVE_PROCESSED True: Bob has 1 move left", "turn passes from Ann to Bob",
                "COMMON_MOVE_PROCESSED True: Ann has 2 moves left", "turn passes from Bob to Ann",
                "ProcessMove, the moves count set to zero", "COMMON_MOVE_PROCESSED True: Bob has 1 move left", "turn passes from Ann to Bob");
        }

        [Fact]
        public void L5_TimerCountsRealTimeWithoutPauses()
        {
            // The timer counts real time. A pause adds nothing, a time scale of 0.5 still counts
            // one second per second, a stop holds the value, and a start after the stop begins
            // from zero.
            InOrder(TimerJob.Run(), "started: 1.00 s later 1.00, RUNNING", "paused: 0.50 s later 1.00, PAUSED",
                "resumed (the pause is left out): 0.50 s later 1.50, RUNNING", "at time scale 0.50 (real time counts): 1.00 s later 2.50, RUNNING",
                "stopped: 0.50 s later 2.50, STOPPED", "started after the stop (from zero): 0.50 s later 0.50, RUNNING",
                "reset: 0.00", "after the reset: 0.50 s later 0.50, RUNNING");

            // A timer created on an empty scene reads 0.50 after half a second of running.
            Scene.Load(() => { });
            Timer timer = new GameObject("Timer").AddComponent<Timer>();
            timer.StartCounting();
            Scene.Seconds(0.5f);
            Assert.Equal((Timer.State.RUNNING, "0.50"), (timer.TimerState, Scene.N(timer.ActualTime)));
        }

        [Fact]
        public void L6_Helpers()
        {
            List<string> lines = HelpersJob.Run();
            InOrder(lines, "Tools.Round(3.14159, 2) = 3.14", "Tools.KConversion: 999 -> \"\", 1250 -> \"1.2K\", 12980 -> \"12.9K\"",
                "Containers of [a, b, c]: First a, Last c, AtOrLast(1) b, AtOrLast(7) c",
                "Tools.FindNearestTransform((2.60, 0.00, 0.00)) = Post1 at (3.00, 0.00, 0.00)",
                "Config.Instance.ScaleFactor 1.50, the UI canvas's", "camera at (0.00, 2.00, -10.00) facing (0.47, -0.34, 0.81)",
                "Billboard faces (0.47, -0.34, 0.81)", "Billboarding 5 units ahead at (2.35, 0.29, -5.93) faces (0.47, -0.34, 0.81)",
                "HalfScreenScale at viewport x 0.25: scale 0.80, 0.50: scale 1.00, 1.00: scale 0.60");
        }

        [Fact]
        public void L7_TimedMoveJudgedByTheTouch()
        {
            InOrder(TimedMovesJob.Run(),
                "AutomaticMovement fires Penguin's MoveForward", "Penguin docks on Cube1, the TriggeredCountdown starts",
                "TouchIndicator shows its ring at 6.00", "with 0.10 s left: success", "TouchIndicator's ring 1.50, inside",
                "TimeTriggeredMovement fires Penguin's MoveForward", "TIME_SCALE 0.50", "Penguin docks on Cube2", "time scale now 0.5",
                "with 0.60 s left: fail", "TouchIndicator's ring 4.00, outside", "TimeTriggeredMovement fires Penguin's MoveForward_rotated",
                "TimeScale asks nothing", "Penguin docks on Cube0", "time scale now 1.00");
        }

        [Fact]
        public void TTouchIsDraggedOnlyPastTenUnitsAndItsAngleRunsFromTheStart()
        {
            var touch = new TTouch(0);
            touch.ProcessTouchBegan(new Vector2(100, 100));
            // The move from (100, 100) to (106, 108) is exactly 10 units, not past ten, so the
            // touch is not dragged. Its angle, atan2(8, 6) = 53.13 degrees, is already kept.
            touch.ProcessTouchMoved(new Vector2(106, 108));
            Assert.False(touch.Dragged);
            Assert.Equal(53.13f, touch.Angle, 2);
            // At 10.01 units straight up the touch counts as dragged at 90 degrees. Later angles
            // are still measured from the start point, so (80, 100) gives 180 and (100, 80) gives
            // -90.
            touch.ProcessTouchMoved(new Vector2(100, 110.01f));
            Assert.True(touch.Dragged);
            Assert.Equal(90f, touch.Angle, 3);
            touch.ProcessTouchMoved(new Vector2(80, 100));
            Assert.Equal(180f, touch.Angle, 3);
            touch.ProcessTouchMoved(new Vector2(100, 80));
            Assert.Equal(-90f, touch.Angle, 3);
        }

        [Fact]
        public void TheRotatorsAngleGrowsCounterClockwiseFromZeroToThreeSixtyAndItsDeltaWrapsAcrossZero()
        {
            Scene.Load(TwoFingersJob.Build);
            Scene.Frames(1);
            // The fingers begin 200 apart on a level line. The next pair is 230 apart and still
            // level, so the rotation delta is 0.
            TwoFingersJob.Pair(TouchPhase.Began, new Vector2(860, 540), new Vector2(1060, 540));
            TwoFingersJob.Pair(TouchPhase.Moved, new Vector2(845, 540), new Vector2(1075, 540));
            // This pair differs by (184, 138), still 230 long, at atan2(138, 184) = 36.87 degrees,
            // which is a counterclockwise turn of 36.87.
            TwoFingersJob.Pair(TouchPhase.Moved, new Vector2(868, 471), new Vector2(1052, 609));
            TwoFingersJob.Pair(TouchPhase.Moved, new Vector2(845, 540), new Vector2(1075, 540));
            // Going back to level gives -36.87. The vector (184, -138) then lies at 323.13 on the
            // 0 to 360 scale, and its delta from 0 wraps to -36.87 instead of 323.13.
            TwoFingersJob.Pair(TouchPhase.Moved, new Vector2(868, 609), new Vector2(1052, 471));
            Assert.Equal(new[] { "rotation delta 0.00", "rotation delta 36.87", "rotation delta -36.87", "rotation delta -36.87" },
                Scene.Done().Where(l => l.StartsWith("rotation delta")));
        }

        [Fact]
        public void ContainersGiveTheDefaultWhenEmptyAndTheLastPastTheEnd()
        {
            var empty = new List<int>();
            // An empty container gives the default value, 0 for int, from First, Last and
            // AtOrLast.
            Assert.Equal(0, Containers.First<int, List<int>>(empty));
            Assert.Equal(0, Containers.Last<int, List<int>>(empty));
            Assert.Equal(0, Containers.AtOrLast<int, List<int>>(empty, 3));
            int[] three = { 4, 5, 6 };
            // An index at or past the end gives the last element, here 6. A negative index throws.
            Assert.Equal(6, Containers.AtOrLast<int, int[]>(three, 3));
            Assert.Equal(6, Containers.AtOrLast<int, int[]>(three, 100));
            Assert.ThrowsAny<IndexOutOfRangeException>(() => Containers.AtOrLast<int, int[]>(three, -1));
        }

        [Fact]
        public void KConversionTruncatesToOneDecimal()
        {
            // Values under 1000 give an empty string. Above that one decimal is kept by cutting,
            // so 1999 gives "1.9K" rather than "2.0K", and 25960 gives "25.9K".
            Assert.Equal("", Tools.KConversion(999.9f));
            Assert.Equal("1.0K", Tools.KConversion(1000));
            Assert.Equal("1.9K", Tools.KConversion(1999));
            Assert.Equal("25.9K", Tools.KConversion(25960));
        }

        [Fact]
        public void QueuedActionsStartInOrderEachAsTheOneBeforeEnds()
        {
            ActionsJob.Open();
            // Each Step's number matches the frames its coroutine spans: A, given 3, starts at
            // frame 1 and ends at frame 4. Each queued action starts in the frame the one before
            // it ends, so B starts at 4 and C at 5.
            valdetix.Ctrl.GameCtrl.Push(new Step("A", 3));
            valdetix.Ctrl.GameCtrl.Push(new Step("B", 1));
            valdetix.Ctrl.GameCtrl.Push(new Step("C", 2));
            Scene.Frames(3);
            // E is pushed after three frames, while A is still running. It waits behind C and runs
            // its before and after steps in frame 7, when C ends.
            valdetix.Ctrl.GameCtrl.Push(new Step("E", 0));
            Scene.Frames(5);
            Assert.Equal(new[] { "frame 1: A coroutine starts", "frame 4: A coroutine ends", "frame 4: B coroutine starts", "frame 5: B coroutine ends",
                "frame 5: C coroutine starts", "frame 7: C coroutine ends", "frame 7: E before", "frame 7: E after" },
                Scene.Done().Where(l => l.Contains("coroutine s") || l.Contains("coroutine e") || l.Contains(": E ")));
        }
    }
}
