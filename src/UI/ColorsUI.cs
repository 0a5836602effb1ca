/*
 * Colors panel that pauses the game while open (unless opened from the result screen) and keeps
 * asking the store for products until some arrive. Continue, the Android back button, and applying
 * an owned theme from the in-game flow all go through ProcessContinueButton. That method shows the
 * owner's follow-up panel and hides COLORS.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using valdetix;
using Common;

namespace UI
{
	public class ColorsUI : UIPanel 
	{
		EventTrigger _eventTrigger = null;
		
		public void ProcessContinueButton()
		{
			// From INGAME the game resumes through the UNPAUSE_COUNTER panel; PAUSE and RESULT
			// owners are simply shown again.
			if (Owner.Type == PanelType.INGAME)
			{
				MessengerGlobal<UIPanel.PanelType, bool, UIPanel.PanelType>.Broadcast("UI_SHOW_PANEL", UIPanel.PanelType.UNPAUSE_COUNTER, true, UIPanel.PanelType.UNDEFINED);
			}
			else if (Owner.Type == PanelType.PAUSE)
			{
				MessengerGlobal<UIPanel.PanelType, bool, UIPanel.PanelType>.Broadcast("UI_SHOW_PANEL", UIPanel.PanelType.PAUSE, true, UIPanel.PanelType.UNDEFINED);
			}
			else if (Owner.Type == PanelType.RESULT)
			{
				MessengerGlobal<UIPanel.PanelType, bool, UIPanel.PanelType>.Broadcast("UI_SHOW_PANEL", UIPanel.PanelType.RESULT, true, UIPanel.PanelType.UNDEFINED);
			}
			
			MessengerGlobal<UIPanel.PanelType, bool>.Broadcast("UI_HIDE_PANEL", UIPanel.PanelType.COLORS, true);
		
			Audio.SfxCtrl.Play("ButtonClick");
		}

		protected override void ProcessAndroidBackButton()
		{
			ProcessContinueButton();
		}

		protected override void OnHideEnd()
		{
			base.OnHideEnd();
			
			Destroy(_eventTrigger);
			_eventTrigger = null;
		}
		
		protected override void OnEnable()
		{
			base.OnEnable();
			
			if ((Owner != null) && (Owner.Type != PanelType.RESULT))
			{
				PauseGame();
			}

			if (!GameSingleton.Instance.ProductsRecieved)
			{
				StartForkCoroutine(RequestProductsCoroutine());
			}
		}

		protected override void RegisterMessages()
		{
			base.RegisterMessages();
			
			MessengerGlobal<string, bool>.AddListener("UI_COLLECTION_RECORD_USED", CollectionRecordUsed);
		}
		
		protected override void UnregisterMessages()
		{
			base.UnregisterMessages();
			
			MessengerGlobal<string, bool>.RemoveListener("UI_COLLECTION_RECORD_USED", CollectionRecordUsed);
		}
		
		private void CollectionRecordUsed(string productName, bool justPurchased)
		{
			// A theme applied right after buying keeps the panel open. IndexOf("Theme") picks out
			// product IDs that contain "Theme".
			if ((!justPurchased) && (productName.IndexOf("Theme") != -1) && (Owner.Type == PanelType.INGAME))
			{
				ProcessContinueButton();
			}
		}
		
		/// <summary>
		/// Polls every 5 seconds by requesting product data, waiting, then starting a fresh copy of
		/// itself. It stops once the game flags products as received or the store list is
		/// non-empty.
		/// </summary>
		private IEnumerator RequestProductsCoroutine()
		{
			if (GameSingleton.Instance.ProductsRecieved)
			{
				yield break;
			}

			if ((AppStoreKit.Instance.Products != null) && (AppStoreKit.Instance.Products.Count > 0))
			{
				yield break;
			}

			AppStoreKit.Instance.RequestProductData(false);
			
			yield return new WaitForSeconds(5f);
			
			StartForkCoroutine(RequestProductsCoroutine());
		}
		
	} // End of class ColorsUI
}
