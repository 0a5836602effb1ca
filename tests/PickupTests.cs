/*
 * Each test launches its own game through Play, with a settings file that may be seeded with saved
 * values. It then hops the player and checks coins, zombie tokens and the teleport by reading the
 * screen dump, the saved PlayerPrefs and objects found in the scene. Play.Coins and Play.Score are
 * static reads of the running game, so every value captured before an action is compared after it.
 * Any Messenger listener a test adds is removed before its assertions.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using Oblanix.Playground.Cubes;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PickupTests
    {
        [Fact]
        public void G9_CoinsExistByChanceAndEachPickupAddsASavedCoinOnce()
        {
            // The saved coin count starts at 998, so the two pickups below reach 1000 and also
            // check the abbreviated "1.0K" label.
            Play play = Play.Launched(1, "APPSTOREKIT_PLAYERPREFS_COINS", 998);
            Transform easy = GameObject.Find("Playground/Segments/Easy_Flat").transform;
            int coins = easy.GetComponentsInChildren<Coin>().Length;
            // Coins appear by chance, so the test checks only that the first segment holds between
            // one and five.
            Assert.InRange(coins, 1, 5);
            Assert.Equal("998", play.Text("UI/Coins/Count"));

            // Hops at most twelve times and stops as soon as the saved count changes. `before` is
            // read once, in the loop initializer. If no coin is reached in twelve hops, the
            // equality check that follows fails.
            void HopToACoin()
            {
                for (int before = Play.Coins, i = 0; i < 12 && Play.Coins == before; i++) play.Hop();
            }
            HopToACoin();
            Assert.Equal(999, Play.Coins);
            string screen = play.Screen();
            Assert.Contains("text UI/Coins/Count: 999", screen);
            // The screen lists animator triggers since the previous screen as "Object:Trigger", so
            // this shows the counter reacted to the pickup.
            Assert.Contains("Coins:CoinCollected", screen);
            // A hop made by a swipe must leave the count at 999, so the coin already taken gives
            // nothing a second time.
            play.Hop("swipe up");
            Assert.Equal(999, Play.Coins);

            HopToACoin();
            Assert.Equal(1000, Play.Coins);
            Assert.Equal("1.0K", play.Text("UI/Coins/Count"));
        }
    
        /// <summary>
        /// Every ZombieToken in the scene, read again on each call so that G10 can poll until one
        /// appears.
        /// </summary>
        static ZombieToken[] Tokens() { return Object.FindObjectsOfType(typeof(ZombieToken)).Cast<ZombieToken>().ToArray(); }

        [Fact]
        public void G10_AZombieTokenReplacesACoinIsKeptAndBringsThePlayerBackAsTheZombie()
        {
            Play play = Play.Launched();
            // A fresh game starts with no token. The loop below plays one point at a time until
            // one is spawned.
            Assert.Empty(Tokens());
            while (Tokens().Length == 0) play.PlayUntilScore(Play.Score + 1);
            // Single fails unless exactly one token exists when the first one is seen.
            ZombieToken token = Tokens().Single();
            // A ray cast 3 units down from the token must hit a static cube whose position is
            // exactly 2 units below the token.
            Assert.True(Physics.Raycast(token.transform.position, Vector3.down, out RaycastHit hit, 3f));
            Assert.Equal(Cube.Type.STATIC, hit.collider.GetComponent<ColliderData>().Cube.CubeType);
            Assert.Equal(2f, Vector3.Distance(hit.transform.position, token.transform.position));
            // No coin shares the token's position, which shows that the token took a coin's place.
            Assert.DoesNotContain(Object.FindObjectsOfType(typeof(Coin)), c => ((Coin)c).transform.position == token.transform.position);

            while (PlayerPrefs.GetInt("ZOMBIE_TOKENS") == 0) play.PlayUntilScore(Play.Score + 1);
            play.Frames(60);
            Assert.NotNull(GameObject.Find("UI/Ingame/ZombieToken"));
            // Records the parent of every segment created from here on. The loop stops after four
            // have been made, or earlier if the player dies.
            var made = new List<Transform>();
            Callback<Oblanix.Playground.Segments.Segment> onMade = segment => made.Add(segment.transform.parent);
            MessengerGlobal<Oblanix.Playground.Segments.Segment>.AddListener(Oblanix.Playground.Segments.Segment.MSG_SEGMENT_CREATED, onMade);
            while (made.Count < 4 && !Play.Player.IsDead) play.PlayUntilScore(Play.Score + 1);
            MessengerGlobal<Oblanix.Playground.Segments.Segment>.RemoveListener(Oblanix.Playground.Segments.Segment.MSG_SEGMENT_CREATED, onMade);
            // A token already held means none of the next segments carries a new one.
            Assert.DoesNotContain(Tokens(), t => made.Contains(t.transform.parent));

            play.DieOnACrusher();
            play.Run("wait 3");
            // Dying uses up the held token, so the saved count drops back to 0.
            Assert.Equal(0, PlayerPrefs.GetInt("ZOMBIE_TOKENS"));
            Assert.Equal(("Zombie", true, false), (Play.Player.name, Play.Player.IsZombie, Play.Player.IsDead));
            // The revived zombie stands half a unit above some segment's start connection cube.
            Assert.Contains(Play.At - new Vector3(0, 0.5f, 0), Object.FindObjectsOfType(typeof(Playground.Segments.Segment))
                .Select(s => ((Playground.Segments.Segment)s).StartConnectionCube.transform.position));
            string screen = play.Screen();
            Assert.Contains("background RGBA(0.125, 0.188, 0.125, 1.000)", screen);
            Assert.Contains("music: MusicZombie", screen);
            // During zombie mode, the pause panel offers Continue but hides the Collection and
            // Colors buttons.
            play.Run("click UI/Ingame/Pause", "wait 0.5");
            screen = play.Screen();
            Assert.Contains("button UI/Pause/Continue", screen);
            Assert.DoesNotContain("button UI/Pause/Collection", screen);
            Assert.DoesNotContain("button UI/Pause/Colors", screen);
        }

        // The zombie is made at a frame's end while a finger is down; it takes the lift once started.
        [Fact]
        public void AZombieMadeBetweenPressAndLiftTakesTheTouch()
        {
            Play play = Play.Launched();
            for (int i = 0; i < 25; i++) play.Run("tap", "wait 0.6");
            play.Run("click UI/Powerups/Teleport/Button", "wait 3");
            for (int i = 0; i < 14; i++) play.Run("tap", "wait 0.6");
            // The zombie answered a tap with a forward move, and the host logged no errors during
            // the handover.
            Assert.Contains("Zombie:MoveForward", play.Screen());
            Assert.Empty(Host.Errors);
        }

        // Left behind by the scrolling camera, the player wakes as the zombie back in view.
        [Fact]
        public void AZombieWakingPastTheLeftEdgeIsBroughtBackIntoView()
        {
            Play play = Play.Launched(1, "APPSTOREKIT_PLAYERPREFS_COINS", 1000);
            play.Run("tap", "wait 0.7");
            for (int i = 0; i < 10; i++) play.Run("click UI/Powerups/Teleport/Button", "wait 3");
            play.Run("wait 1.5");
            for (int i = 0; i < 36; i++) play.Run("tap", "wait 0.35");
            play.Run("wait 14");
            Assert.Equal("Zombie", Play.Player.name);
            // The player's viewport x lies between 0 and 1, which means it is horizontally on
            // screen.
            Assert.InRange(Camera.main.WorldToViewportPoint(Play.At).x, 0f, 1f);
            play.Hop();
            Assert.Contains("Zombie:MoveForward", play.Screen());
        }

        [Fact]
        public void G12_TeleportCostsOneTwoThreeCoinsCarriesToTheNextSegmentStartAndScoresTheDistance()
        {
            // Three coins pay for prices 1 and 2 (1 + 2 = 3), which leaves nothing for the third
            // teleport at price 3.
            Play play = Play.Launched(1, "APPSTOREKIT_PLAYERPREFS_COINS", 3);
            play.Hop();
            int coins = Play.Coins, score = Play.Score;
            Vector3 from = Play.At;
            // The coin is picked ahead of the start, on the path the teleport skips over.
            Coin coin = Object.FindObjectsOfType(typeof(Coin)).Cast<Coin>().First(c => c.transform.position.z > from.z);
            play.Run("click UI/Powerups/Teleport/Button", "wait 0.2");
            Assert.True(Play.Player.TeleportInProgress);
            // Collecting during a teleport does nothing, so the coin stays drawn.
            coin.Collect(Play.Player);
            Assert.True(coin.CubeRenderer.enabled);
            play.Run("wait 3");

            Vector3 to = Play.At;
            Assert.Equal(12f, to.z);
            Assert.Equal("Medium_Climb", GameObject.Find("Playground/Segments").transform.GetChild(1).name);
            // Coins drop by the first price of 1. The score rises by the truncated distance from
            // the start to the landing cell, whose centre is half a unit below the player.
            Assert.Equal((coins - 1, score + (int)Vector3.Distance(from, to - new Vector3(0, 0.5f, 0))), (Play.Coins, Play.Score));
            Assert.Equal("2", play.Text("UI/Powerups/Teleport/Price"));

            play.Run("click UI/Powerups/Teleport/Button", "wait 3");
            // The second teleport costs 2, making 3 in all, and carries the player to z 22.
            Assert.Equal((coins - 3, 22f), (Play.Coins, Play.At.z));
            Assert.Equal("3", play.Text("UI/Powerups/Teleport/Price"));
            play.Run("click UI/Powerups/Teleport/Button", "wait 3");
            // With 0 coins against a price of 3, the press neither moves the player nor takes
            // coins.
            Assert.Equal((coins - 3, 22f), (Play.Coins, Play.At.z));
            string screen = play.Screen();
            Assert.Contains("Button:CoinsNeeded", screen);
            Assert.Contains("Coins:CoinsNeeded", screen);
        }
    }
}
