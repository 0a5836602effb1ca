/*
 * Runs the pause panel: each button hides this panel and opens another one (the unpause counter,
 * collection, colors or settings), passing its own Type as the third broadcast argument. On show,
 * the collection, colors and settings buttons are turned off when the player character is a zombie
 * or a ZOMBIE_TOKEN_USED message has arrived. The game itself is paused only in OnShowEnd, after
 * the show transition finishes. The Android back button acts as Continue.
 */
using UnityEngine;
using Common;
using UI;
using Social.FB;

namespace UI
{
	public class PauseUI : UIPanel
	{
		[SerializeField] private UnityEngine.UI.Button _collectionBtn;
		[SerializeField] private UnityEngine.UI.Button _colorsBtn;
		[SerializeField] private UnityEngine.UI.Button _settingsBtn;
		/// <summary>
		/// Set to true when a zombie token is used and never cleared in this class, so the extra
		/// buttons stay off on every later show of this instance.
		/// </summary>
		private bool _zombieActivated;

		public void ProcessFBGetLeaderBoard ()
		{
            GameFacebook.Get().GetLeaderBoard();
		}		

		public void ProcessFBGetMyScore()
		{
            GameFacebook.Get().GetMyScore();
		}		
			
		public void ProcessContinueButton ()
		{
			MessengerGlobal<PanelType,bool>.Broadcast(MsgEvents.UI_HIDE_PANEL, PanelType.PAUSE, true);
			// Continue does not resume play here; it hands over to the unpause counter panel.
			MessengerGlobal<PanelType,bool,PanelType>.Broadcast(MsgEvents.UI_SHOW_PANEL, PanelType.UNPAUSE_COUNTER, true, Type);
			Audio.SfxCtrl.Play("ButtonClick");
		}

		public void ProcessCollectionButton()
		{
			MessengerGlobal<PanelType,bool>.Broadcast(MsgEvents.UI_HIDE_PANEL, PanelType.PAUSE, true);
			MessengerGlobal<PanelType,bool,PanelType>.Broadcast(MsgEvents.UI_SHOW_PANEL, PanelType.COLLECTION, true, Type);
			Audio.SfxCtrl.Play("ButtonClick");
		}

		public void ProcessColorsButton()
		{
			MessengerGlobal<PanelType,bool>.Broadcast(MsgEvents.UI_HIDE_PANEL, PanelType.PAUSE, true);
			MessengerGlobal<PanelType,bool,PanelType>.Broadcast(MsgEvents.UI_SHOW_PANEL, PanelType.COLORS, true, Type);
			Audio.SfxCtrl.Play("ButtonClick");
		}

		public void ProcessSettingsButton()
		{
			MessengerGlobal<PanelType,bool>.Broadcast(MsgEvents.UI_HIDE_PANEL,PanelType.PAUSE,true);
			MessengerGlobal<PanelType,bool,PanelType>.Broadcast(MsgEvents.UI_SHOW_PANEL,PanelType.SETTINGS,true, Type);
			Audio.SfxCtrl.Play("ButtonClick");
		}

		protected override void RegisterMessages()
		{
			base.RegisterMessages();
			// Listens for the zombie token alongside the base panel messages, and
			// UnregisterMessages removes it the same way.
			MessengerGlobal<int>.AddListener("ZOMBIE_TOKEN_USED", ZombieTokenUsed);
		}

		protected override void UnregisterMessages()
		{
			base.UnregisterMessages();
			MessengerGlobal<int>.RemoveListener("ZOMBIE_TOKEN_USED", ZombieTokenUsed);
		}

		private void ZombieTokenUsed(int value)
		{
			_zombieActivated = true;
			// Turns the buttons off at once, even while the panel is already showing.
			ExtendedButtonsEnabled(false);
		}

		protected override void ProcessAndroidBackButton()
		{
			ProcessContinueButton();
			return;
		}


		protected override void OnShowStart()
		{
			base.OnShowStart();
			ExtendedButtonsEnabled(!GameSingleton.Instance.PlayerCharacter().IsZombie && !_zombieActivated);
		}

		/// <summary>
		/// Sets interactable, the component's enabled flag and the object's active state together,
		/// so a disabled button is both hidden and unclickable.
		/// </summary>
		private void ExtendedButtonsEnabled(bool enabled)
		{
			_collectionBtn.interactable = enabled;
			_collectionBtn.enabled = enabled;
			_collectionBtn.gameObject.SetActive(enabled);
			
			_colorsBtn.interactable = enabled;
			_colorsBtn.enabled = enabled;
			_colorsBtn.gameObject.SetActive(enabled);
			
			_settingsBtn.interactable = enabled;
			_settingsBtn.enabled = enabled;
			_settingsBtn.gameObject.SetActive(enabled);
		}
	
		protected override void OnShowEnd()
		{
			base.OnShowEnd();
			PauseGame();
		}

		protected override void OnHideEnd()
		{
			base.OnHideEnd();
		}

	}
}
