/*
 * Runs two scripted goes at a timed move on a five-cube track and returns the lines they report.
 * Each Play rebuilds the scene and lets the character hop onto the trigger cube, which starts the
 * countdown. It then broadcasts a tap a set time into the countdown, waits for the count to end,
 * and calls the timed move and the time scale. The static fields hold the components Build
 * creates, and the listeners Docked, TouchJudged and SlowMotion read them, so Build must run
 * before Play registers those listeners.
 */
using System.Collections.Generic;
using Oblanix.Common;
using Oblanix.Entities.Characters;
using Oblanix.Entities.ExplicitActions;
using Oblanix.Entities.ExplicitActions.Movements;
using Oblanix.Playground.Cubes;
using Oblanix.Playground.Cubes.Extended;
using UnityEngine;
using static Example.Build;
using static Example.Library.Scene;

namespace Example.Library
{
    /// <summary>
    /// L7: the timed moves on the game's own character, on a short flat track of five cubes. The
    /// characters' container carries the moves, so that the character is below them: an
    /// AutomaticMovement, a TimeTriggeredMovement with its TriggeredCountdown on Cube1, and
    /// TimeScale. Cube1 carries the TouchIndicator's ring. The level's part is to call Process.
    /// </summary>
    public static class TimedMovesJob
    {
        /// <summary>
        /// Allowed is written into the timed move's _allowedTimeDelta and Duration into the
        /// countdown's _duration. Run's touches at 0.9 and 0.4 seconds into the one-second count
        /// leave about 0.1 and 0.6 seconds, one under and one over 0.25.
        /// </summary>
        public const float Allowed = 0.25f, Duration = 1f;

        /// <summary>
        /// Set by Build on each Load and read by Play and the listeners afterwards, so each go sees
        /// the components of its own fresh scene.
        /// </summary>
        static AutomaticMovement _hop;
        static TimeTriggeredMovement _timed;
        static TriggeredCountdown _countdown;
        static TimeScale _slowMotion;
        /// <summary>
        /// _ring is the shrinking ring and _green the target ring, both under the TouchIndicator's
        /// container; their y scales are what Play and TouchJudged report.
        /// </summary>
        static Transform _ring, _green;
        /// <summary>
        /// Cube1, the countdown's trigger cube; Docked compares each docked cube against it.
        /// </summary>
        static Cube _trigger;
        /// <summary>
        /// Cleared in Play before the hop and set only by SlowMotion, so after TimeScale.Process it
        /// tells whether TIME_SCALE was broadcast during this go.
        /// </summary>
        static bool _slowMotionAsked;

        public static List<string> Run()
        {
            // The late touch goes first, then the early one; each go's lines follow in that order.
            var lines = new List<string>(Play(0.9f));
            lines.AddRange(Play(0.4f));
            return lines;
        }

        // One go: the touch lands that many seconds after the countdown starts.
        public static List<string> Play(float touchAfter)
        {
            // Build fills the static fields, so every use of them below depends on this load.
            Load(Build);
            Frames(1);
            Say("touch " + At(touchAfter) + " into the countdown of " + At(Duration) + ", allowed delta " + At(Allowed));
            MessengerGlobal<Cube>.AddListener("PLAYER_DOCK_ACTIVATED", Docked);
            MessengerGlobal<float, float, float>.AddListener("TIME_SCALE", SlowMotion);
            _timed.SetOnTouchHandledEvent(TouchJudged);
            _slowMotionAsked = false;
            Character penguin = Object.FindObjectOfType<Character>();
            Say("Penguin stands on " + penguin.Dock.name);

            // With its generic animation on, as by default, the character picks the hop for the floor ahead.
            Fire("AutomaticMovement", _hop.Process);
            // Waits at most one second for the hop onto Cube1 to start the countdown.
            Until(() => _countdown.InProgress, 1f);
            Say("TouchIndicator shows its ring at " + N(_ring.localScale.y) + ", the green ring " + N(_green.localScale.y));
            // Waits until the level time reaches the countdown's start plus touchAfter; the 0.001
            // lets a frame landing a hair early count. With a start at 1.2 and touchAfter 0.9, the
            // wait stops once the time is 2.099 or more.
            Until(() => Time.timeSinceLevelLoad >= _countdown.StartTime + touchAfter - 0.001f, Duration);
            // What a level's TouchHandler broadcasts for a tap.
            MessengerGlobal<TouchHandler.TouchType>.Broadcast("TOUCH_HANDLED", TouchHandler.TouchType.TOUCH);
            // Waits at most one countdown length for the count to finish after the tap.
            Until(() => !_countdown.InProgress, Duration);

            Say(At(Time.timeSinceLevelLoad) + ": the countdown ends; the level calls Process");
            // The timed move runs before TimeScale, so TimeScale processes after the touch has
            // already been judged.
            Fire("TimeTriggeredMovement", _timed.Process);
            _slowMotion.Process();
            if (!_slowMotionAsked) Say("TimeScale asks nothing: slow motion comes only after a success");
            // Waits up to two seconds for the character to stand on a dock again after the move.
            Until(() => penguin.Dock != null, 2f);
            Say("time scale now " + N(Time.timeScale));

            // Removes the listeners that Play added, so the next Play, which adds them again,
            // starts without this go's.
            MessengerGlobal<Cube>.RemoveListener("PLAYER_DOCK_ACTIVATED", Docked);
            MessengerGlobal<float, float, float>.RemoveListener("TIME_SCALE", SlowMotion);
            TimeTriggeredMovementsCtrl.Instance.UnregisterMessages();
            return Done();
        }

        // A movement's Process, and the animator triggers it fired.
        static void Fire(string movement, System.Action process)
        {
            // The first call discards triggers fired before process, so the loop below reports
            // only the ones process fired; each "a:b" becomes "a's b".
            Host.TakeTriggers();
            process();
            foreach (string fired in Host.TakeTriggers()) Say(movement + " fires " + fired.Replace(":", "'s "));
        }

        static void Docked(Cube cube)
        {
            // starts is true only for a dock on the trigger cube while the countdown is already
            // running.
            bool starts = cube == _trigger && _countdown.InProgress;
            Say(At(Time.timeSinceLevelLoad) + ": Penguin docks on " + cube.name + (starts ? ", the TriggeredCountdown starts" : ""));
        }

        static void TouchJudged()
        {
            // The test runs when the touch is handled, so ActualCount is what was left on the
            // count at that moment.
            bool success = _timed.CountdownValidationTest();
            Say(At(Time.timeSinceLevelLoad) + ": TimeTriggeredMovementsCtrl hands the touch on with " + At(_countdown.ActualCount) + " left: "
                + (success ? "success" : "fail"));
            Say("TouchIndicator's ring " + N(_ring.localScale.y) + (success ? ", inside" : ", outside") + " the green ring, stops shrinking");
        }

        static void SlowMotion(float scale, float lerpFactor, float duration)
        {
            _slowMotionAsked = true;
            Say("TimeScale asks for slow motion: TIME_SCALE " + N(scale) + " for " + At(duration));
        }

        static void Build()
        {
            // The prefabs must exist before the Penguin prefab is loaded from Resources below.
            Prefabs.MakeAll();
            // The settings have sound effects off: this scene has no SfxCtrl.
            PlayerPrefs.SetInt("SFX_ENABLED", 0);

            // The camera stands at x 12, tilted 8 degrees down and turned -90 degrees about Y.
            GameObject eye = Node("Main Camera", null, new Vector3(12f, 2.5f, 2f));
            eye.transform.rotation = Quaternion.Euler(8f, -90f, 0f);
            eye.tag = "MainCamera";
            eye.AddComponent<Camera>();

            GameObject track = Node("Track", Node("Segments", Node("Playground")));
            // One segment over the whole track with zombie tokens off; its centre is at z 2, the
            // middle of cubes 0 to 4.
            var segment = Add<Playground.Segments.Segment>(Node("Segment", track.transform, new Vector3(0, 0, 2)), "_zombieTokenEnabled", false);
            var cubes = new List<Cube>();
            var colliders = new List<ColliderData>();
            // Five static cubes at z 0 to 4; each gets Create and gives its collider data, then
            // the segment runs from cubes[0] to cubes[4].
            for (int z = 0; z < 5; z++)
            {
                GameObject go = Node("Cube" + z, track.transform, new Vector3(0, 0, z));
                StaticCube cube = Add<StaticCube>(go, "_cubeRenderer", Look(go, null));
                cube.Create(track, null);
                cubes.Add(cube);
                colliders.Add(cube.ColliderData);
            }
            Set(segment, "_startConnectionCube", cubes[0], "_endConnectionCube", cubes[4], "_collidersData", colliders);

            GameObject characters = Node("Characters", Node("GObjects"));
            var penguin = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Entities/Characters/Penguin"));
            penguin.name = "Penguin";
            penguin.transform.SetParent(characters.transform, false);
            // The moves move the character here, not the player's touches.
            Set(penguin.GetComponent<Character>(), "_movementTouchEnabled", false);

            // Both moves play "MoveForward" on success; a failed timed move plays
            // "MoveForward_rotated", the turned copy that Prefabs' HopClips makes.
            _hop = Add<AutomaticMovement>(characters, "_successAnimationsList", new List<string> { "MoveForward" });
            _timed = Add<TimeTriggeredMovement>(characters, "_allowedTimeDelta", Allowed,
                "_successAnimationsList", new List<string> { "MoveForward" },
                "_failAnimationsList", new List<string> { "MoveForward_rotated" });
            // Build adds no TriggeredCountdown itself; it reads the one on the container and sets
            // its trigger cube and duration.
            _countdown = characters.GetComponent<TriggeredCountdown>();
            _trigger = cubes[1];
            Set(_countdown, "_triggerCube", _trigger, "_duration", Duration);
            // TimeScale asks for scale 0.5 with lerp factor 10 for one second.
            _slowMotion = Add<TimeScale>(characters, "_scale", 0.5f, "_lerpFactor", 10f, "_duration", 1f);

            // The indicator stands half a unit above Cube1, the trigger cube.
            GameObject ring = Node("Ring", cubes[1].transform, new Vector3(0, 0.5f, 0));
            GameObject shown = Node("Container", ring);
            _green = Node("Green", shown).transform;
            _ring = Node("Shrinking", shown).transform;
            Add<TouchIndicator>(ring, "_countDown", _countdown, "_timeTriggeredMovement", _timed,
                "_container", shown, "_green", _green.gameObject, "_transparent", _ring.gameObject);
        }
    }
}
