/*
 * Builds the interface objects in code under one root at Origin, which carries a Canvas, its own
 * camera, a touch area and one object per panel with its texts, buttons and counters. Every panel
 * goes through Panel, which appends it to a single list. That list is handed to a UICtrl added to
 * the root only after the last panel exists. Component fields are filled by passing name and value
 * pairs to Set. Each button's click is wired to a method on the panel or record that owns it.
 */
using System.Collections.Generic;
using Common;
using Oblanix.Common;
using UI;
using UI.Collection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// The in-game interface: UICtrl with every panel, their texts and buttons, each button wired
    /// to its panel's Process... method as the scene holds it. It lies far below the playground,
    /// seen by its own camera.
    /// </summary>
    static class Ui
    {
        public static readonly Vector3 Origin = new Vector3(0f, -1000f, 0f);
        /// <summary>
        /// Spacing between shop records, since Record puts page index n at x = n × 600. For
        /// example, index 3 sits at 1800.
        /// </summary>
        const float PageWidth = 600f;

        /// <summary>
        /// Assigned at the start of Build and used by Panel as the parent of every panel, so Panel
        /// needs Build to have set it first.
        /// </summary>
        static Transform _root;

        public static void Build(Light light)
        {
            GameObject ui = Node("UI", null, Origin);
            _root = ui.transform;
            ui.AddComponent<Canvas>();
            // The UI camera sits 10 units back along z from the root. The same Camera is later
            // handed to the in-game panel as "_uiCamera".
            GameObject uiCameraObj = Node("Camera", _root, new Vector3(0f, 0f, -10f));
            Camera uiCamera = uiCameraObj.AddComponent<Camera>();

            GameObject touchArea = Node("TouchArea", _root);
            TouchHandler touchHandler = touchArea.AddComponent<TouchHandler>();
            // A single EventTrigger forwards press, drag and release on this area to the matching
            // TouchHandler methods.
            EventTrigger areaTrigger = touchArea.AddComponent<EventTrigger>();
            On(areaTrigger, EventTriggerType.PointerDown, touchHandler.PointerDown);
            On(areaTrigger, EventTriggerType.Drag, touchHandler.Drag);
            On(areaTrigger, EventTriggerType.PointerUp, touchHandler.PointerUp);

            // Each Panel call appends here, so the list keeps build order until it reaches UICtrl
            // at the end of Build.
            var panels = new List<UIPanel>();

            TouchToStartUI touchToStart = Panel<TouchToStartUI>("TouchToStart", UIPanel.PanelType.TOUCH_TO_START, panels);
            // The Start button reports a click to AnimationEventOnHideEnd. Through its own
            // EventTrigger it also reports press to ProcessStartButtonBegan and release to
            // ProcessStartButtonEnded.
            Button start = Btn(touchToStart.gameObject, "Start", touchToStart.AnimationEventOnHideEnd);
            EventTrigger startTrigger = start.gameObject.AddComponent<EventTrigger>();
            On(startTrigger, EventTriggerType.PointerDown, e => touchToStart.ProcessStartButtonBegan());
            On(startTrigger, EventTriggerType.PointerUp, e => touchToStart.ProcessStartButtonEnded());
            Txt(touchToStart.gameObject, "Label", "TOUCH TO START");

            IngameUI ingame = Panel<IngameUI>("Ingame", UIPanel.PanelType.INGAME, panels);
            Text score = Txt(ingame.gameObject, "Score", "0");
            Text best = Txt(ingame.gameObject, "Best", "0");
            // Empty object for the zombie token, offset left and up inside the in-game panel. The
            // panel receives only the object.
            GameObject tokenSlot = Node("ZombieToken", ingame.transform, new Vector3(-8f, 4f, 0f));
            Set(ingame,
                "_movesCountText", score, "_movesCountCounter", Counter(score), "_bestMovesCountText", best,
                "_collectionBtn", Btn(ingame.gameObject, "Collection", ingame.ProcessCollectionButton),
                "_colorsBtn", Btn(ingame.gameObject, "Colors", ingame.ProcessColorsButton),
                "_uiCamera", uiCamera, "_zombieTokenPanelObj", tokenSlot);
            // Pause is wired by click only. Unlike Collection and Colors, the button is not handed
            // to the panel.
            Btn(ingame.gameObject, "Pause", ingame.ProcessPauseButton);

            CoinsUI coins = Panel<CoinsUI>("Coins", UIPanel.PanelType.COINS, panels);
            Text coinsText = Txt(coins.gameObject, "Count", "0");
            Set(coins, "_coinsText", coinsText, "_counter", Counter(coinsText));

            // Powerups is made directly under the root rather than through Panel, so it is not in
            // the list UICtrl receives. Its controller knows only the teleport button.
            GameObject powerups = Node("Powerups", _root);
            PowerupButtonsCtrl powerupsCtrl = powerups.AddComponent<PowerupButtonsCtrl>();
            GameObject teleport = Node("Teleport", powerups);
            Button teleportBtn = Btn(teleport, "Button", powerupsCtrl.ProcessTeleportButton);
            Set(powerupsCtrl,
                "_buttons", new List<Button> { teleportBtn }, "_teleportPanel", teleport,
                "_teleportBtnImage", teleportBtn.gameObject.AddComponent<Image>(), "_teleportButton", teleportBtn,
                "_teleportBtnAnimator", teleportBtn.gameObject.AddComponent<Animator>(),
                "_teleportPriceText", Txt(teleport, "Price", "1"));

            PauseUI pause = Panel<PauseUI>("Pause", UIPanel.PanelType.PAUSE, panels);
            Btn(pause.gameObject, "Continue", pause.ProcessContinueButton);
            Set(pause,
                "_collectionBtn", Btn(pause.gameObject, "Collection", pause.ProcessCollectionButton),
                "_colorsBtn", Btn(pause.gameObject, "Colors", pause.ProcessColorsButton),
                "_settingsBtn", Btn(pause.gameObject, "Settings", pause.ProcessSettingsButton));
            // Leaderboard and MyScore are wired to the pause panel's Facebook methods but are not
            // stored on the panel.
            Btn(pause.gameObject, "Leaderboard", pause.ProcessFBGetLeaderBoard);
            Btn(pause.gameObject, "MyScore", pause.ProcessFBGetMyScore);

            UnpauseUI unpause = Panel<UnpauseUI>("Unpause", UIPanel.PanelType.UNPAUSE_COUNTER, panels);
            // The unpause panel gets its own object as "_unpausePanel", and the counter text
            // starts at "3".
            Set(unpause, "_unpausePanel", unpause.gameObject, "_unpauseCounterText", Txt(unpause.gameObject, "Counter", "3"));

            // Called here so that the result panel lands in the list between unpause and game
            // over.
            BuildResult(panels);

            GameOverUI gameOver = Panel<GameOverUI>("GameOver", UIPanel.PanelType.GAME_OVER, panels);
            Txt(gameOver.gameObject, "Label", "GAME OVER");
            // Game over is the only panel switched off here, and the others stay active as built.
            gameOver.gameObject.SetActive(false);

            CollectionUI collection = Panel<CollectionUI>("Collection", UIPanel.PanelType.COLLECTION, panels);
            Btn(collection.gameObject, "Continue", collection.ProcessContinueButton);
            Transform characterPages = Pages(collection.gameObject);
            // Page index of the next character record. It also feeds each price, and after the
            // loop it equals the number of character models.
            int page = 0;
            foreach (string model in Prefabs.CharacterModels)
            {
                if (model == "Digger")
                {
                    // The Digger record gets price -1 and an extra View button wired to its own
                    // ProcessViewButton.
                    DiggerRecord digger = Record<DiggerRecord>(characterPages, page++, model, "Character_" + model, -1);
                    Btn(digger.gameObject, "View", digger.ProcessViewButton);
                }
                else
                {
                    // page++ is evaluated before the price argument, so the price uses the index
                    // already advanced. The first model gets 50 + 25 × 1 = 75, the one at index 6
                    // gets 50 + 25 × 7 = 225, and the one at index 7 wraps to 50 + 25 × 0 = 50.
                    Record<Record>(characterPages, page++, model, "Character_" + model, 50 + 25 * (page % 8));
                }
            }
            // Lilows takes the page after the last character at price -1, and its product id has
            // no "Character_" prefix.
            Record<Record>(characterPages, page, "Lilows", "Lilows", -1);

            ColorsUI colors = Panel<ColorsUI>("Colors", UIPanel.PanelType.COLORS, panels);
            Btn(colors.gameObject, "Continue", colors.ProcessContinueButton);
            Transform themePages = Pages(colors.gameObject);
            // The default theme holds page 0 at price -1. Prefabs.ThemeNames then fill pages 1
            // onward at 150 coins each, so ThemeNames[i] sits at x = (i + 1) × 600.
            Record<ThemeRecord>(themePages, 0, GameSingleton.DEFAULT_COLOR_THEME, "Theme_" + GameSingleton.DEFAULT_COLOR_THEME, -1);
            for (int i = 0; i < Prefabs.ThemeNames.Length; i++)
                Record<ThemeRecord>(themePages, i + 1, Prefabs.ThemeNames[i], "Theme_" + Prefabs.ThemeNames[i], 150);

            SettingsUI settings = Panel<SettingsUI>("Settings", UIPanel.PanelType.SETTINGS, panels);
            // The light passed to Build reaches the interface only here, as the settings panel's
            // "_light".
            Set(settings,
                "_musicOnBtn", Btn(settings.gameObject, "MusicOn", settings.EnableMusic),
                "_musicOffBtn", Btn(settings.gameObject, "MusicOff", settings.DisableMusic),
                "_sfxOnBtn", Btn(settings.gameObject, "SfxOn", settings.EnableSfx),
                "_sfxOffBtn", Btn(settings.gameObject, "SfxOff", settings.DisableSfx),
                "_shadowsOnBtn", Btn(settings.gameObject, "ShadowsOn", settings.EnableShadows),
                "_shadowsOffBtn", Btn(settings.gameObject, "ShadowsOff", settings.DisableShadows),
                "_restoreBtn", Btn(settings.gameObject, "Restore", settings.ProcessRestorePurchasesButton),
                "_light", light);
            Btn(settings.gameObject, "Continue", settings.ProcessContinueButton);

            MessageUI message = Panel<MessageUI>("Message", UIPanel.PanelType.MESSAGE, panels);
            Set(message, "_messageText", Txt(message.gameObject, "Text", ""));
            Btn(message.gameObject, "Ok", message.ProcessConfirmButton);

            ConnectingUI connecting = Panel<ConnectingUI>("Connecting", UIPanel.PanelType.CONNECTING, panels);
            Set(connecting, "_connectingText", Txt(connecting.gameObject, "Text", "Connecting"));

            // Added after every panel exists, so the list it receives is complete.
            Add<UICtrl>(ui, "_panels", panels);
        }

        /// <summary>
        /// Builds the result panel with a Normal and a NewRecord sub-object, each holding its own
        /// score text with a counter. Each sub-object's share button is wired to a different
        /// Facebook method. An advertisement button and a promo object with its own SC3DBtnCtrl sit
        /// directly on the panel.
        /// </summary>
        static void BuildResult(List<UIPanel> panels)
        {
            ResultUI result = Panel<ResultUI>("Result", UIPanel.PanelType.RESULT, panels);
            GameObject go = result.gameObject;
            GameObject normal = Node("Normal", go);
            Text normalScore = Txt(normal, "Score", "0");
            GameObject record = Node("NewRecord", go);
            Text recordScore = Txt(record, "Score", "0");
            Text reward = Txt(record, "Reward", "");
            Button share = Btn(normal, "Share", result.ProcessFBRewardButton);
            Button shareRecord = Btn(record, "ShareRecord", result.ProcessFBShareNewRecordButton);
            Button ad = Btn(go, "Ad", result.ProcessAddRewardButton);
            GameObject promoObj = Node("Promo", go);
            UI.SC3DBtnCtrl promo = promoObj.AddComponent<UI.SC3DBtnCtrl>();
            Button promoBtn = Btn(promoObj, "View", promo.ProcessViewButton);
            Set(promo, "_button", promoBtn, "_animator", promoObj.AddComponent<Animator>());
            // Each share button and the ad button carry a Reward text created inside the button
            // itself. The best text is the only score text without a counter.
            Set(result,
                "_actualDistanceText", normalScore, "_bestDistanceText", Txt(go, "Best", ""),
                "_facebookPostGameButton", share, "_facebookPostRecordButton", shareRecord, "_advertisementButton", ad,
                "_normalResultPanel", normal, "_newRecordPanel", record,
                "_newRecordCoinsCounter", Counter(reward), "_recordDistanceCounter", Counter(recordScore),
                "_normalPanelDistanceCounter", Counter(normalScore),
                "_facebookRewardTexts", new List<Text> { Txt(share.gameObject, "Reward", ""), Txt(shareRecord.gameObject, "Reward", "") },
                "_advertisementsRewardTexts", new List<Text> { Txt(ad.gameObject, "Reward", "") },
                "_sc3dBtnCtrl", promo);
            Btn(go, "Restart", result.ProcessRestartButton);
            Btn(go, "Collection", result.ProcessCollectionButton);
            Btn(go, "Colors", result.ProcessColorsButton);
        }

        // The shop's pages: a scroll view whose content holds a record a page, snapping into place.
        static Transform Pages(GameObject panel)
        {
            GameObject view = Node("Pages", panel);
            GameObject content = Node("Content", view);
            ScrollRect scroll = view.AddComponent<ScrollRect>();
            scroll.content = content.transform;
            ScrollRectSnap snap = view.AddComponent<ScrollRectSnap>();
            // Only Drag is forwarded to the ScrollRectSnap. The returned content transform is the
            // parent under which Record lays out the pages.
            Set(snap, "_content", content);
            EventTrigger trigger = view.AddComponent<EventTrigger>();
            On(trigger, EventTriggerType.Drag, snap.OnDrag);
            return content.transform;
        }

        /// <summary>
        /// Builds one shop record under pages at x = index × PageWidth. It has a child named after
        /// the model with an Animator, a sun beam, buy-for-coins, buy-for-money and use buttons
        /// wired to the record, and a lock image, all handed over through Set. coinsPrice is stored
        /// and written into the price text as given, so -1 shows as "-1".
        /// </summary>
        static T Record<T>(Transform pages, int index, string model, string productId, int coinsPrice) where T : Record
        {
            GameObject go = Node(model, pages, new Vector3(index * PageWidth, 0f, 0f));
            GameObject modelObj = Node(model, go);
            modelObj.AddComponent<Animator>();
            GameObject sunBeam = Node("SunBeam", go);
            T record = go.AddComponent<T>();
            Button buyCoins = Btn(go, "BuyCoins", record.ProcessBuyForCoinsButton);
            Button buyMoney = Btn(go, "BuyMoney", record.ProcessBuyForMoneyButton);
            Btn(go, "Use", record.ProcessRecordButton);
            Set(record,
                "_3DmodelObj", modelObj, "_3DContainer", go, "_coinsPrice", coinsPrice, "_inAppProductID", productId,
                "_sunBeam", sunBeam, "_buyForCoinsBtn", buyCoins, "_buyForCoinsValueText", Txt(buyCoins.gameObject, "Price", "" + coinsPrice),
                "_buyForMoneyBtn", buyMoney, "_buyForMoneyValueText", Txt(buyMoney.gameObject, "Price", ""),
                "_lockImg", Node("Lock", go).AddComponent<Image>());
            return record;
        }

        /// <summary>
        /// Creates the panel object under _root and adds T with its type, its own object as core
        /// panel and a new Animator. It then appends the panel to panels and returns the typed
        /// component.
        /// </summary>
        static T Panel<T>(string name, UIPanel.PanelType type, List<UIPanel> panels) where T : UIPanel
        {
            GameObject go = Node(name, _root);
            T panel = go.AddComponent<T>();
            Set(panel, "_panelType", type, "_corePanelObj", go, "_animator", go.AddComponent<Animator>());
            panels.Add(panel);
            return panel;
        }

        static Text Txt(GameObject parent, string name, string text)
        {
            // The text lives on a new child called name, not on parent itself.
            Text t = Node(name, parent).AddComponent<Text>();
            t.text = text;
            return t;
        }

        /// <summary>
        /// Puts a CoinsCounter on the Text's own object, with "_text" pointing back at that Text.
        /// </summary>
        static CoinsCounter Counter(Text text) { return Add<CoinsCounter>(text.gameObject, "_text", text); }

        /// <summary>
        /// Each call makes a new child holding a Button whose onClick gets exactly this one
        /// listener.
        /// </summary>
        static Button Btn(GameObject parent, string name, UnityAction onClick)
        {
            Button b = Node(name, parent).AddComponent<Button>();
            b.onClick.AddListener(onClick);
            return b;
        }

        /// <summary>
        /// Adds a new Entry on each call, so two calls with the same event type leave two entries
        /// on the trigger.
        /// </summary>
        static void On(EventTrigger trigger, EventTriggerType id, UnityAction<BaseEventData> call)
        {
            var entry = new EventTrigger.Entry { eventID = id };
            entry.callback.AddListener(call);
            trigger.triggers.Add(entry);
        }
    }
}
