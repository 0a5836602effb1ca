/*
 * Settings panel that toggles music, sound effects and shadows, each stored as a 0 or 1 int in
 * PlayerPrefs, and starts a purchase restore. Every toggle writes its key, sets
 * _needToSavePlayerPrefs, refreshes which button of each on/off pair is visible, applies its
 * effect and plays a click. The disk write is deferred until the panel finishes hiding. A restore
 * shows the CONNECTING panel, asks AppStoreKit to restore, and waits for a finished or failed
 * message; either one swaps CONNECTING for a MESSAGE panel owned by SETTINGS.
 */
using UnityEngine;
using UnityEngine.UI;

using valdetix;
using valdetix.Sys;

namespace UI
{
    public class SettingsUI : UIPanel
    {
        [SerializeField]
        private Button _musicOnBtn = null;
        [SerializeField]
        private Button _musicOffBtn = null;
        [SerializeField]
        private Button _sfxOnBtn = null;
        [SerializeField]
        private Button _sfxOffBtn = null;
        [SerializeField]
        private Button _shadowsOnBtn = null;
        [SerializeField]
        private Button _shadowsOffBtn = null;
        [SerializeField]
        private Button _restoreBtn = null;

        [SerializeField]
        private Light _light = null;

        /// <summary>
        /// Set by every change; OnHideEnd and Start call PlayerPrefs.Save only when it is set, so
        /// several toggles are batched into one save.
        /// </summary>
        private bool _needToSavePlayerPrefs = false;

        public void EnableMusic()
        {   
            PlayerPrefs.SetInt("MUSIC_ENABLED", 1);
            _needToSavePlayerPrefs = true;

            UpdateSettingsButtons();

            // Volume goes to 0 first, then to MUSIC_VOLUME with MUSIC_FADE_LERP, and only then
            // does Play start; what the bool and last argument mean is up to MusicCtrl.
            Singleton<Audio.MusicCtrl>.Instance.SetVolume(0.0f, true, 0.0f);
            Singleton<Audio.MusicCtrl>.Instance.SetVolume(Common.GameSingleton.MUSIC_VOLUME, false, Common.GameSingleton.MUSIC_FADE_LERP);

            Singleton<Audio.MusicCtrl>.Instance.Play();

            Audio.SfxCtrl.Play("ButtonClick");
        }

        public void DisableMusic()
        {
            PlayerPrefs.SetInt("MUSIC_ENABLED", 0);
            _needToSavePlayerPrefs = true;

            UpdateSettingsButtons();
            Singleton<Audio.MusicCtrl>.Instance.SetVolume(0.0f, false, 5.0f);

            Audio.SfxCtrl.Play("ButtonClick");
        }

        public void EnableShadows()
        {
            PlayerPrefs.SetInt("SHADOWS_ENABLED", 1);
            _needToSavePlayerPrefs = true;

            // Soft shadows are set on the serialized light at once, before the button refresh.
            _light.shadows = LightShadows.Soft;
            UpdateSettingsButtons();

            Audio.SfxCtrl.Play("ButtonClick");
        }

        public void DisableShadows()
        {
            PlayerPrefs.SetInt("SHADOWS_ENABLED", 0);
            _needToSavePlayerPrefs = true;

            _light.shadows = LightShadows.None;
            UpdateSettingsButtons();

            Audio.SfxCtrl.Play("ButtonClick");
        }

        public void EnableSfx()
        {
            PlayerPrefs.SetInt("SFX_ENABLED", 1);
            _needToSavePlayerPrefs = true;

            UpdateSettingsButtons();

            Audio.SfxCtrl.Play("ButtonClick");
        }

        public void DisableSfx()
        {
            // The click is requested before SFX_ENABLED drops to 0, while EnableSfx requests it
            // after the value becomes 1, so in both cases it is requested while the setting reads
            // 1.
            Audio.SfxCtrl.Play("ButtonClick");

            PlayerPrefs.SetInt("SFX_ENABLED", 0);
            _needToSavePlayerPrefs = true;

            UpdateSettingsButtons();
        }

        public void ProcessContinueButton()
        {
            // Hides this panel at once, then shows PAUSE with this panel's Type as its owner.
            MessengerGlobal<UIPanel.PanelType, bool>.Broadcast("UI_HIDE_PANEL", PanelType.SETTINGS, true);
            MessengerGlobal<UIPanel.PanelType, bool, UIPanel.PanelType>.Broadcast("UI_SHOW_PANEL", PanelType.PAUSE, true, Type);

            Audio.SfxCtrl.Play("ButtonClick");
        }

        public void ProcessRestorePurchasesButton()
        {
            // With UNDEFINED as owner, UICtrl passes a null owner unless some panel is typed
            // UNDEFINED.
            MessengerGlobal<UIPanel.PanelType, bool, UIPanel.PanelType>.Broadcast("UI_SHOW_PANEL", PanelType.CONNECTING, true, PanelType.UNDEFINED);

            Singleton<Common.AppStoreKit>.Instance.RestorePurchases();

            Audio.SfxCtrl.Play("ButtonClick");
        }

        /// <summary>
        /// Escape, the Android back key, acts like Continue.
        /// </summary>
        protected override void ProcessAndroidBackButton()
        {
            ProcessContinueButton();
        }

        /// <summary>
        /// Called from UIPanel.Awake. UnregisterMessages removes these two listeners with the same
        /// names and delegates, so the two methods must stay in step.
        /// </summary>
        protected override void RegisterMessages()
        {
            base.RegisterMessages();

            MessengerGlobal<int>.AddListener("Common.AppStoreKit.MSG_RESTORE_PURCHASES_FINISHED", RestorePurchasesFinished);
            MessengerGlobal<string>.AddListener("Common.AppStoreKit.MSG_RESTORE_PURCHASES_FAILED", RestorePurchasesFailed);
        }

        protected override void UnregisterMessages()
        {
            base.UnregisterMessages();

            MessengerGlobal<int>.RemoveListener("Common.AppStoreKit.MSG_RESTORE_PURCHASES_FINISHED", RestorePurchasesFinished);
            MessengerGlobal<string>.RemoveListener("Common.AppStoreKit.MSG_RESTORE_PURCHASES_FAILED", RestorePurchasesFailed);
        }

        /// <summary>
        /// PAUSE_EVENT true is broadcast only once the show finishes, whether forced or through the
        /// animation event.
        /// </summary>
        protected override void OnShowEnd()
        {
            base.OnShowEnd();

            PauseGame();
        }

        protected override void OnHideEnd()
        {
            base.OnHideEnd();

            if (_needToSavePlayerPrefs)
            {
                PlayerPrefs.Save();
                _needToSavePlayerPrefs = false;
            }
        }

        /// <summary>
        /// Defaults SFX and music to on the first time. SHADOWS_ENABLED gets no default, so GetInt
        /// reads 0 and the shadow "on" button shows. Saves at once if anything was written. The
        /// restore button is always hidden here.
        /// </summary>
        private void Start()
        {
            if (!PlayerPrefs.HasKey("SFX_ENABLED"))
            {
                PlayerPrefs.SetInt("SFX_ENABLED", 1);
                _needToSavePlayerPrefs = true;
            }

            if (!PlayerPrefs.HasKey("MUSIC_ENABLED"))
            {
                PlayerPrefs.SetInt("MUSIC_ENABLED", 1);
                _needToSavePlayerPrefs = true;
            }

            UpdateSettingsButtons();

            if (_needToSavePlayerPrefs)
            {
                PlayerPrefs.Save();
                _needToSavePlayerPrefs = false;
            }

            _restoreBtn.interactable = false;
            _restoreBtn.gameObject.SetActive(false);
        }

        /// <summary>
        /// Each pair shows the button that switches to the other state: a value of 0 shows the "on"
        /// button and 1 shows the "off" one. A missing key reads 0; any other value hides both.
        /// </summary>
        private void UpdateSettingsButtons()
        {
            int music = PlayerPrefs.GetInt("MUSIC_ENABLED");
            int sound = PlayerPrefs.GetInt("SFX_ENABLED");
            int shadows = PlayerPrefs.GetInt("SHADOWS_ENABLED");

            _musicOnBtn.gameObject.SetActive(music == 0);
            _musicOnBtn.interactable = music == 0;

            _musicOffBtn.gameObject.SetActive(music == 1);
            _musicOffBtn.interactable = music == 1;

            _sfxOnBtn.gameObject.SetActive(sound == 0);
            _sfxOnBtn.interactable = sound == 0;

            _sfxOffBtn.gameObject.SetActive(sound == 1);
            _sfxOffBtn.interactable = sound == 1;

            _shadowsOnBtn.gameObject.SetActive(shadows == 0);
            _shadowsOnBtn.interactable = shadows == 0;

            _shadowsOffBtn.gameObject.SetActive(shadows == 1);
            _shadowsOffBtn.interactable = shadows == 1;
        }

        /// <summary>
        /// The int is not used. MessageText is set before MESSAGE is shown, with SETTINGS as its
        /// owner.
        /// </summary>
        private void RestorePurchasesFinished(int value)
        {
            MessengerGlobal<UIPanel.PanelType, bool>.Broadcast("UI_HIDE_PANEL", PanelType.CONNECTING, true);
            MessageUI.MessageText = "Your purchases have been restored.";
            MessengerGlobal<UIPanel.PanelType, bool, UIPanel.PanelType>.Broadcast("UI_SHOW_PANEL", PanelType.MESSAGE, true, PanelType.SETTINGS);
        }

        void RestorePurchasesFailed(string str)
        {
            MessengerGlobal<UIPanel.PanelType, bool>.Broadcast("UI_HIDE_PANEL", PanelType.CONNECTING, true);
            // The failure text from AppStoreKit is appended in brackets.
            MessageUI.MessageText = "Unable to restore purchases at this time. (" + str + ")";
            MessengerGlobal<UIPanel.PanelType, bool, UIPanel.PanelType>.Broadcast("UI_SHOW_PANEL", PanelType.MESSAGE, true, PanelType.SETTINGS);
        }
    } // class SettingsUI
} // namespace UI
