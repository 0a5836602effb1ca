/*
 * Drives the launched game frame by frame through the Play and Host helpers and checks the
 * playground's special cubes: a lift that travels between rest points and carries the player, a
 * mover built inside the test, rain drops that fall and burst, and a volatile cube that gives way
 * under the player. Stops samples a transform once per frame and records where it rested, so a
 * route is compared as an ordered list of positions rather than as timings. Pausing and continuing
 * go through play.Run click commands, and the rain test also listens on the global PAUSE_EVENT
 * message to time the pause.
 */
using System.Collections.Generic;
using System.Linq;
using Oblanix.Playground.Cubes;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CubeTests
    {
        // The places where the object rested for at least a few frames, in order.
        static List<Vector3> Stops(Play play, Transform mover, float seconds)
        {
            var stops = new List<Vector3>();
            Vector3 last = mover.position;
            int still = 0;
            for (int i = 0; i < seconds * 60; i++)
            {
                play.Frames(1);
                // Counts consecutive frames on which the position equalled the previous frame's
                // exactly; any movement resets the count to zero.
                still = mover.position == last ? still + 1 : 0;
                last = mover.position;
                if (still == 5 && (stops.Count == 0 || stops[stops.Count - 1] != last)) stops.Add(last);
            }
            return stops;
        }

        [Fact]
        public void G6_LiftsMoveAlongTheirMarkersCarryThePlayerAndHoldInPause()
        {
            Play play = Play.Launched();
            Transform lift = GameObject.Find("Playground/Segments/Medium_Lift/Lift").transform;
            // The lift rests at z 26, then 27, then passes 26 to rest at 25, then repeats 26 and
            // 27.
            Assert.Equal(new[] { 26f, 27f, 25f, 26f, 27f }, Stops(play, lift, 4.2f).Select(p => p.z));

            play.Hop();
            while (Play.At.z < 24) play.Hop();
            while (lift.position.z != 25f) play.Frames(1);
            // This hop is made only once the lift has reached z 25, and afterwards the player must
            // be parented to the lift.
            play.Hop();
            Assert.Same(lift, Play.Player.transform.parent);
            while (lift.position.z != 27f) play.Frames(1);
            // Carried by the lift, the player's z follows it to 27, compared to two decimal
            // places.
            Assert.Equal(27f, Play.At.z, 2);
            play.Run("click UI/Ingame/Pause", "wait 0.5");
            Vector3 held = lift.position;
            play.Run("wait 1");
            // While paused, the lift's position must not change at all.
            Assert.Equal(held, lift.position);
            play.Run("click UI/Pause/Continue", "wait 3");
            Assert.NotEqual(held, lift.position);
            while (lift.position.z != 27f) play.Frames(1);
            play.Hop();
            // Hopping off at z 27 lands the player alive at z 28 and y 0.5, parented back under
            // Characters.
            Assert.Equal((28f, 0.5f, false), (Play.At.z, Play.At.y, Play.Player.IsDead));
            Assert.Equal("Characters", Play.Player.transform.parent.name);
        }

        [Fact]
        public void AMoverGoesStartMiddleEndAndBackForItsLoopsAfterItsDelay()
        {
            Play play = Play.Launched();
            GameObject segment = GameObject.Find("Playground/Segments/Easy_Flat");
            GameObject root = new GameObject("Movable");
            root.transform.SetParent(segment.transform, false);
            root.transform.localPosition = new Vector3(5, 3, 0);
            GameObject start = new GameObject("Start");
            start.transform.SetParent(root.transform, false);
            new GameObject("Middle").transform.SetParent(root.transform, false);
            new GameObject("End").transform.SetParent(root.transform, false);
            root.transform.Find("Middle").localPosition = new Vector3(0, 0, 2);
            root.transform.Find("End").localPosition = new Vector3(0, 2, 2);
            MovableCube mover = root.AddComponent<MovableCube>();
            Host.Set(mover, "_cubeRenderer", start.AddComponent<Renderer>());
            Host.Set(mover, "_duration", 0.3f);
            Host.Set(mover, "_waitingTime", 0.2f);
            Host.Set(mover, "_loopsCount", 2);
            // Min and Max are both 0.5, so the delay is 0.5 s whichever value in the range is
            // taken.
            Host.Set(mover, "_startingDelay", new MovableCube.StartingDelay { Min = 0.5f, Max = 0.5f });
            mover.Create(segment, null);

            // 25 frames is less than the 0.5 s delay at 60 frames a second, so the root has not
            // left its start yet.
            play.Frames(25);
            Assert.Equal(new Vector3(5, 3, 0), root.transform.position);
            // Two loops of start, middle and end. From the end it returns straight to the start,
            // with no stop at the middle on the way back.
            Assert.Equal(new[] { new Vector3(5, 3, 0), new Vector3(5, 3, 2), new Vector3(5, 5, 2), new Vector3(5, 3, 0), new Vector3(5, 3, 2), new Vector3(5, 5, 2) },
                Stops(play, root.transform, 5f));
        }
    
        [Fact]
        public void G7_RainDropsFallEveryNextCubeTimeBurstOnACubeAndAfterAPauseWaitOnlyTheRest()
        {
            Play play = Play.Launched();
            while (Object.FindObjectOfType<RainCube>() == null) play.PlayUntilScore(Play.Score + 1);
            Transform segment = Object.FindObjectOfType<RainCube>().transform.parent;
            var spawned = new List<(RainCube drop, float at)>();
            // Drops that already exist are excluded, so only drops spawned during the watch count.
            RainCube[] earlier = segment.GetComponentsInChildren<RainCube>();
            var pauses = new List<(bool paused, float at)>();
            Callback<bool> onPause = paused => pauses.Add((paused, Time.timeSinceLevelLoad));
            MessengerGlobal<bool>.AddListener("PAUSE_EVENT", onPause);
            // Records each new drop with the time of the first frame it was seen, so spawn times
            // are exact to one frame.
            void Watch(int frames)
            {
                for (int i = 0; i < frames; i++)
                {
                    play.Frames(1);
                    foreach (RainCube drop in segment.GetComponentsInChildren<RainCube>())
                        if (!earlier.Contains(drop) && !spawned.Any(s => s.drop == drop)) spawned.Add((drop, Time.timeSinceLevelLoad));
                }
            }
            Watch(8 * 60);
            // Gap i is spawn i+1 minus spawn i, because Select's index on the skipped sequence
            // points at the previous spawn. For example, spawns at 3.0, 5.5 and 8.0 give gaps of
            // 2.5 and 2.5.
            float[] gaps = spawned.Skip(1).Select((s, i) => s.at - spawned[i].at).ToArray();
            Assert.True(gaps.Length >= 2 && gaps.All(g => Mathf.Abs(g - 2.5f) < 0.05f));
            // The second-newest drop has had time to land. It must have burst: renderer and
            // collider are off, and a particle clone sits at its z.
            RainCube burst = spawned[spawned.Count - 2].drop;
            Assert.False(burst.CubeRenderer.enabled || burst.CubeCollider.enabled);
            Assert.Contains(Host.SceneObjects(), go => go.name == "RainParticles(Clone)" && Mathf.Abs(go.transform.position.z - burst.transform.position.z) < 0.01f);
            // Every older drop, earlier ones included, must have been destroyed, so it compares
            // equal to null.
            Assert.True(earlier.Concat(spawned.Take(spawned.Count - 2).Select(s => s.drop)).All(drop => drop == null));

            float last = spawned[spawned.Count - 1].at;
            while (Time.timeSinceLevelLoad < last + 1f) Watch(1);
            play.Run("click UI/Ingame/Pause");
            // 120 frames paused is about two seconds at 60 frames a second.
            Watch(120);
            play.Run("click UI/Pause/Continue");
            int before = spawned.Count;
            while (spawned.Count == before) Watch(1);
            MessengerGlobal<bool>.RemoveListener("PAUSE_EVENT", onPause);
            // waited runs from the last spawn to the first pause event. rest runs from the last
            // unpause to the next spawn. If the pause came 1.0 s after a spawn, the next drop is
            // expected 1.5 s after continuing.
            float waited = pauses[0].at - last, rest = spawned[before].at - pauses.Last(p => !p.paused).at;
            Assert.Equal(2.5f - waited, rest, 1);
        }
    
        [Fact]
        public void G8_AVolatileCubeShakesOnceStoodOnThenVanishesAndThePlayerFalls()
        {
            Play play = Play.Launched();
            while (!(Play.FloorAhead() is VolatileCube) && !Play.Player.IsDead) play.PlayUntilScore(Play.Score + 1);
            var volatileCube = (VolatileCube)Play.FloorAhead();
            Vector3 rest = volatileCube.transform.position;
            // Until stood on, the volatile cube does not move.
            play.Frames(30);
            Assert.Equal(rest, volatileCube.transform.position);

            play.Hop();
            Assert.Same(volatileCube, Play.Player.Dock);
            var shakes = new HashSet<Vector3>();
            // More than three distinct positions within 60 frames counts as shaking.
            for (int i = 0; i < 60; i++)
            {
                play.Frames(1);
                shakes.Add(volatileCube.transform.position);
            }
            Assert.True(shakes.Count > 3);
            play.Run("wait 1.5");
            Assert.False(volatileCube.CubeRenderer.enabled);
            Assert.True(Play.Player.IsDead);
            // The voice clip's name must appear in what play.Screen() returns.
            Assert.Contains("CharacterVoice_Oou", play.Screen());
        }
    }
}
