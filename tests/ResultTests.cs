/*
 * Tests the end of a run: deaths lead to the result panel, a new record is saved and rewarded, the
 * promo has its timing, tokens are counted, and a second death is ignored. Most tests play through
 * Play until the player dies, then read the screen dump and PlayerPrefs. Others call GameSingleton
 * directly or broadcast the Messenger messages that the game itself sends, reading private fields
 * through Host.Get. Listeners are added for one test and removed before its assertions.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using Oblanix.Entities.Characters;
using Oblanix.Playground.Cubes;
using UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ResultTests
    {
        [Fact]
        public void G11_DeathsEndInTheResultANewRecordIsSavedRewardedAndRestartKeepsCoinsAndBest()
        {
            Play play = Play.Launched();
            var deaths = new List<(int score, int coins)>();
            // Captures the score and saved coins at the start of every death, so each later check
            // compares against that death's own values.
            Callback<Character> onDeath = c => deaths.Add((Play.Score, Play.Coins));
            MessengerGlobal<Character>.AddListener("CHARACTER_DEATH_EVENT_START", onDeath);
            play.DieInAGap();
            // With fresh settings, the first death's score becomes the saved best.
            int best = deaths[0].score;
            string screen = play.Screen();
            Assert.Contains("text UI/Result/Normal/Score: " + best, screen);
            Assert.Contains("text UI/Result/Best: BEST " + best + "\n", screen);
            Assert.Equal(best, PlayerPrefs.GetInt("BEST_SCORE"));
            Assert.Contains("button UI/Result/Promo/View", screen);
            // A first result without a record shows the normal panel, and the coins saved at death
            // stay unchanged.
            Assert.DoesNotContain("UI/Result/NewRecord", screen);
            Assert.Equal(deaths[0].coins, Play.Coins);

            play.Run("click UI/Result/Restart", "wait 0.5");
            screen = play.Screen();
            Assert.Contains("text UI/Ingame/Score: 0", screen);
            Assert.Contains("text UI/Ingame/Best: " + best, screen);
            Assert.Contains("text UI/Coins/Count: " + deaths[0].coins, screen);

            // Passing the best during play fires the banner.
            play.PlayUntilScore(best + 1);
            Assert.Contains("Banner:Show", play.Screen());
            while (GameObject.Find("UI/Result") == null) play.DieOnACrusher();
            MessengerGlobal<Character>.RemoveListener("CHARACTER_DEATH_EVENT_START", onDeath);
            (int score, int coins) = deaths.Last();
            screen = play.Screen();
            Assert.Contains("Death_1", screen);
            Assert.Contains("Trumpet_drums", screen);
            // The reward is (score + 4) / 5 in integer division, which rounds up. For example, 23
            // gives 27 / 5 = 5.
            Assert.Contains("text UI/Result/NewRecord/Reward: REWARD " + (score + 4) / 5, screen);
            Assert.Equal((score, coins + (score + 4) / 5), (PlayerPrefs.GetInt("BEST_SCORE"), Play.Coins));
        }

        [Fact]
        public void ThePromoShowsOnTheFirstAndEverySeventhResultWithoutARecord()
        {
            // Starting the promo counter at 5 with a best of 100 keeps both deaths short of a
            // record. The first result then omits the promo and the second shows it.
            Play play = Play.Launched(1, "UI.SC3DBtnCtrl.SHOWED_COUNT", 5, "BEST_SCORE", 100);
            play.DieInAGap();
            Assert.DoesNotContain("button UI/Result/Promo/View", play.Screen());
            play.Run("click UI/Result/Restart", "wait 0.5");
            play.DieInAGap();
            Assert.Contains("button UI/Result/Promo/View", play.Screen());
        }

        [Fact]
        public void TheRecordRewardIsTheRecordOverFiveRoundedUp()
        {
            Play.Launched(1, "BEST_SCORE", 10);
            // Falls back to Host.SceneObjects when FindObjectsOfType returns no ResultUI.
            ResultUI result = Object.FindObjectsOfType(typeof(UIPanel)).OfType<ResultUI>().FirstOrDefault()
                ?? Host.SceneObjects().Select(go => go.GetComponent<ResultUI>()).First(r => r != null);
            // Sets the record and broadcasts the result message with -1, then reads the private
            // reward field. 20 gives 24 / 5 = 4.
            int RewardFor(int record)
            {
                GameSingleton.Instance.SetNewRecordScore(record);
                MessengerGlobal<int>.Broadcast("UI_SHOW_RESULT_BROADCASTED", -1);
                return Host.Get<int>(result, "_coinsRewardForAdd");
            }
            Assert.Equal(5, RewardFor(23));
            Assert.Equal(4, RewardFor(20));
        }

        [Fact]
        public void TheRecordIsAnnouncedOnceOnTheMoveThatPassesTheBest()
        {
            Play play = Play.Launched(1, "BEST_SCORE", 3);
            var heard = new List<int>();
            // Records the score each time the record message is heard. Over six hops from a best
            // of 3, it must be heard once, at score 3.
            Callback<int> listener = best => heard.Add(Play.Score);
            MessengerGlobal<int>.AddListener("NEW_RECORD_ACHIEVED", listener);
            for (int i = 0; i < 6; i++) play.Hop();
            MessengerGlobal<int>.RemoveListener("NEW_RECORD_ACHIEVED", listener);
            Assert.Equal(new[] { 3 }, heard);
        }

        [Fact]
        public void ZombieTokensAreAddedUsedAndRunOut()
        {
            Play.Launched();
            GameSingleton game = GameSingleton.Instance;
            // With no tokens, UseZombieToken returns false. Two tokens allow exactly two uses.
            Assert.False(game.UseZombieToken());
            game.AddZombieToken();
            game.AddZombieToken();
            Assert.True(game.ZombieModeAvailable);
            Assert.True(game.UseZombieToken());
            Assert.True(game.UseZombieToken());
            Assert.False(game.UseZombieToken());
            Assert.False(game.ZombieModeAvailable);
        }

        [Fact]
        public void ASecondDeathDuringTheFirstDoesNothing()
        {
            Play play = Play.Launched();
            var deaths = new List<Character>();
            int results = 0;
            Callback<Character> onDeath = deaths.Add;
            Callback<int> onResult = v => results++;
            MessengerGlobal<Character>.AddListener("CHARACTER_DEATH_EVENT_START", onDeath);
            MessengerGlobal<int>.AddListener("UI_SHOW_RESULT_BROADCASTED", onResult);
            while (Play.FloorAhead() != null) play.PlayUntilScore(Play.Score + 1);
            play.Run("tap", "wait 0.6");
            // Any ColliderData serves as the killer in a forced second death, which is sent
            // together with a volatile-cube message while the first death is running.
            ColliderData killer = Object.FindObjectOfType<ColliderData>();
            MessengerGlobal<ColliderData, Vector3>.Broadcast("CHARACTER_KILLER_BY_KILLER_OBJECT", killer, Play.At);
            MessengerGlobal<VolatileCube>.Broadcast("VOLATILE_DISAPPEAR", null);
            play.Run("wait 5");
            MessengerGlobal<Character>.RemoveListener("CHARACTER_DEATH_EVENT_START", onDeath);
            MessengerGlobal<int>.RemoveListener("UI_SHOW_RESULT_BROADCASTED", onResult);
            // Only one death start and one result broadcast may follow.
            Assert.Single(deaths);
            Assert.Equal(1, results);
        }
    }
}
