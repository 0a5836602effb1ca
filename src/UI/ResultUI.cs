/*
 * Runs the end-of-run result panel. A UI_SHOW_RESULT_BROADCASTED message drives
 * ShowResultBroadcasted, which stores a new best score and picks the normal or new-record panel.
 * It also hides the in-game, pause and collection panels and starts coroutines that count up the
 * distance and then a coin reward, which is paid through COINS_INCREMENT. The Facebook share
 * buttons open share dialogs through FBMgr. When the player is logged out the request is
 * remembered and the dialog is reopened once a session opens, and a completed dialog pays the
 * share reward. Restart and the Android back button reset the game and reload the scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UI;
using Common;
using Audio;
using Oblanix.Entities.Characters;
using Social.FB;

using Prime31;


namespace UI
{
	public class ResultUI : UIPanel
	{
		/// <summary>
		/// Set only by the restart button; RestartTest does nothing unless it is true, and this
		/// class never clears it.
		/// </summary>
		private bool _restartLevel;

		[SerializeField] private UnityEngine.UI.Text _actualDistanceText;
		[SerializeField] private UnityEngine.UI.Text _bestDistanceText;
		[SerializeField] private UnityEngine.UI.Button _facebookPostGameButton;
		[SerializeField] private UnityEngine.UI.Button _facebookPostRecordButton;
		[SerializeField] private UnityEngine.UI.Button _advertisementButton;
        [SerializeField] private GameObject _normalResultPanel;
        [SerializeField] private GameObject _newRecordPanel;
        [SerializeField] private CoinsCounter _newRecordCoinsCounter;
        [SerializeField] private CoinsCounter _recordDistanceCounter;
        [SerializeField] private CoinsCounter _normalPanelDistanceCounter;
        [SerializeField] private List<UnityEngine.UI.Text> _facebookRewardTexts;
		[SerializeField] private List<UnityEngine.UI.Text> _advertisementsRewardTexts;
		[SerializeField] private SC3DBtnCtrl _sc3dBtnCtrl;
		/// <summary>
		/// Coins owed for a new record, held until the counter animation finishes or the panel is
		/// disabled. Zero means nothing is owed.
		/// </summary>
		private int _coinsRewardForAdd;
        /// <summary>
        /// Decides which panel is shown, which Facebook reward is shown and paid, and whether
        /// restart restores the music volume.
        /// </summary>
        private bool _newRecordAchieved;
        /// <summary>
        /// Records that a share was asked for while logged out, so sessionOpenedEvent can reopen
        /// the matching dialog after login.
        /// </summary>
        private bool _fbLoginRequested;
        /// <summary>
        /// Kept so that OnDisable can stop the reward sequence and pay the coins directly.
        /// </summary>
        private IEnumerator _addCoinsRewardCoroutine;

		public void ProcessFBShareNewRecordButton()
		{
			ShowFBShareNewRecordDialog();
			Audio.SfxCtrl.Play("ButtonClick");
		}

		public void ProcessFBRewardButton ()
		{
			ShowFBShareGameDialog();
			Audio.SfxCtrl.Play("ButtonClick");
		}

		
		public void ProcessAddRewardButton ()
		{
		}

		public void ProcessCollectionButton()
		{
			MessengerGlobal<PanelType,bool>.Broadcast(MsgEvents.UI_HIDE_PANEL, PanelType.RESULT, true);
			MessengerGlobal<PanelType,bool,PanelType>.Broadcast(MsgEvents.UI_SHOW_PANEL, PanelType.COLLECTION, true, Type);
			Audio.SfxCtrl.Play("ButtonClick");
		}
		
		public void ProcessColorsButton()
		{
			MessengerGlobal<PanelType,bool>.Broadcast(MsgEvents.UI_HIDE_PANEL, PanelType.RESULT, true);
			MessengerGlobal<PanelType,bool,PanelType>.Broadcast(MsgEvents.UI_SHOW_PANEL, PanelType.COLORS, true, Type);
			Audio.SfxCtrl.Play("ButtonClick");
		}
		
		public void ProcessRestartButton()
		{
			_restartLevel = true;
			Audio.SfxCtrl.Play("ButtonClick"); 
			RestartTest();
		}

		protected override void ProcessAndroidBackButton()
		{
			ProcessRestartButton();
			return;
		}

		protected override void OnShowEnd()
		{
			base.OnShowEnd();
            PlayerPrefs.Save();
		}

		protected override void OnHideEnd()
		{
			base.OnHideEnd();
		}

		private void RestartTest()
		{
			if (_restartLevel)
			{
				GameSingleton.Instance.PrepareForNewPlay();
				GameSingleton.Instance.RestartScene();
				
				// A new record lowered the music volume when the result was shown, so restart sets
				// it back to MUSIC_VOLUME while music is enabled.
				if (_newRecordAchieved)
				{
					if (PlayerPrefs.GetInt("MUSIC_ENABLED") == 1)
                        MusicCtrl.Instance.SetVolume(GameSingleton.MUSIC_VOLUME, false, GameSingleton.MUSIC_FADE_LERP);
				}
			}
		}
		
		protected override void OnShowStart()
		{
			base.OnShowStart();
			// The normal panel's distance is set from ActualScore here, before the result message
			// decides which panel is active.
			_normalPanelDistanceCounter.SetValue (GameSingleton.Instance.ActualScore, false, false);
			MessengerGlobal<bool>.Broadcast("PAUSE_EVENT",true);
		}
		
		protected override void RegisterMessages()
		{
			base.RegisterMessages();
			MessengerGlobal<int>.AddListener(MsgEvents.UI_SHOW_RESULT_BROADCASTED, ShowResultBroadcasted);
		}
		
		protected override void UnregisterMessages()
		{
			base.UnregisterMessages();
			MessengerGlobal<int>.RemoveListener(MsgEvents.UI_SHOW_RESULT_BROADCASTED, ShowResultBroadcasted);
		}
		
		
		protected override void OnEnable()
		{
            base.OnEnable();
            // Each handler is added here and removed in OnDisable. Keeping the pairs matched stops
            // handlers from running twice after repeated enables.
            FacebookManager.sessionOpenedEvent += sessionOpenedEvent;
			FacebookManager.loginFailedEvent += loginFailedEvent;
            FacebookManager.dialogFailedEvent += dialogFailedEvent;
            FacebookManager.graphRequestCompletedEvent += graphRequestCompletedEvent;
            FacebookManager.graphRequestFailedEvent += facebookCustomRequestFailed;
            FacebookManager.facebookComposerCompletedEvent += facebookComposerCompletedEvent;
            FacebookManager.reauthorizationFailedEvent += reauthorizationFailedEvent;
            FacebookManager.reauthorizationSucceededEvent += reauthorizationSucceededEvent;
			FacebookManager.shareDialogFailedEvent += shareDialogFailedEvent;
			FacebookManager.shareDialogSucceededEvent += shareDialogSucceededEvent;
			FacebookManager.dialogCompletedWithUrlEvent += dialogCompletedWithUrlEvent;
			// Every advertisement reward label shows the fixed ADD_REWARD_VALUE.
			for (int i = 0; i < _advertisementsRewardTexts.Count; i++)
			{
				_advertisementsRewardTexts[i].text = "+" + GameSingleton.ADD_REWARD_VALUE;
			}
        }
		
		protected override void OnDisable()
		{
			// If the panel is disabled while the reward sequence still owes coins, the sequence is
			// stopped and the coins are granted at once, so the reward is kept. Clearing both
			// fields stops a second payment.
			if (_addCoinsRewardCoroutine != null && _coinsRewardForAdd > 0)
            {
                StopCoroutine(_addCoinsRewardCoroutine);
                MessengerGlobal<int,string>.Broadcast("COINS_INCREMENT", _coinsRewardForAdd, string.Empty);
                _coinsRewardForAdd = 0;
                _addCoinsRewardCoroutine = null;
            }
			FacebookManager.sessionOpenedEvent -= sessionOpenedEvent;
			FacebookManager.loginFailedEvent -= loginFailedEvent;
            FacebookManager.dialogFailedEvent -= dialogFailedEvent;
			FacebookManager.graphRequestCompletedEvent -= graphRequestCompletedEvent;
			FacebookManager.graphRequestFailedEvent -= facebookCustomRequestFailed;
            FacebookManager.facebookComposerCompletedEvent -= facebookComposerCompletedEvent;
            FacebookManager.reauthorizationFailedEvent -= reauthorizationFailedEvent;
            FacebookManager.reauthorizationSucceededEvent -= reauthorizationSucceededEvent;
			FacebookManager.shareDialogFailedEvent -= shareDialogFailedEvent;
			FacebookManager.shareDialogSucceededEvent -= shareDialogSucceededEvent;
			FacebookManager.dialogCompletedWithUrlEvent -= dialogCompletedWithUrlEvent;
		}

        void loginFailedEvent( P31Error error )
        {
        }
        
        void dialogFailedEvent( P31Error error )
        {
        }
        
        private void facebookDialogCompleted()
        {
        }

        void graphRequestCompletedEvent( object obj )
        {
            Utils.logObject( obj );
        }
        
        
        void facebookCustomRequestFailed( P31Error error )
        {
        }
        
        
        void facebookComposerCompletedEvent( bool didSucceed )
        {
        }
        
        
        void reauthorizationSucceededEvent()
        {
        }


        void reauthorizationFailedEvent( P31Error error )
        {
        }


        void shareDialogSucceededEvent( Dictionary<string, object> dict )
        {
            Utils.logObject( dict );
        }


        void sessionOpenedEvent()
        {
            // Only a share that was requested while logged out is resumed; any other session
            // opening is ignored.
            if (_fbLoginRequested)
            {
                // The active panel shows which kind of share was asked for.
                if (_newRecordPanel.activeInHierarchy)
                    ShowFBShareNewRecordDialog();
                else
                    ShowFBShareGameDialog();
                _fbLoginRequested = false;
            }
        }


        void shareDialogFailedEvent( P31Error error )
        {
        }


		void dialogCompletedWithUrlEvent(string url)
		{
			// Both share buttons are hidden after a share completes, so this result can pay only
			// one reward.
			_facebookPostGameButton.interactable = false;
			_facebookPostGameButton.gameObject.SetActive(false);
            _facebookPostRecordButton.interactable = false;
            _facebookPostRecordButton.gameObject.SetActive(false);
            // Only the timestamp for the kind of share that was paid is updated, which restarts
            // that button's lock.
            if (_newRecordAchieved)
                GameSingleton.Instance.LastFBNewRecordRewardTime = Time.realtimeSinceStartup;
            else
                GameSingleton.Instance.LastFBRewardTime = Time.realtimeSinceStartup;
			GameSingleton.Instance.FacebookPostPerformed = true;
            // Pays the new-record reward or the normal result reward, depending on the panel's
            // state.
            MessengerGlobal<int,string>.Broadcast("COINS_INCREMENT", _newRecordAchieved ? GameSingleton.FB_NEW_RECORD_REWARD_VALUE : GameSingleton.FB_RESULT_REWARD_VALUE, "CoinsUsed");
		}


        private void ShowFBShareGameDialog()
        {
            // While logged out, the flag is set and the dialog is still requested;
            // sessionOpenedEvent calls this again after login and clears the flag.
            if (!GameFacebook.Get().LoggedIn)
                _fbLoginRequested = true;
            // With integer arguments Random.Range excludes the upper bound, so the index is 0 to
            // 9.
            int wallpaperIndex = Random.Range(0, 10);
            string wallpaper = "http://www.studio.example/Projects/Oblanix/HomePage/Resources/Wallpaper_" + wallpaperIndex + "_small.png";
            
            Dictionary<string,object> dict = new Dictionary<string,object>();
            dict.Add( "link", "http://www.studio.example/games/trixer/");
            dict.Add( "name", "TRIXER - Incredibly Difficult Endless Hopper");
            dict.Add( "picture", wallpaper );
            dict.Add( "caption", string.Empty );
            dict.Add( "description", "Let`s play TRIXER!" );
            valdetix.Sys.Singleton<valdetix.Social.FB.FBMgr>.Instance.showFacebookShareDialog(dict);
        }


        private void ShowFBShareNewRecordDialog()
        {
            if (!GameFacebook.Get().LoggedIn)
                _fbLoginRequested = true;
            int wallpaperIndex = Random.Range(0, 10);
            string wallpaper = "http://www.studio.example/Projects/Oblanix/HomePage/Resources/Wallpaper_NewRecord_" + wallpaperIndex + "_small.png";
            
            Dictionary<string,object> dict = new Dictionary<string,object>();
            dict.Add( "link", "http://www.studio.example/games/trixer/");
            dict.Add( "name", "TRIXER - Incredibly Difficult Endless Hopper");
            dict.Add( "picture", wallpaper );
            dict.Add( "caption", string.Empty );
            // The description reads BEST_SCORE, which ShowResultBroadcasted has already updated
            // for this result.
            dict.Add( "description", "NEW RECORD " + PlayerPrefs.GetInt("BEST_SCORE") + "! Let`s play TRIXER!" );
            valdetix.Sys.Singleton<valdetix.Social.FB.FBMgr>.Instance.showFacebookShareDialog(dict);
        }

		private void ShowResultBroadcasted(int value)
		{
			// Read into a local before ConfirmNewRecord runs further down, and reused for the
			// reward.
			int newRecordScore = GameSingleton.Instance.NewRecordScore;
			_newRecordAchieved = newRecordScore > 0;
			if (_newRecordAchieved)
			{
                // PlayerPrefs.GetInt returns 0 for a missing key. So when no positive best score
                // is stored yet, the score is saved but the run is shown as a normal result
                // without a reward.
                if (PlayerPrefs.GetInt("BEST_SCORE") <= 0)
                    _newRecordAchieved = false;
				PlayerPrefs.SetInt("BEST_SCORE", GameSingleton.Instance.NewRecordScore);
				PlayerPrefs.Save();
			}
			// The best score is read after a new record has been stored above.
			_bestDistanceText.text = "BEST " + PlayerPrefs.GetInt("BEST_SCORE") + string.Empty;
			// The music is turned down to 0.1 for the fanfare, and StartFanfareCoroutine restores
			// it 2.5 seconds later.
			if (_newRecordAchieved && PlayerPrefs.GetInt("MUSIC_ENABLED") == 1)
			{
				MusicCtrl.Instance.SetVolume(0.1f, false, 3); // attenuation on 3 sec.
				StartForkCoroutine(StartFanfareCoroutine());
			}
            // Hides every panel that might still be open when the run ends.
            MessengerGlobal<PanelType,bool>.Broadcast(MsgEvents.UI_HIDE_PANEL, PanelType.INGAME, true);
            MessengerGlobal<PanelType,bool>.Broadcast(MsgEvents.UI_HIDE_PANEL, PanelType.PAUSE, true);
			MessengerGlobal<PanelType,bool>.Broadcast(MsgEvents.UI_HIDE_PANEL, PanelType.COLLECTION, true);

			if (_newRecordAchieved)
			{
				// Rounds the reward up. Example: with a divisor of 10, a score of 25 gives 2 and
				// then 3 for the remainder, while 30 gives exactly 3.
				_coinsRewardForAdd = newRecordScore / GameSingleton.NEW_RECORD_COINS_DIVISOR;
				if (newRecordScore % GameSingleton.NEW_RECORD_COINS_DIVISOR != 0)
				{
					_coinsRewardForAdd++;
				}
                // Both record counters start at zero so that AddNewRecordCoinsRewardCoroutine can
                // count them up.
                _newRecordCoinsCounter.Prefix = "REWARD ";
                _newRecordCoinsCounter.SetValue(0, true, false);
                _recordDistanceCounter.Postfix = string.Empty;
                _recordDistanceCounter.SetValue(0, true, false);
				for (int i = 0; i < _facebookRewardTexts.Count; i++)
				{
					_facebookRewardTexts[i].text = "+" + GameSingleton.FB_NEW_RECORD_REWARD_VALUE;
				}
			}
			else
			{
				for (int i = 0; i < _facebookRewardTexts.Count; i++)
				{
					_facebookRewardTexts[i].text = "+" + GameSingleton.FB_RESULT_REWARD_VALUE;
				}
				// The _sc3dBtnCtrl button is offered only for a normal result.
				_sc3dBtnCtrl.ShowIfAvailable (0.2f);
			}
            _newRecordPanel.SetActive(_newRecordAchieved);
            _normalResultPanel.SetActive(!_newRecordAchieved);
            // Called only after the score has been read and the reward computed above.
            GameSingleton.Instance.ConfirmNewRecord();
			if (_newRecordAchieved)
            {
                _addCoinsRewardCoroutine = AddNewRecordCoinsRewardCoroutine();
                StartForkCoroutine(_addCoinsRewardCoroutine);
                StartForkCoroutine(StartNewRecordCoroutine());
            }

			// Each share button appears only if no Facebook post has been made while
			// FacebookPostPerformed is set and its own lock has run out since its last reward.
			// After one share, neither button comes back.
			bool timeElapsedAfterLastFBShare = Time.realtimeSinceStartup - GameSingleton.Instance.LastFBRewardTime > GameSingleton.FB_REWARD_TIME_LOCK; // every 2 minutes you can receive 5 coins bonus for fb share
			bool postVisible = ! GameSingleton.Instance.FacebookPostPerformed && timeElapsedAfterLastFBShare;
			_facebookPostGameButton.gameObject.SetActive(postVisible);
			_facebookPostGameButton.interactable = postVisible;
            timeElapsedAfterLastFBShare = Time.realtimeSinceStartup - GameSingleton.Instance.LastFBNewRecordRewardTime > GameSingleton.FB_NEW_RECORD_REWARD_TIME_LOCK; // every 3 minutes you can receive 9 coins bonus for fb newrecord share
            postVisible = ! GameSingleton.Instance.FacebookPostPerformed && timeElapsedAfterLastFBShare;
            _facebookPostRecordButton.gameObject.SetActive(postVisible);
            _facebookPostRecordButton.interactable = postVisible;

			bool advertisementVisible = false;
			_advertisementButton.gameObject.SetActive(advertisementVisible);
			_advertisementButton.interactable = advertisementVisible;
		}

		/// <summary>
		/// Waits 0.5 seconds, plays the fanfare, then after 2 more seconds restores the music
		/// volume that ShowResultBroadcasted lowered.
		/// </summary>
		private IEnumerator StartFanfareCoroutine()
		{
			yield return new WaitForSeconds(0.5f);
			SfxCtrl.Play("Trumpet_drums");
			yield return new WaitForSeconds(2f);
			MusicCtrl.Instance.SetVolume(GameSingleton.MUSIC_VOLUME, false, GameSingleton.MUSIC_FADE_LERP);
		}

        /// <summary>
        /// Fires the panel's NewRecord animation trigger 0.5 seconds after the result is shown.
        /// </summary>
        private IEnumerator StartNewRecordCoroutine()
        {
            yield return new WaitForSeconds(0.5f);
            PanelAnimator.SetTrigger("NewRecord");
        }
		
        /// <summary>
        /// Counts the distance up to ActualScore, waits until that counter stops, then counts the
        /// coin reward up and pays it. Each stage waits three frame ends before it polls InProgress
        /// every frame.
        /// </summary>
        private IEnumerator AddNewRecordCoinsRewardCoroutine()
        {
            yield return new WaitForSeconds(0.5f);
            _recordDistanceCounter.SetValue(GameSingleton.Instance.ActualScore, false, false);
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            while (_recordDistanceCounter.InProgress)
            {
                yield return null;
            }
            _newRecordCoinsCounter.Prefix = "REWARD ";
            _newRecordCoinsCounter.SetValue(_coinsRewardForAdd, false, false);
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            while (_newRecordCoinsCounter.InProgress)
            {
                yield return null;
            }
            // Clearing the amount and the handle after payment tells OnDisable that nothing is
            // left to pay.
            if (_coinsRewardForAdd > 0)
            {
                MessengerGlobal<int,string>.Broadcast("COINS_INCREMENT", _coinsRewardForAdd, "CoinsUsed");
				Audio.SfxCtrl.Play("Coins");
                _coinsRewardForAdd = 0;
                _addCoinsRewardCoroutine = null;
            }
        }
	}
}
