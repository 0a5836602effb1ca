/*
 * Shows a one-off message: callers set the static MessageText before the panel is enabled, and
 * confirming or Android back hides the panel, which then clears the text.
 */
using UnityEngine;
using UI;
using Common;
using Audio;
using Oblanix.Entities;

namespace UI
{
	public class MessageUI : UIPanel
	{
		public static string MessageText;
		[SerializeField] private UnityEngine.UI.Text _messageText;

		public void ProcessConfirmButton()
		{
			MessengerGlobal<PanelType,bool>.Broadcast(MsgEvents.UI_HIDE_PANEL,PanelType.MESSAGE,true);
			SfxCtrl.Play("ButtonClick");
		}

		protected override void OnEnable()
		{
			_messageText.text = MessageText;
		}

		protected override void ProcessAndroidBackButton()
		{
			ProcessConfirmButton();
			return;
		}

		protected override void OnHideStart()
		{
			MessageUI.MessageText = string.Empty;
			return;
		}

	}
}
