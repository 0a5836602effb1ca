/*
 * Collection panel that pauses the game while open and returns to whichever panel opened it. It
 * also keeps asking the store for product data until some arrives.
 */
using UnityEngine;
using valdetix;
using System.Collections;
using Common;

namespace UI
{
	public class CollectionUI : UIPanel 
	{
		public void ProcessContinueButton()
		{
			// When opened from in-game play, closing goes through the unpause counter. When opened
			// from pause or result, it returns to that panel.
			if (Owner.Type == PanelType.INGAME)
			{
				MessengerGlobal<PanelType, bool, PanelType>.Broadcast("UI_SHOW_PANEL", PanelType.UNPAUSE_COUNTER, true, PanelType.UNDEFINED);
			}
			else if (Owner.Type == PanelType.PAUSE)
			{
				MessengerGlobal<PanelType, bool, PanelType>.Broadcast("UI_SHOW_PANEL", PanelType.PAUSE, true, PanelType.UNDEFINED);
			}
			else if (Owner.Type == PanelType.RESULT)
			{
				MessengerGlobal<PanelType, bool, PanelType>.Broadcast("UI_SHOW_PANEL", PanelType.RESULT, true, PanelType.UNDEFINED);
			}
			
			MessengerGlobal<PanelType, bool>.Broadcast("UI_HIDE_PANEL", PanelType.COLLECTION, true);
			Audio.SfxCtrl.Play("ButtonClick");
		}

		protected override void ProcessAndroidBackButton ()
		{
			ProcessContinueButton();
		}

        protected override void OnHideEnd()
        {
            base.OnHideEnd();
        }
		
		protected override void OnEnable()
		{
			base.OnEnable();

			// The game is paused unless the panel was opened from the result screen. With no Owner
			// nothing is paused.
			if (Owner != null && Owner.Type != PanelType.RESULT)
			{
				PauseGame();
			}

			if (GameSingleton.Instance.ProductsRecieved == false)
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
			// Using an already owned record whose name contains Character closes the panel when it
			// was opened in-game.
			if (justPurchased == false && productName.IndexOf("Character") != -1)
			{
				if (Owner.Type == PanelType.INGAME)
				{
					ProcessContinueButton();
				}
			}
		}

		private IEnumerator RequestProductsCoroutine()
		{
			if (GameSingleton.Instance.ProductsRecieved)
			{
				yield break;
			}

			// Stops once products are marked received or the store already holds some. Otherwise
			// it requests again every 5 seconds by starting a fresh copy of itself.
			if ((AppStoreKit.Instance.Products != null) && 
			    (AppStoreKit.Instance.Products.Count > 0))
			{
				yield break;
			}
			
			AppStoreKit.Instance.RequestProductData(false);
			
			yield return new WaitForSeconds(5);
			
			StartForkCoroutine(RequestProductsCoroutine());
		}
	}
}
