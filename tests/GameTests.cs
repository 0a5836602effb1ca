/*
 * End-to-end tests of the example game. Each test starts with Play.Launched and drives the game
 * with hops, taps, swipes, clicks and waits through Play.Run. It then reads the screen text,
 * Play.At and Play.Score. Helpers find objects by path, read rounded yaw angles, measure how far
 * the camera travels over some frames, and place or clear floor cubes so that a hop meets a chosen
 * pattern.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using Example;
using Oblanix.Common;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class GameTests
    {
        [Fact]
        public void G1_LaunchLoadsTheGameWithMusicSettingsAndThePricesOfTheStore()
        {
            Play play = Play.Launched();
            string screen = play.Screen();
            Assert.StartsWith("level 1", screen);
            foreach (string shown in new[] { "button UI/TouchToStart/Start", "text UI/Ingame/Score: 0", "text UI/Ingame/Best: 0",
                                             "text UI/Coins/Count: 0", "music: Music at volume 0.40", "sounds: Music\n" })
                Assert.Contains(shown, screen);
            // The saved prefs hold one tab-separated line per key, giving its name, type and
            // value. A first launch writes music and sound effects on and shadows off.
            string saved = File.ReadAllText(play.PrefsFile);
            foreach (string key in new[] { "MUSIC_ENABLED\tint\t1", "SFX_ENABLED\tint\t1", "SHADOWS_ENABLED\tint\t0" })
                Assert.Contains(key, saved);
            UnityEngine.UI.Text price = Host.SceneObjects().First(go => GameHost.PathOf(go.transform) == "UI/Collection/Pages/Content/Monkey/BuyMoney/Price")
                .GetComponent<UnityEngine.UI.Text>();
            Assert.Equal("$0.99", price.text);

            // A launch given MUSIC_ENABLED set to 0 lists no sounds and leaves the music stopped.
            screen = Play.Launched(1, "MUSIC_ENABLED", 0).Screen();
            Assert.Contains("sounds: \n", screen);
            Assert.Contains("(stopped)\n", screen);
        }

        [Fact]
        public void G2_TapsAndSwipesAreToldApartAndTheFirstTouchStartsTheRun()
        {
            Play play = Play.Launched();
            var heard = new List<TouchHandler.TouchType>();
            Callback<TouchHandler.TouchType> listener = heard.Add;
            MessengerGlobal<TouchHandler.TouchType>.AddListener("TOUCH_HANDLED", listener);
            Assert.DoesNotContain("UI/Powerups/Teleport/Button", play.Screen());
            Vector3 camera = GameObject.Find("CameraContainer").transform.position;

            play.Hop("swipe up");
            Assert.Contains("button UI/Powerups/Teleport/Button", play.Screen());
            Assert.NotEqual(camera, GameObject.Find("CameraContainer").transform.position);
            foreach (string way in new[] { "up", "down", "left", "right" }) play.Hop("swipe " + way);
            play.Hop();
            MessengerGlobal<TouchHandler.TouchType>.RemoveListener("TOUCH_HANDLED", listener);

            // Six gestures give six messages, and the first swipe up is heard as TOUCH. The first
            // touch only starts the run, so the list reads TOUCH, SWIPE_UP, SWIPE_DOWN,
            // SWIPE_LEFT, SWIPE_RIGHT, TOUCH.
            Assert.Equal(new[] { TouchHandler.TouchType.TOUCH, TouchHandler.TouchType.SWIPE_UP, TouchHandler.TouchType.SWIPE_DOWN,
                                 TouchHandler.TouchType.SWIPE_LEFT, TouchHandler.TouchType.SWIPE_RIGHT, TouchHandler.TouchType.TOUCH }, heard);
        }
    
        [Fact]
        public void G3_EachHopIsChosenByTheFloorAheadAndScoresOnLanding()
        {
            Play play = Play.Launched();
            play.Hop();
            Assert.Equal((1f, 1), (Play.At.z, Play.Score));
            // A tap followed quickly by a hop makes two more moves. UntilIdle lets them finish
            // before z 3 and score 3 are read.
            play.Run("tap", "wait 0.1");
            play.Hop();
            play.UntilIdle();
            Assert.Equal((3f, 3), (Play.At.z, Play.Score));
            play.Screen();

            play.Hop("swipe up");
            play.Hop("swipe left");
            play.Hop();
            // Each of the three gestures adds one point, taking the score from 3 to 6, whether it
            // jumps up or turns aside.
            Assert.Equal((1f, 6), (Play.At.z, Play.Score));
            play.Hop("swipe right");
            Assert.Equal(new[] { "Penguin:JumpUp", "Penguin:MoveForward_rotated", "Penguin:MoveForward", "Penguin:MoveForward_rotated" }, play.Moves());
            Assert.Equal(2f, Play.At.z);

            while (Play.At.z < 15) play.Hop();
            // Farther on, the floor rises to height 1.5 by z 15 and falls to 0.5 by z 18. Those
            // changes are reached by Move1stAbove and Move1stUnder.
            Assert.Equal(1.5f, Play.At.y);
            while (Play.At.z < 18) play.Hop();
            Assert.Equal(0.5f, Play.At.y);
            string[] moves = play.Moves();
            Assert.Contains("Penguin:Move1stAbove", moves);
            Assert.Contains("Penguin:Move1stUnder", moves);

            while (Play.At.z < 24) play.Hop();
            // Hopping once the lift has moved past z 26.5 kills the player within four seconds and
            // brings up the restart button.
            Transform lift = GameObject.Find("Playground/Segments/Medium_Lift/Lift").transform;
            while (lift.position.z < 26.5f) play.Frames(1);
            play.Run("tap", "wait 4");
            Assert.True(Play.Player.IsDead);
            Assert.Contains("button UI/Result/Restart", play.Screen());
        }
    
        /// <summary>
        /// Gives the names of the Playground/Segments children in sibling order.
        /// </summary>
        static string[] Segments()
        {
            Transform segments = GameObject.Find("Playground/Segments").transform;
            return Enumerable.Range(0, segments.childCount).Select(i => segments.GetChild(i).name).ToArray();
        }

        static float Yaw(string path) { return Mathf.Round(GameObject.Find(path).transform.eulerAngles.y); }

        [Fact]
        public void G4_TheTrackGrowsAheadLosesWhatIsFarBehindAndCurvesAfterFiftyMoves()
        {
            Play play = Play.Launched();
            // A new track has three segments beginning with Easy_Flat. One more is added by score
            // 18, and Easy_Flat is gone by score 45.
            Assert.Equal(3, Segments().Length);
            Assert.Equal("Easy_Flat", Segments()[0]);
            play.PlayUntilScore(18);
            Assert.Equal(4, Segments().Length);
            play.PlayUntilScore(45);
            Assert.DoesNotContain("Easy_Flat", Segments());

            float camera = Yaw("CameraContainer"), background = Yaw("Background"), light = Yaw("Light");
            var turns = new List<float>();
            // Advances one point at a time until two turns are seen. The loop stops at score 200
            // or at death, so a missing turn fails the asserts instead of looping forever. Yaw is
            // compared with the start until the first turn and with that turn afterwards. On a
            // change, the loop waits 30 frames for the turn to settle before recording it.
            while (turns.Count < 2 && Play.Score < 200 && !Play.Player.IsDead)
            {
                play.PlayUntilScore(Play.Score + 1);
                if (Yaw("CameraContainer") == (turns.Count == 0 ? camera : turns[0])) continue;
                play.Frames(30);
                float yaw = Yaw("CameraContainer");
                turns.Add(yaw);
                // Differences are taken mod 360 so they come out non-negative. A camera going from
                // 270 to 0 turned (0 - 270 + 360) % 360 = 90, and the background and light must
                // turn by the same amount.
                float turned = (yaw - camera + 360) % 360;
                Assert.Equal((turned, turned), ((Yaw("Background") - background + 360) % 360, (Yaw("Light") - light + 360) % 360));
            }
            Assert.True(Play.Score >= 50);
            // The first turn comes no sooner than score 50 and adds 90 degrees. The second brings
            // the yaw back to its start.
            Assert.Equal(new[] { (camera + 90) % 360, camera }, turns);
        }
    
        static Vector3 Camera() { return GameObject.Find("CameraContainer").transform.position; }

        static float CameraMovesIn(Play play, int frames)
        {
            Vector3 before = Camera();
            play.Frames(frames);
            return Vector3.Distance(before, Camera());
        }

        [Fact]
        public void G5_TheCameraFollowsUntilAHundredMovesThenScrollsAndStopsAtDeath()
        {
            Play play = Play.Launched();
            play.PlayUntilScore(30);
            // After 120 frames to settle at score 30, the camera moves less than 0.05 over 60
            // frames while the player stands still.
            play.Frames(120);
            Assert.True(CameraMovesIn(play, 60) < 0.05f);
            play.PlayUntilScore(101);
            // Past 100 moves the camera scrolls without any input, covering more than 0.9 units in
            // 60 frames. Once the result screen exists, it does not move at all.
            Assert.True(CameraMovesIn(play, 60) > 0.9f);
            while (GameObject.Find("UI/Result") == null) play.Frames(1);
            Assert.Equal(0f, CameraMovesIn(play, 60));
        }

        [Fact]
        public void G13_PauseStopsPlayAndContinueCountsDown()
        {
            Play play = Play.Launched();
            play.Hop();
            while (Play.At.z < 24) play.Hop();
            Transform lift = GameObject.Find("Playground/Segments/Medium_Lift/Lift").transform;
            // Pausing hides the teleport button, so clicking its path reports that there is no
            // button.
            play.Run("click UI/Ingame/Pause", "wait 0.5");
            Assert.Contains("button UI/Pause/Continue", play.Screen());
            Assert.DoesNotContain("button UI/Powerups/Teleport/Button", play.Screen());
            Assert.Equal("no button to press at UI/Powerups/Teleport/Button\n", play.Run("click UI/Powerups/Teleport/Button"));
            Vector3 liftAt = lift.position, cameraAt = Camera();
            // While paused, a tap moves nothing: the player stays at z 24, and the lift and the
            // camera hold their places.
            play.Run("tap", "wait 2");
            Assert.Equal((24f, liftAt, cameraAt), (Play.At.z, lift.position, Camera()));

            play.Run("click UI/Pause/Continue");
            var counts = new List<string>();
            for (int i = 0; i < 4; i++)
            {
                // The counter is sampled every 0.8 s. Its last character reads 3, 2, then 1. By
                // the fourth sample the counter is gone, so FirstOrDefault gives null.
                counts.Add(play.Screen().Split('\n').FirstOrDefault(l => l.StartsWith("text UI/Unpause/Counter")));
                play.Run("wait 0.8");
            }
            Assert.Equal(new[] { "3", "2", "1", null }, counts.Select(c => c == null ? null : c.Substring(c.Length - 1)));
            play.Run("wait 0.5");
            Assert.NotEqual(liftAt, lift.position);
            Assert.Contains("button UI/Ingame/Pause", play.Screen());

            // Suspending pauses the game as the pause button does. Back resumes after the
            // countdown, and back during play ends the game.
            play.Run("suspend", "wait 0.5");
            Assert.Contains("button UI/Pause/Continue", play.Screen());
            play.Run("back", "wait 3");
            Assert.Contains("button UI/Ingame/Pause", play.Screen());
            play.Run("back");
            Assert.True(play.Game.Ended);
        }

        /// <summary>
        /// Presses at (960, 540), drags to start plus end and releases there. Single fails unless
        /// the gesture produced exactly one TOUCH_HANDLED type.
        /// </summary>
        static TouchHandler.TouchType TouchFrom(TouchHandler handler, Vector2 end)
        {
            var heard = new List<TouchHandler.TouchType>();
            Callback<TouchHandler.TouchType> listener = heard.Add;
            MessengerGlobal<TouchHandler.TouchType>.AddListener("TOUCH_HANDLED", listener);
            var start = new Vector2(960, 540);
            handler.PointerDown(new UnityEngine.EventSystems.PointerEventData(null) { position = start });
            handler.Drag(new UnityEngine.EventSystems.PointerEventData(null) { position = start + end });
            handler.PointerUp(new UnityEngine.EventSystems.PointerEventData(null) { position = start + end });
            MessengerGlobal<TouchHandler.TouchType>.RemoveListener("TOUCH_HANDLED", listener);
            return heard.Single();
        }

        [Fact]
        public void TheTouchTypeGoesByDistanceAndAngle()
        {
            Play.Launched();
            TouchHandler handler = Play.Find<TouchHandler>("UI/TouchArea");
            // The swipe length threshold is 7% of the screen height, so d - 1 stays a touch. Way
            // measures degrees clockwise from straight up. That makes 44 and 316 up, 46 right, 180
            // down and 300 left, so the border between up and right lies at 45 degrees.
            float d = UnityEngine.Screen.height * 0.07f;
            Vector2 Way(float degrees, float length) { return new Vector2(Mathf.Sin(degrees * Mathf.Deg2Rad), Mathf.Cos(degrees * Mathf.Deg2Rad)) * length; }
            Assert.Equal(TouchHandler.TouchType.TOUCH, TouchFrom(handler, Way(90, d - 1)));
            Assert.Equal(TouchHandler.TouchType.SWIPE_UP, TouchFrom(handler, Way(44, d + 1)));
            Assert.Equal(TouchHandler.TouchType.SWIPE_RIGHT, TouchFrom(handler, Way(46, d + 1)));
            Assert.Equal(TouchHandler.TouchType.SWIPE_DOWN, TouchFrom(handler, Way(180, d + 1)));
            Assert.Equal(TouchHandler.TouchType.SWIPE_LEFT, TouchFrom(handler, Way(300, d + 1)));
            Assert.Equal(TouchHandler.TouchType.SWIPE_UP, TouchFrom(handler, Way(316, d + 1)));
            // With left swipes off, even a leftward drag three thresholds long is reported as a
            // touch.
            Host.Set(handler, "_swipeLeftEnabled", false);
            Assert.Equal(TouchHandler.TouchType.TOUCH, TouchFrom(handler, Way(270, d * 3)));
        }
    
        static void Place(Vector3 at)
        {
            GameObject go = new GameObject("Static");
            go.transform.position = at;
            var cube = go.AddComponent<Oblanix.Playground.Cubes.StaticCube>();
            Host.Set(cube, "_cubeRenderer", go.AddComponent<Renderer>());
            cube.Create(GameObject.Find("Playground/Segments/Easy_Flat"), null);
        }

        static void Clear(Vector3 at)
        {
            // Destroys every object whose collider touches a tiny sphere at the point, which
            // empties that cell.
            foreach (Collider c in Physics.OverlapSphere(at, 0.01f)) Object.DestroyImmediate(c.gameObject);
        }

        [Fact]
        public void TheHopFollowsTheFloorPatternAhead()
        {
            // Cells by the player, who faces +z: ahead at body height, above that, ahead below, two below.
            Vector3 straight = new Vector3(0, 1, 1), above = new Vector3(0, 2, 1), under = new Vector3(0, 0, 1), under2 = new Vector3(0, -1, 1);
            // Each case launches a fresh game. For any command but a tap it hops once first, so
            // the command is not the first touch, which only starts the run. Pattern offsets are
            // taken from x 0 at the player's z.
            string Move(string command, System.Action<Vector3> pattern)
            {
                Play play = Play.Launched();
                if (command != "tap") play.Hop();
                pattern(new Vector3(0, 0, Play.At.z));
                play.Screen();
                play.Run(command, "wait 0.1");
                return string.Join(",", play.Moves());
            }
            Assert.Equal("Penguin:MoveForward", Move("tap", at => { }));
            Assert.Equal("Penguin:Move1stAbove", Move("tap", at => Place(at + straight)));
            // A cube ahead with another one above it blocks the hop, so no move is made.
            Assert.Equal("", Move("tap", at => { Place(at + straight); Place(at + above); }));
            // With the cell ahead and below emptied, a cube two below gives a step down. With
            // nothing below at all, the hop stays a plain forward move.
            Assert.Equal("Penguin:Move1stUnder", Move("tap", at => { Clear(at + under); Place(at + under2); }));
            Assert.Equal("Penguin:MoveForward", Move("tap", at => Clear(at + under)));
            Assert.Equal("Penguin:JumpUp", Move("swipe up", at => Place(at + straight)));
            Assert.Equal("Penguin:Move1stAbove_rotated", Move("swipe left", at => Place(at + new Vector3(0, 1, -1))));
        }

        [Fact]
        public void SegmentsComeEasyThenMediumThenMainWithoutRepeatsUntilAllWereUsed()
        {
            Play.Launched();
            // After six teleport broadcasts the track reads Easy_Flat, then both Medium segments
            // in either order, then two runs of three different Main_ segments.
            for (int i = 0; i < 6; i++)
                MessengerGlobal<int, float>.Broadcast(Oblanix.Entities.Characters.Character.MSG_TELEPORT_ACTION_STARTED, 0, 3f);
            string[] names = Segments();
            Assert.Equal("Easy_Flat", names[0]);
            Assert.Equal(new[] { "Medium_Climb", "Medium_Lift" }, names.Skip(1).Take(2).OrderBy(n => n));
            Assert.Equal(3, names.Skip(3).Take(3).Distinct().Count(n => n.StartsWith("Main_")));
            Assert.Equal(3, names.Skip(6).Take(3).Distinct().Count(n => n.StartsWith("Main_")));
        }

        [Fact]
        public void TheScrollingCameraSpeedFollowsThePlayersPlaceOnScreen()
        {
            Play play = Play.Launched();
            play.Hop();
            // Announcing 100 moves puts the camera into the scrolling mode that G5 reaches by
            // playing past 100 moves.
            MessengerGlobal<int>.Broadcast("MOVEMENTS_COUNT_CHANGED", 100);
            Oblanix.Common.CamCtrl camera = Play.Find<Oblanix.Common.CamCtrl>("CameraContainer");
            float SpeedAfterStandingAt(float viewportX)
            {
                for (int i = 0; i < 180; i++)
                {
                    // For 180 frames the player is pinned each frame at the given viewport x, near
                    // the top and 12 units deep, so the speed settles before _actualSpeed is read.
                    Play.Player.transform.position = UnityEngine.Camera.main.ViewportToWorldPoint(new Vector3(viewportX, 0.9f, 12f));
                    play.Frames(1);
                }
                return Host.Get<float>(camera, "_actualSpeed");
            }
            // Speed grows as the player nears the right edge: 1.5 to 2 at the middle, 4 to 5 at
            // 0.8, and 1 to 2 at 0.2.
            Assert.InRange(SpeedAfterStandingAt(0.5f), 1.5f, 2f);
            Assert.InRange(SpeedAfterStandingAt(0.8f), 4f, 5f);
            Assert.InRange(SpeedAfterStandingAt(0.2f), 1f, 2f);
        }
    }
}
