using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using Example;
using Oblanix.Entities.Characters;
using Oblanix.Playground.Cubes;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// The game started through the example's host, as `dotnet run --project example` starts it,
    /// with a fresh settings file, and a player's eyes and fingers.
    /// </summary>
    class Play
    {
        public readonly GameHost Game;
        public readonly string PrefsFile;

        public Play(int seed = 1, string prefsFile = null, string facebookFile = null)
        {
            PrefsFile = prefsFile ?? Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".txt");
            Game = new GameHost(seed, PrefsFile, facebookFile);
        }

        // Launched and past the splash, in game with the touch-to-start button up; the settings
        // file may hold what an earlier run saved, as key and number pairs.
        public static Play Launched(int seed = 1, params object[] saved)
        {
            string file = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(file, Enumerable.Range(0, saved.Length / 2).Select(i => saved[2 * i] + "\tint\t" + saved[2 * i + 1]));
            var play = new Play(seed, file);
            play.Run("wait 2");
            return play;
        }

        public string Run(params string[] commands)
        {
            return string.Concat(commands.Select(Game.Execute));
        }

        public string Screen() { return Game.Execute("screen"); }

        // The player's animator triggers since the last screen.
        public string[] Moves()
        {
            string line = Screen().Split('\n').First(l => l.StartsWith("triggers:"));
            return line.Substring(9).Split(',').Select(m => m.Trim()).Where(m => m.StartsWith(Player.name + ":")).ToArray();
        }

        public static PlayerCharacter Player { get { return GameSingleton.Instance.PlayerCharacter(); } }

        public static Vector3 At { get { return Player.transform.position; } }

        public static int Score { get { return GameSingleton.Instance.ActualScore; } }

        public static int Coins { get { return PlayerPrefs.GetInt("APPSTOREKIT_PLAYERPREFS_COINS"); } }

        public string Text(string path)
        {
            string line = Screen().Split('\n').FirstOrDefault(l => l.StartsWith("text " + path + ": "));
            return line == null ? null : line.Substring(line.IndexOf(": ") + 2);
        }

        public static T Find<T>(string path) where T : Component { return GameObject.Find(path).GetComponent<T>(); }

        public static bool Idle(Character c) { return Host.Get<bool>(c, "_isInIdle") && !c.TeleportInProgress; }

        int _frames;

        // A test that waits for what never comes fails after ten minutes of game time.
        public void Frames(int count)
        {
            for (int i = 0; i < count && !Game.Ended; i++)
            {
                if (++_frames > 36000) throw new TimeoutException("the game ran for ten minutes");
                Game.Wait(Host.FrameTime);
            }
        }

        public void UntilIdle()
        {
            for (int i = 0; i < 120 && !Idle(Player); i++) Frames(1);
        }

        // A tap, then the hop it starts until the landing.
        public void Hop(string command = "tap")
        {
            Run(command);
            Frames(3);
            UntilIdle();
        }

        static bool FloorAt(Vector3 p)
        {
            return Physics.OverlapSphere(p, 0.0001f).Any(c =>
            {
                ColliderData d = c.GetComponent<ColliderData>();
                return d != null && (d.Cube.CubeType == Cube.Type.STATIC || d.Cube.CubeType == Cube.Type.LIFT || d.Cube.CubeType == Cube.Type.VOLATILE);
            });
        }

        readonly Dictionary<Collider, float> _killerTops = new Dictionary<Collider, float>();

        // Whether a tap now lands on a floor, clear of falling drops, and of a crusher unless it is
        // on its way up and already above the body.
        bool SafeToHop()
        {
            Character c = Player;
            Transform t = c.transform;
            bool straight = FloorAt(t.Find("Straight").position), above = FloorAt(t.Find("1stAbove").position);
            bool under1 = FloorAt(t.Find("1stUnder").position), under2 = FloorAt(t.Find("2ndUnder").position);
            Vector3 landing;
            if (straight) { if (above) return false; landing = t.Find("Straight").position + Vector3.up * 0.5f; }
            else if (under1) landing = t.Find("1stUnder").position + Vector3.up * 0.5f;
            else if (under2) landing = t.Find("2ndUnder").position + Vector3.up * 0.5f;
            else return false;
            bool safe = true;
            foreach (Collider k in Physics.OverlapSphere(landing, 8f))
            {
                ColliderData d = k.GetComponent<ColliderData>();
                if (d == null || d.Collectable || (d.Cube.CubeType != Cube.Type.RAIN && d.Cube.CubeType != Cube.Type.MOVABLE)) continue;
                Bounds b = k.bounds;
                if (new Vector2(b.center.x - landing.x, b.center.z - landing.z).magnitude > 0.8f || b.max.y < landing.y - 0.5f) continue;
                bool rising = _killerTops.TryGetValue(k, out float top) && b.max.y > top;
                _killerTops[k] = b.max.y;
                if (d.Cube.CubeType == Cube.Type.RAIN || !rising || b.min.y < landing.y + 1.5f) safe = false;
            }
            return safe;
        }

        // The cube a tap now lands on, or null where the floor ahead is missing.
        public static Cube FloorAhead()
        {
            Transform t = Player.transform;
            foreach (string feller in new[] { "Straight", "1stUnder", "2ndUnder" })
            {
                ColliderData floor = Physics.OverlapSphere(t.Find(feller).position, 0.0001f).Select(c => c.GetComponent<ColliderData>()).FirstOrDefault(d => d != null);
                if (floor != null) return floor.Cube;
            }
            return null;
        }

        static bool CrusherAhead()
        {
            Vector3 body = Player.transform.Find("1stUnder").position + Vector3.up;
            return Physics.OverlapSphere(body, 0.1f).Any(c => c.GetComponent<ColliderData>() != null && c.GetComponent<ColliderData>().Cube.CubeType == Cube.Type.MOVABLE);
        }

        // Plays on until a tap can go where that death waits, then taps and waits for the end.
        void DieWhere(Func<bool> deadly)
        {
            for (int frame = 0; frame < 36000 && !Player.IsDead; frame++)
            {
                if (Idle(Player) && deadly()) Run("tap");
                else if (Idle(Player) && SafeToHop()) Hop();
                else Frames(1);
            }
            Run("wait 6");
        }

        // A tap where the floor ahead is missing: a gap while the lift is away, or off the lift.
        public void DieInAGap() { DieWhere(() => FloorAhead() == null); }

        // A tap into the cell where the crusher rests at the bottom of its way.
        public void DieOnACrusher() { DieWhere(CrusherAhead); }

        // Hops as a careful player does until the score reaches that count: waiting for a lift, a
        // drop to pass or a crusher to rise.
        public void PlayUntilScore(int score, int maxSeconds = 300)
        {
            for (int frame = 0; Score < score && frame < maxSeconds * 60 && !Player.IsDead; frame++)
            {
                if (Idle(Player) && SafeToHop()) Hop();
                else Frames(1);
            }
        }
    }
}
