using System;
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

        public Play(int seed = 1, string prefsFile = null)
        {
            PrefsFile = prefsFile ?? Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".txt");
            Game = new GameHost(seed, PrefsFile);
        }

        // Launched and past the splash, in game with the touch-to-start button up.
        public static Play Launched(int seed = 1)
        {
            var play = new Play(seed);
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

        public static T Find<T>(string path) where T : Component { return GameObject.Find(path).GetComponent<T>(); }

        public static bool Idle(Character c) { return Host.Get<bool>(c, "_isInIdle") && !c.TeleportInProgress; }

        public void Frames(int count)
        {
            for (int i = 0; i < count && !Game.Ended; i++) Game.Wait(Host.FrameTime);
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

        float _lastKillerTop = float.MinValue;

        // Whether a tap now lands on a floor, clear of a falling drop or a crusher on the way down.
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
            foreach (Collider k in Physics.OverlapSphere(landing, 8f))
            {
                ColliderData d = k.GetComponent<ColliderData>();
                if (d == null || d.Collectable || (d.Cube.CubeType != Cube.Type.RAIN && d.Cube.CubeType != Cube.Type.MOVABLE)) continue;
                Bounds b = k.bounds;
                if (new Vector2(b.center.x - landing.x, b.center.z - landing.z).magnitude > 0.8f || b.max.y < landing.y - 0.5f) continue;
                bool rising = b.max.y >= _lastKillerTop;
                _lastKillerTop = b.max.y;
                if (d.Cube.CubeType == Cube.Type.RAIN || !rising || b.min.y < landing.y + 1.9f) return false;
            }
            return true;
        }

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
