/*
 * Tests the collection and colour shops, the settings panel, in-app store purchases and restores,
 * Facebook sharing, audio, and the scrolling background. Each test drives a game through Play,
 * then compares the screen dump, the saved settings file and scene objects. Some private fields
 * and handlers are reached through Host.Get or reflection, and some game messages are broadcast
 * directly. Helpers return visible buttons, make the player a zombie, or end a run on the result
 * panel.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Common;
using Oblanix.Entities.Characters;
using Prime31;
using Social.FB;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class ShopAndSettingsTests
    {
        /// <summary>
        /// Path prefixes of the collection and colours pages, where each record is a child named
        /// after its character or theme.
        /// </summary>
        const string Characters = "UI/Collection/Pages/Content/", Themes = "UI/Colors/Pages/Content/";
        /// <summary>
        /// Background lines exactly as the screen prints them, used to tell which theme is shown.
        /// </summary>
        const string DefaultSky = "background RGBA(0.529, 0.808, 0.922, 1.000)", OrangeSky = "background RGBA(1.000, 0.627, 0.251, 1.000)";
        const string ZombieSky = "background RGBA(0.125, 0.188, 0.125, 1.000)";

        /// <summary>
        /// Launched writes the settings file as "key\tint\tvalue" lines, so tests look for whole
        /// saved entries in this text.
        /// </summary>
        static string Saved(Play play) { return File.ReadAllText(play.PrefsFile); }

        /// <summary>
        /// Reads the volume of the music controller's private AudioSource.
        /// </summary>
        static float MusicVolume { get { return Host.Get<AudioSource>(Audio.MusicCtrl.Instance, "_audioSource").volume; } }

        static string[] Buttons(string screen, string under)
        {
            // Drops the 7 characters of "button " and the prefix. For example, "button
            // UI/Settings/MusicOn" under "UI/Settings/" gives "MusicOn". The order is the
            // screen's.
            return screen.Split('\n').Where(l => l.StartsWith("button " + under)).Select(l => l.Substring(7 + under.Length)).ToArray();
        }

        // Dies with a zombie token, falling where the lift has left, and comes back as the zombie ahead.
        static void BecomeZombie(Play play)
        {
            // A token is added directly so the fall ends in a revival instead of the result panel.
            GameSingleton.Instance.AddZombieToken();
            while (Play.At.z < 24) play.Hop();
            // Waits until the lift has moved on past z 26.5, so the tap lands on empty space.
            Transform lift = GameObject.Find("Playground/Segments/Medium_Lift/Lift").transform;
            while (lift.position.z < 26.5f) play.Frames(1);
            play.Run("tap", "wait 6");
            Assert.True(Play.Player.IsZombie);
        }

        // Falls off behind the first cube after a few hops, to the result panel.
        static void Die(Play play, int hopsForward = 1)
        {
            // A swipe left turns the player backwards, and hopping continues until z drops below
            // 0, off the first cube.
            for (int i = 0; i < hopsForward; i++) play.Hop();
            play.Hop("swipe left");
            while (Play.At.z >= 0) play.Hop();
            play.Run("wait 4");
            Assert.Contains("button UI/Result/Restart", play.Screen());
        }

        [Fact]
        public void G14_SettingsFlipMusicEffectsAndShadowsAndAreSavedWhenThePanelCloses()
        {
            Play play = Play.Launched();
            play.Hop();
            // The screen lists sounds and triggers since the previous screen, so this call clears
            // what came before.
            play.Screen();
            play.Run("click UI/Ingame/Pause", "click UI/Pause/Settings", "click UI/Settings/MusicOff", "wait 2", "click UI/Settings/SfxOff", "click UI/Settings/ShadowsOn");
            string screen = play.Screen();
            // Each setting shows the button that flips it, so turning music and effects off and
            // shadows on leaves MusicOn, SfxOn and ShadowsOff.
            Assert.Equal(new[] { "MusicOn", "SfxOn", "ShadowsOff", "Continue" }, Buttons(screen, "UI/Settings/"));
            // Five clicks but four click sounds: the click made after SfxOff is silent.
            Assert.Contains("sounds: ButtonClick, ButtonClick, ButtonClick, ButtonClick\n", screen);
            Assert.Contains("music: Music at volume 0.00\n", screen);
            Assert.Equal(LightShadows.Soft, Play.Find<Light>("Light").shadows);
            // While the panel is open, the file still holds music enabled. Values are saved when
            // the panel closes.
            Assert.Contains("MUSIC_ENABLED\tint\t1", Saved(play));

            play.Run("click UI/Settings/Continue", "wait 0.5");
            screen = play.Screen();
            Assert.Contains("button UI/Pause/Continue", screen);
            Assert.Contains("sounds: \n", screen);
            foreach (string key in new[] { "MUSIC_ENABLED\tint\t0", "SFX_ENABLED\tint\t0", "SHADOWS_ENABLED\tint\t1" })
                Assert.Contains(key, Saved(play));

            play.Run("click UI/Pause/Settings", "click UI/Settings/MusicOn", "click UI/Settings/SfxOn", "click UI/Settings/ShadowsOff", "wait 0.5");
            // Half a second after music is turned back on, the volume is still rising. Three
            // seconds later it has reached 0.40.
            Assert.InRange(MusicVolume, 0.1f, 0.3f);
            Assert.Equal(LightShadows.None, Play.Find<Light>("Light").shadows);
            play.Run("wait 3");
            screen = play.Screen();
            Assert.Contains("music: Music at volume 0.40\n", screen);
            // MusicOn was clicked while effects were still off, so only the SfxOn and ShadowsOff
            // clicks are heard.
            Assert.Contains("sounds: Music, ButtonClick, ButtonClick\n", screen);
        }

        [Fact]
        public void G15_CharactersAreUsedOrBoughtWithCoinsOrThroughTheStore()
        {
            // 100 coins buy the Monkey and leave 25, so the Monkey cost 75.
            Play play = Play.Launched(1, AppStoreKit.COINS, 100);
            play.Hop();
            play.Run("click UI/Ingame/Collection", "wait 0.5", "click " + Characters + "Monkey/BuyCoins", "wait 2");
            string screen = play.Screen();
            Assert.Equal("Monkey", Play.Player.name);
            Assert.Contains("text UI/Coins/Count: 25\n", screen);
            Assert.Contains("text " + Characters + "Mouse/BuyMoney/Price: $0.99\n", screen);
            Assert.Contains(AppStoreKit.IN_APP_PRODUCT + "Character_Monkey\tint\t1", Saved(play));

            play.Run("click " + Characters + "Mouse/BuyCoins");
            // Too few coins for the Mouse only fires the CoinsNeeded trigger.
            Assert.Contains("triggers: Coins:CoinsNeeded\n", play.Screen());
            play.Run("click " + Characters + "Mouse/BuyMoney", "wait 0.2");
            screen = play.Screen();
            // A money purchase of a product the store does not own ends in this message, and the
            // product stays unbought.
            Assert.Contains("text UI/Message/Text: Unable to purchase product at this time.\n", screen);
            Assert.False(AppStoreKit.Instance.IsInAppProductPurchased("Character_Mouse"));

            // Digger's View and Lilows' Use each open a page instead of changing character. The
            // swipe then scrolls the pages.
            play.Run("click UI/Message/Ok", "click " + Characters + "Digger/View", "click " + Characters + "Lilows/Use", "swipe left", "wait 8");
            screen = play.Screen();
            Assert.Contains("/CollectionDiggerAndroid.html\npage opened: http://www.zentaria.com/", screen);
            Assert.Contains("/CollectionLilowsAndroid.html\n", screen);
            Transform pages = GameObject.Find("UI/Collection/Pages").transform, content = pages.Find("Content");
            Assert.NotEqual(pages.position.x, content.position.x);
            // After the swipe settles, the content has moved, and one record lies within 0.1 of
            // the pages' centre.
            Assert.Contains(Enumerable.Range(0, content.childCount), i => Mathf.Abs(content.GetChild(i).position.x - pages.position.x) < 0.1f);

            play.Run("click UI/Collection/Continue", "wait 3.5");
            play.Screen();
            play.Hop();
            // The Lilows press did not change the player, so only the Monkey's move is listed.
            Assert.Equal(new[] { "Monkey:MoveForward" }, play.Moves());

            play.Run("click UI/Ingame/Pause", "click UI/Pause/Collection", "click " + Characters + "Penguin/Use");
            Assert.Equal("Penguin", Play.Player.name);
            // Closing the collection opened from pause returns to the pause panel, not to the
            // game.
            play.Run("click " + Characters + "Monkey/Use", "click UI/Collection/Continue");
            Assert.Equal("Monkey", Play.Player.name);
            Assert.Contains("button UI/Pause/Continue", play.Screen());
        }

        [Fact]
        public void G16_ColourThemesAreUsedOrBoughtAndSavedAndTheZombieThemeFadesIn()
        {
            // 200 coins buy Orange and leave 50, so Orange cost 150.
            Play play = Play.Launched(1, AppStoreKit.COINS, 200);
            play.Hop();
            play.Run("click UI/Ingame/Colors", "wait 0.5", "click " + Themes + "Orange/BuyCoins", "wait 2");
            string screen = play.Screen();
            Assert.Contains(OrangeSky, screen);
            Assert.Contains("text UI/Coins/Count: 50\n", screen);
            // The theme also recolours the shared StaticCube material.
            Assert.Equal(Rgb(0xFFE0C0), Play.Find<Renderer>("Colors/Materials").sharedMaterials.First(m => m.name == "StaticCube").color);

            play.Run("click " + Themes + "Default/Use", "wait 0.5");
            screen = play.Screen();
            Assert.Contains(DefaultSky, screen);
            Assert.Contains("text UI/Unpause/Counter", screen);
            Assert.Equal(Rgb(0x808080), RenderSettings.ambientLight);

            // The next Play reuses the same settings file, so the chosen theme must load after a
            // quit.
            play.Run("wait 3", "click UI/Ingame/Pause", "click UI/Pause/Colors", "click " + Themes + "Orange/Use", "click UI/Colors/Continue", "quit");
            play = new Play(prefsFile: play.PrefsFile);
            play.Run("wait 2");
            Assert.Contains(OrangeSky, play.Screen());

            play.Hop();
            BecomeZombie(play);
            screen = play.Screen();
            // Right after the revival, the sky is neither orange nor zombie because it is fading.
            // Four seconds later it is the zombie colour.
            Assert.DoesNotContain(OrangeSky, screen);
            Assert.DoesNotContain(ZombieSky, screen);
            play.Run("wait 4");
            Assert.Contains(ZombieSky, play.Screen());
        }

        /// <summary>
        /// Splits 0xRRGGBB into channels divided by 255. For example, 0x808080 gives 128 / 255 ≈
        /// 0.502 in each channel, with alpha left at 1.
        /// </summary>
        static Color Rgb(int rgb) { return new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f); }

        [Fact]
        public void G17_TheStoreKeepsWhatIsOwnedAndRestoresPurchases()
        {
            var play = new Play();
            // The product is marked owned before the store first answers, and the startup
            // inventory saves ownership flags for Penguin and SnailNew while Monkey stays at 0.
            GoogleIAB.markOwnedByTest("character_penguin_test");
            play.Run("wait 2");
            string saved = Saved(play);
            foreach (string owned in new[] { "Penguin\tint\t1", "SnailNew\tint\t1", "Monkey\tint\t0" })
                Assert.Contains(AppStoreKit.IN_APP_PRODUCT + "Character_" + owned, saved);

            GoogleIAB.markOwnedByTest("character_monkey_test");
            play.Hop();
            // A money purchase of an owned product succeeds at once, with no message, and switches
            // the character.
            play.Run("click UI/Ingame/Collection", "wait 0.5", "click " + Characters + "Monkey/BuyMoney", "wait 0.2");
            Assert.Equal("Monkey", Play.Player.name);
            Assert.DoesNotContain("UI/Message", play.Screen());
            Assert.True(AppStoreKit.Instance.IsInAppProductPurchased("Character_Monkey"));

            play.Run("click UI/Collection/Continue", "wait 3.5", "click UI/Ingame/Pause", "click UI/Pause/Settings");
            // The restore button is not shown, so its handler is called directly.
            Assert.DoesNotContain("UI/Settings/Restore", play.Screen());
            SettingsUI settings = Play.Find<SettingsUI>("UI/Settings");
            settings.ProcessRestorePurchasesButton();
            play.Frames(1);
            // One frame later the connecting panel is up. Half a second later it has been replaced
            // by the restored message.
            Assert.Contains("text UI/Connecting/Text: Connecting", play.Screen());
            play.Run("wait 0.5");
            string screen = play.Screen();
            Assert.Contains("text UI/Message/Text: Your purchases have been restored.\n", screen);
            Assert.DoesNotContain("UI/Connecting", screen);
            Assert.Contains("COMPLETED_TRANSACTION_RESTORED\tint\t1", Saved(play));

            play.Run("click UI/Message/Ok");
            settings.ProcessRestorePurchasesButton();
            // Invokes the store's private inventory-failure handler by reflection. Its error text
            // appears in parentheses in the message.
            typeof(AppStoreKit).GetMethod("QueryInventoryFailedEvent", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(AppStoreKit.Instance, new object[] { "Service unavailable" });
            play.Run("wait 0.5");
            screen = play.Screen();
            Assert.Contains("text UI/Message/Text: Unable to restore purchases at this time. (Service unavailable)\n", screen);
            Assert.DoesNotContain("UI/Connecting", screen);
        }

        [Fact]
        public void G18_SharingLogsInFirstRewardsOncePerResultAndTheBestScoreComesFromFacebook()
        {
            string scores = Path.GetTempFileName();
            // Each line holds a name and a score. The player's own score of 4 becomes the best
            // shown in game.
            File.WriteAllLines(scores, new[] { "Ann\t90", "Player\t4", "Bob\t7" });
            var play = new Play(facebookFile: scores);
            play.Run("wait 2");
            Assert.Contains("text UI/Ingame/Best: 4\n", play.Screen());
            play.Hop();
            var log = new StringWriter();
            TextWriter output = System.Console.Out;
            // Console output is captured only while the leaderboard runs and is restored before
            // the check. The leaderboard logs the scores sorted high to low, then MyScore logs 4.
            System.Console.SetOut(log);
            play.Run("click UI/Ingame/Pause", "click UI/Pause/Leaderboard", "click UI/Pause/MyScore", "wait 0.2", "quit");
            System.Console.SetOut(output);
            Assert.Equal("log: [[Ann, 90], [Bob, 7], [Player, 4]]\nlog: 4\n", log.ToString());

            play = new Play(prefsFile: play.PrefsFile);
            play.Run("wait 2");
            Die(play);
            Assert.False(GameFacebook.Get().LoggedIn);
            // Sharing logs in first and pays 5 coins. The share button is then hidden for this
            // result.
            play.Run("click UI/Result/Normal/Share", "wait 2");
            string screen = play.Screen();
            Assert.True(GameFacebook.Get().LoggedIn);
            Assert.Contains("text UI/Coins/Count: 5\n", screen);
            Assert.DoesNotContain("button UI/Result/Normal/Share", screen);

            play.Run("click UI/Result/Restart", "wait 1");
            // Four hops forward pass the best of 4, giving a record result. Sharing the record
            // then adds 9 coins.
            Die(play, 4);
            screen = play.Screen();
            Assert.Contains("text UI/Result/NewRecord/Reward", screen);
            Assert.DoesNotContain("button UI/Result/Normal/Share\n", screen);
            int coins = AppStoreKit.GetActualCoinsCount();
            play.Run("click UI/Result/NewRecord/ShareRecord", "wait 0.1");
            Assert.Equal(coins + 9, PlayerPrefs.GetInt(AppStoreKit.COINS));
            Assert.DoesNotContain("button UI/Result/NewRecord/ShareRecord", play.Screen());
        }

        [Fact]
        public void G19_EffectsPlayByNameTheMusicFadesAndSwapsForTheZombie()
        {
            Play play = Play.Launched();
            play.Hop();
            play.Run("wait 1");
            play.Screen();
            // Five plays are requested, but only one Teleport and three Coins sounds are listed.
            for (int i = 0; i < 5; i++) Audio.SfxCtrl.Play(i == 0 ? "Teleport" : "Coins");
            play.Frames(1);
            Assert.Contains("sounds: Teleport, Coins, Coins, Coins\n", play.Screen());

            AudioListener listener = Play.Find<AudioListener>("Audio/ListenerInPause");
            play.Run("click UI/Ingame/Pause");
            // The pause listener is on only while paused. It is off again after Continue and the
            // countdown.
            Assert.True(listener.enabled);
            play.Run("click UI/Pause/Continue", "wait 3.5");
            Assert.False(listener.enabled);

            BecomeZombie(play);
            play.Run("wait 3");
            Assert.Contains("music: MusicZombie at volume 0.40\n", play.Screen());
            var normal = ((GameObject)Resources.Load("Prefabs/Entities/Characters/Penguin")).GetComponent<Character>();
            // Announcing a normal character's start makes the music fade from the zombie track
            // back to the normal one. Half a second in, the volume lies between 0.01 and 0.35.
            MessengerGlobal<Character>.Broadcast("CHARACTER_START", normal);
            play.Run("wait 0.5");
            Assert.InRange(MusicVolume, 0.01f, 0.35f);
            play.Run("wait 3");
            Assert.Contains("music: Music at volume 0.40\n", play.Screen());
        }

        [Fact]
        public void G20_BackgroundPiecesChainFollowThePlayerAndTheZombieBringsLightning()
        {
            Play play = Play.Launched();
            Transform background = GameObject.Find("Background").transform, pieces = background.Find("Pieces");
            play.Run("wait 1.5");
            Assert.True(pieces.childCount >= 2);
            Transform first = pieces.GetChild(0), next = pieces.GetChild(1);
            Vector3 end = first.GetComponent<Oblanix.Playground.BgSegment>().EndObj.transform.position;
            // The first piece's end and the next piece's start match to 3 decimal places.
            Assert.Equal(0f, Vector3.Distance(end, next.GetComponent<Oblanix.Playground.BgSegment>().StartObj.transform.position), 3);

            float y = background.position.y;
            while (Play.At.y < 1) play.Hop();
            play.Run("wait 2");
            // After the player climbs to y 1 or more, the background rises by between 0.4 and 1.
            Assert.InRange(background.position.y, y + 0.4f, y + 1f);

            BecomeZombie(play);
            play.Run("wait 3");
            string screen = play.Screen();
            Assert.Contains("Storm_0", screen);
            Assert.Contains("Light:Flash_", screen);
            while (first != null) play.PlayUntilScore(Play.Score + 1);
            Assert.True(Camera.main.WorldToViewportPoint(end).x < -0.3f);
            Assert.True(pieces.childCount >= 2);
        }

        [Fact]
        public void AButtonWiredToOpenPanelOpensItsPanelOwnedByItsOwn()
        {
            Play play = Play.Launched();
            play.Hop();
            IngameUI ingame = Play.Find<IngameUI>("UI/Ingame");
            // A new button added under UI/Ingame is reached by the same click path as the others.
            Button open = new GameObject("Open").AddComponent<Button>();
            open.transform.SetParent(ingame.transform, false);
            open.onClick.AddListener(() => ingame.OpenPanel("COLLECTION"));
            play.Run("click UI/Ingame/Open", "wait 0.5", "click UI/Collection/Continue");
            // Closing the collection returns to the game through the unpause countdown, starting
            // at 3.
            Assert.Contains("text UI/Unpause/Counter: 3", play.Screen());
        }

        [Fact]
        public void StoreIdentifiersConvertBothWaysAndFailedPurchasesSaySo()
        {
            var play = new Play();
            AppStoreKit kit = AppStoreKit.Instance;
            var failed = new List<string>();
            Callback<string> heard = failed.Add;
            MessengerGlobal<string>.AddListener(AppStoreKit.MSG_PRODUCT_PRODUCT_PURCHASE_FAILED, heard);
            // Three failures are heard over the four attempts, the last under the lower-case store
            // id, and the Mouse still ends up bought.
            kit.PurchaseInAppProduct("Character_Mouse", false);
            play.Run("wait 2");
            kit.PurchaseInAppProduct("Character_Nobody", false);
            kit.PurchaseInAppProduct("Character_Mouse", false);
            play.Frames(2);
            GoogleIAB.markOwnedByTest("character_mouse_test");
            kit.PurchaseInAppProduct("Character_Mouse", false);
            play.Frames(2);
            MessengerGlobal<string>.RemoveListener(AppStoreKit.MSG_PRODUCT_PRODUCT_PURCHASE_FAILED, heard);
            Assert.Equal(new[] { "Character_Mouse", "Character_Nobody", "character_mouse_test" }, failed);
            Assert.True(kit.IsInAppProductPurchased("Character_Mouse"));

            // Calls one of the store's private converters by name through reflection.
            string Convert(string how, string id)
            {
                return (string)typeof(AppStoreKit).GetMethod(how, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(kit, new object[] { id });
            }
            // Converting every product id to the other store's form and back must return it
            // unchanged.
            foreach (string id in Host.Get<string[]>(kit, "_productIdentifiers"))
                Assert.Equal(id, Convert("ConvertFromAndroidToIOSIdentifier", Convert("ConvertFromIOSToAndroidIdentifier", id)));
            Assert.Equal("character_snailnew_test", Convert("ConvertFromIOSToAndroidIdentifier", "Character_SnailNew"));
            Assert.Equal("Character_SnailNew", Convert("ConvertFromAndroidToIOSIdentifier", "character_snailnew_test"));
        }

        [Fact]
        public void BeforeTheStoreAnswersARecordSaysProductsAreNotAvailable()
        {
            var play = new Play();
            // The level loads at once, before the store has answered, so no price label is shown
            // and buying gives this message.
            Host.LoadLevel(GameSingleton.SCENE_INGAME);
            play.Hop();
            play.Run("click UI/Ingame/Collection", "click " + Characters + "Monkey/BuyMoney");
            string screen = play.Screen();
            Assert.Contains("text UI/Message/Text: Products are not available yet, try it later. (Missing internet connection?). \n", screen);
            Assert.DoesNotContain("text " + Characters + "Monkey/BuyMoney/Price", screen);
        }

        [Fact]
        public void RecordButtonsFollowWhatIsOwnedExceptForPenguinLilowsAndDigger()
        {
            Play play = Play.Launched();
            play.Hop();
            play.Run("click UI/Ingame/Collection");
            string[] Shown(string record) { return Buttons(play.Screen(), Characters + record + "/"); }
            Assert.Equal(new[] { "Use" }, Shown("Penguin"));
            Assert.Equal(new[] { "BuyMoney", "Use" }, Shown("Lilows"));
            Assert.Equal(new[] { "BuyMoney", "Use", "View" }, Shown("Digger"));
            Assert.Equal(new[] { "BuyCoins", "BuyMoney", "Use" }, Shown("Monkey"));
            // Owning a product removes its BuyMoney button, and the Monkey's BuyCoins as well.
            // Lilows keeps its buttons either way.
            foreach (string owned in new[] { "Digger", "Monkey" })
            {
                GoogleIAB.markOwnedByTest("character_" + owned.ToLower() + "_test");
                play.Run("click " + Characters + owned + "/BuyMoney", "wait 0.1");
            }
            Assert.Equal(new[] { "Use", "View" }, Shown("Digger"));
            Assert.Equal(new[] { "Use" }, Shown("Monkey"));
            Assert.Equal(new[] { "BuyMoney", "Use" }, Shown("Lilows"));
        }

        [Fact]
        public void TheZombieThemeFadesOutToTheSavedThemeOnItsMessage()
        {
            Play play = Play.Launched();
            MessengerGlobal<int>.Broadcast(Colors.ColorsManager.MSG_SET_ZOMBIE_THEME_IN, -1);
            play.Run("wait 0.5");
            // Fading out goes back to the saved theme: half a second later neither sky is shown,
            // and five seconds later the default sky is.
            MessengerGlobal<int>.Broadcast(Colors.ColorsManager.MSG_SET_ZOMBIE_THEME_OUT, -1);
            play.Run("wait 0.5");
            string screen = play.Screen();
            Assert.DoesNotContain(DefaultSky, screen);
            Assert.DoesNotContain(ZombieSky, screen);
            play.Run("wait 5");
            Assert.Contains(DefaultSky, play.Screen());
        }

        [Fact]
        public void SettingsShowTheButtonThatFlipsEachStoredValueAndNoneForOthers()
        {
            // A stored 0 shows MusicOn and a stored 1 shows SfxOff. A stored 2 shows no shadows
            // button at all.
            Play play = Play.Launched(1, "MUSIC_ENABLED", 0, "SFX_ENABLED", 1, "SHADOWS_ENABLED", 2);
            play.Hop();
            play.Run("click UI/Ingame/Pause", "click UI/Pause/Settings");
            Assert.Equal(new[] { "MusicOn", "SfxOff", "Continue" }, Buttons(play.Screen(), "UI/Settings/"));
        }

        [Fact]
        public void FacebookShareButtonsWaitTwoAndThreeMinutesAfterTheLastShare()
        {
            Play play = Play.Launched();
            Die(play);
            (bool, bool) Shown(float sinceShare, float sinceRecordShare)
            {
                // Moves the last share times back by the given seconds and shows the result again.
                // 119 against 121 brackets 120 seconds, and 179 against 181 brackets 180.
                GameSingleton.Instance.LastFBRewardTime = Time.realtimeSinceStartup - sinceShare;
                GameSingleton.Instance.LastFBNewRecordRewardTime = Time.realtimeSinceStartup - sinceRecordShare;
                MessengerGlobal<int>.Broadcast("UI_SHOW_RESULT_BROADCASTED", -1);
                ResultUI result = Host.SceneObjects().Select(go => go.GetComponent<ResultUI>()).First(r => r != null);
                return (Host.Get<Button>(result, "_facebookPostGameButton").gameObject.activeSelf, Host.Get<Button>(result, "_facebookPostRecordButton").gameObject.activeSelf);
            }
            Assert.Equal((false, false), Shown(119, 179));
            Assert.Equal((true, false), Shown(121, 179));
            Assert.Equal((true, true), Shown(121, 181));
        }

        [Fact]
        public void AnUnknownThemeChangesNoColours()
        {
            Play play = Play.Launched();
            // An unknown theme sent as a message changes neither the sky nor the saved name.
            MessengerGlobal<string>.Broadcast(Colors.ColorsManager.MSG_SET_COLOR_THEME, "Rainbow");
            Assert.Contains(DefaultSky, play.Screen());
            Assert.Equal("Default", PlayerPrefs.GetString("ACTUAL_THEME_NAME"));

            play = new Play();
            // The unknown name is saved before the new game has loaded. It is kept, and the sky is
            // not the default.
            PlayerPrefs.SetString("ACTUAL_THEME_NAME", "Rainbow");
            play.Run("wait 2");
            Assert.DoesNotContain(DefaultSky, play.Screen());
            Assert.Equal("Rainbow", PlayerPrefs.GetString("ACTUAL_THEME_NAME"));
        }
    }
}
