/*
 * Connects the game's in-app purchase calls to Google Play billing through GoogleIAB and records
 * ownership in PlayerPrefs under IN_APP_PRODUCT plus the product id, with 1 meaning owned. Inside
 * the game, product ids keep a capitalised iOS form; for the store they are converted to lowercase
 * with a "_test" suffix. A request only calls GoogleIAB.init, and the billing events then drive
 * the flow. When billing is supported, the inventory is queried. A successful query marks every
 * returned purchase as owned, rebuilds Products and broadcasts the list. Purchase and restore
 * outcomes are reported only through MessengerGlobal broadcasts on the MSG_ constants.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using valdetix.Sys;

namespace Common
{
	public class AppStoreKit : Singleton<AppStoreKit>
	{
		/// <summary>
		/// Passed to GoogleIAB.init on every product data request.
		/// </summary>
		private const string ANDROID_PUBLIC_KEY = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
		
		/// <summary>
		/// Listeners must subscribe with the matching payload type. The list message carries the
		/// product list and the purchase messages carry a product id. Restore finished carries -1
		/// and restore failed carries the error message.
		/// </summary>
		public const string MSG_PRODUCT_LIST_RECIEVED = "Common.AppStoreKit.APPSTOREKIT_MSG_PRODUCT_LIST_RECIEVED";
		public const string MSG_PRODUCT_PURCHASED = "Common.AppStoreKit.APPSTOREKIT_MSG_PRODUCT_PURCHASED";
		public const string MSG_PRODUCT_PRODUCT_PURCHASE_CANCELLED = "Common.AppStoreKit.APPSTOREKIT_MSG_PRODUCT_PRODUCT_PURCHASE_CANCELLED";
		public const string MSG_PRODUCT_PRODUCT_PURCHASE_FAILED = "Common.AppStoreKit.APPSTOREKIT_MSG_PRODUCT_PRODUCT_PURCHASE_FAILED";
		public const string MSG_RESTORE_PURCHASES_FINISHED = "Common.AppStoreKit.MSG_RESTORE_PURCHASES_FINISHED";
		public const string MSG_RESTORE_PURCHASES_FAILED = "Common.AppStoreKit.MSG_RESTORE_PURCHASES_FAILED";

		/// <summary>
		/// PlayerPrefs key holding the coin balance as an int.
		/// </summary>
		public const string COINS = "APPSTOREKIT_PLAYERPREFS_COINS";
		/// <summary>
		/// Key prefix for ownership flags. For example, "Theme_Forest" is stored under this prefix
		/// plus "Theme_Forest", with 1 once bought and 0 once seeded by ProductListRecieved.
		/// </summary>
		public const string IN_APP_PRODUCT = "APPSTOREKIT_PLAYERPREFS_IN_APP_PRODUCT_";

		/// <summary>
		/// These iOS-form ids decide which SKUs are queried, after ConvertToAndroidIdentifiers maps
		/// each one to its store form.
		/// </summary>
		private string[] _productIdentifiers = new string [] { 
			"Character_Monkey",
			"Character_Mouse",
			"Character_Pig",
			"Character_Octopus",
			"Character_Turkey",
			"Character_Hedgehog",
			"Character_Lion",
			"Character_Penguin",
			"Character_Elephant",
			"Character_Emu",
			"Character_Giraffe",
			"Character_Turtle",
			"Character_Cat",
			"Character_Dog",
			"Character_Unicorn",
			"Character_Digger",
			"Character_SnailNew",
			"Theme_Orange",
			"Theme_Forest",
			"Theme_Night",
			"Theme_Ocean",
			"Theme_Pink",
			"Theme_Army",
			"Theme_Volcano",
		};
		
		public List<StoreKitProduct> Products {
			get { return _products; }
		}
		/// <summary>
		/// Stays null until a successful query returns a SKU list; after that it is replaced as a
		/// whole on each such query.
		/// </summary>
		private List<StoreKitProduct> _products;
		
		private bool _initialized;
		
		private bool _requestProductDataInProgress;
		public bool RequestProductsInProgress {
			get { return _requestProductDataInProgress; }
		}
		
		public bool RestorePurchasesInProgress {
			get;
			private set;
		}
		
		public string ProductListRequestFailedMsg {
			get;
			private set;
		}
		
		/// <summary>
		/// Holds the Android-form id of the purchase last sent to GoogleIAB, for
		/// PurchaseFailedEvent to report; it is reset to empty after each failure event.
		/// </summary>
		private string _productInPurchaseProgress = string.Empty;
		
		public AppStoreKit()
		{
		}
		
		/// <summary>
		/// Subscribes to the billing events only once, guarded by _initialized, and then starts a
		/// forced product request.
		/// </summary>
		public void Initialize()
		{
			if(_initialized)
				return;
			
			RestorePurchasesInProgress = false;
	
			GoogleIABManager.billingSupportedEvent += BillingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent += BillingNotSupportedEvent;
			GoogleIABManager.queryInventorySucceededEvent += QueryInventorySucceededEvent;
			GoogleIABManager.queryInventoryFailedEvent += QueryInventoryFailedEvent;
			GoogleIABManager.purchaseSucceededEvent += PurchaseSucceededEvent;
			GoogleIABManager.purchaseFailedEvent += PurchaseFailedEvent;			

			RequestProductData(true);
			_initialized = true;
		}
		
		/// <summary>
		/// A missing key is created with 0 and saved, so the first read also initialises storage.
		/// </summary>
		public static int GetActualCoinsCount()
		{
			if(PlayerPrefs.HasKey(COINS))
				return PlayerPrefs.GetInt(COINS);
			
			PlayerPrefs.SetInt(COINS, 0);
			PlayerPrefs.Save();
			return 0;
		}

		public static void SetActualCoinsCount(int value)
		{
			PlayerPrefs.SetInt(COINS, value);
			PlayerPrefs.Save();
		}
		
		/// <summary>
		/// Reads the current balance through GetActualCoinsCount and adds value to it; a negative
		/// value subtracts.
		/// </summary>
		public static void IncrementActualCoinsCount(int value)
		{
			PlayerPrefs.SetInt(COINS, GetActualCoinsCount() + value);
			PlayerPrefs.Save();
		}
		
		/// <summary>
		/// A restore is a forced inventory query, and the query callbacks end it. If a request is
		/// already in progress, this call starts nothing new and the pending request's callback
		/// completes the restore.
		/// </summary>
		public void RestorePurchases()
		{
			RestorePurchasesInProgress = true;
			RequestProductData(true);
		}
		
		/// <summary>
		/// Skips the call while a request is pending. It also skips when products are already
		/// loaded, unless forced is true.
		/// </summary>
		public void RequestProductData(bool forced)
		{			
			if(_requestProductDataInProgress == true)
				return;
			
			if(_products != null && _products.Count > 0 && !forced)
				return;
			
			_requestProductDataInProgress = true;

			GoogleIAB.init(ANDROID_PUBLIC_KEY);						
		}
		
		/// <summary>
		/// A purchase with in-game currency unlocks right away without the store. A store purchase
		/// needs the product to be in the loaded list; otherwise a failure is broadcast for the
		/// iOS-form name.
		/// </summary>
		public void PurchaseInAppProduct(string productName, bool forIngameCurrency)
		{
			//HACK
			if(forIngameCurrency)
			{
				FinishSuccessfulTransaction(productName);
				return;
			}
			
			if(_products == null)
			{
				PurchaseFailed(productName);
				return;
			}
			
			StoreKitProduct p = _products.Find(x => x.productIdentifier == productName);
			
			if(p == null)
			{
				PurchaseFailed(productName);
				return;
			}
			
			// Stored before the store call so that a failure event can name the product.
			_productInPurchaseProgress = ConvertFromIOSToAndroidIdentifier(productName);
			GoogleIAB.purchaseProduct(_productInPurchaseProgress);
		}
		
		/// <summary>
		/// Returns true only when the stored flag equals 1; a missing key or a seeded 0 both count
		/// as not owned.
		/// </summary>
		public bool IsInAppProductPurchased(string productName)
		{
			string productId = IN_APP_PRODUCT + productName;
			
			if(PlayerPrefs.HasKey(productId) && PlayerPrefs.GetInt(productId) == 1)
				return true;
			
			return false;
		}
		
		private void BillingSupportedEvent()
		{
			// Runs after GoogleIAB.init reports billing support and sends every known id in store
			// form.
			GoogleIAB.queryInventory(ConvertToAndroidIdentifiers(_productIdentifiers));			
		}
		
		private string[] ConvertToAndroidIdentifiers(string[] originIdentifiers)
		{
			string[] newIdentifiers = new string[originIdentifiers.Length];
			for(int i = 0; i < newIdentifiers.Length; i++)
			{
				newIdentifiers[i] = ConvertFromIOSToAndroidIdentifier(originIdentifiers[i]);
			}
			
			return newIdentifiers;
		}
		
		/// <summary>
		/// For example, "Theme_Forest" becomes "theme_forest_test".
		/// </summary>
		private string ConvertFromIOSToAndroidIdentifier(string iosIdentifier)
		{
			return iosIdentifier.ToLower() + "_test";
		}
		
		/// <summary>
		/// Reverses the store form. For example, "theme_forest_test" loses its suffix, becomes
		/// "Theme_forest" and then "Theme_Forest". The snail id is special-cased because
		/// lowercasing lost its inner capital, which would otherwise give "Character_Snailnew".
		/// </summary>
		private string ConvertFromAndroidToIOSIdentifier(string androidIdentifier)
		{
			if(androidIdentifier == "character_snailnew_test")
				return "Character_SnailNew";
			
			//remove postfix
			if(androidIdentifier.IndexOf("_test") != -1)
				androidIdentifier = androidIdentifier.Substring(0, androidIdentifier.IndexOf("_test"));
			
			string s = androidIdentifier.Substring(0, 1);
			s = s.ToUpper();
			androidIdentifier = s + androidIdentifier.Substring(1);
			
			// Splits at the first underscore only, so the id must contain one once the suffix is
			// removed.
			string s1 = androidIdentifier.Substring(0, androidIdentifier.IndexOf("_"));
			string s2 = androidIdentifier.Substring(androidIdentifier.IndexOf("_") + 1);
			
			s = s2.Substring(0, 1);
			s = s.ToUpper();
			s2 = s + s2.Substring(1);
			
			androidIdentifier = s1 + "_" + s2;
			
			return androidIdentifier;
		}
		
		/// <summary>
		/// Ends the pending request and keeps the message in ProductListRequestFailedMsg; a pending
		/// restore fails with the same message.
		/// </summary>
		private void BillingNotSupportedEvent(string msg)
		{
			_requestProductDataInProgress = false;
			this.ProductListRequestFailedMsg = msg;
			
			if(RestorePurchasesInProgress)
				RestoreTransactionsFailed(msg);
		}
		
		/// <summary>
		/// Owned purchases are written as flags before the product list is broadcast, so list
		/// listeners already see them through IsInAppProductPurchased.
		/// </summary>
		private void QueryInventorySucceededEvent(List<GooglePurchase> purchasesList, List<GoogleSkuInfo> skuInfoList)
		{
			_requestProductDataInProgress = false;
			
			this.ProductListRequestFailedMsg = string.Empty;
			
			if(purchasesList != null)
			{
				for(int i = 0; i < purchasesList.Count; i++)
				{
					string gameProductKey = IN_APP_PRODUCT + ConvertFromAndroidToIOSIdentifier(purchasesList[i].productId);
					PlayerPrefs.SetInt(gameProductKey, 1);
					PlayerPrefs.Save();
					
					// Owning the penguin also grants the snail character.
					if(purchasesList[i].productId == "character_penguin_test")
					{
						gameProductKey = IN_APP_PRODUCT + ConvertFromAndroidToIOSIdentifier("character_snailnew_test");
						PlayerPrefs.SetInt(gameProductKey, 1);
						PlayerPrefs.Save();
					}
				}
			}
				
			// A null SKU list leaves Products unchanged and sends no list broadcast.
			if(skuInfoList != null)
			{
				List<StoreKitProduct> productList = new List<StoreKitProduct>();
				for(int i = 0; i < skuInfoList.Count; i++)
				{
					StoreKitProduct kitProduct = new StoreKitProduct();
					kitProduct.productIdentifier = ConvertFromAndroidToIOSIdentifier(skuInfoList[i].productId);
					kitProduct.formattedPrice = skuInfoList[i].price;
					
					productList.Add(kitProduct);			
				}	
				
				ProductListRecieved(productList);		
			}
			
			// The restore finishes only after the purchase flags above are written.
			if(RestorePurchasesInProgress)
				RestoreTransactionsFinished();
		}
		
		private void QueryInventoryFailedEvent(string msg)
		{
			_requestProductDataInProgress = false;
			this.ProductListRequestFailedMsg = msg;
			
			if(RestorePurchasesInProgress)
				RestoreTransactionsFailed(msg);
		}
		
		private void PurchaseSucceededEvent(GooglePurchase purchase)
		{
			StoreKitTransaction transaction = new StoreKitTransaction();
			transaction.productIdentifier = ConvertFromAndroidToIOSIdentifier(purchase.productId);
			
			PurchaseSuccessful(transaction);
		}
		
		/// <summary>
		/// Code 7 takes the same unlock path as a completed purchase. Any other code broadcasts a
		/// failure with the pending id in its Android form.
		/// </summary>
		private void PurchaseFailedEvent(string msg, int code)
		{
			if(code == 7)
				FinishSuccessfulTransaction(string.IsNullOrEmpty(_productInPurchaseProgress) ? _productInPurchaseProgress : ConvertFromAndroidToIOSIdentifier(_productInPurchaseProgress));
			else
				PurchaseFailed(_productInPurchaseProgress);
			
			_productInPurchaseProgress = string.Empty;
		}
		
		private StoreKitProduct GetProduct(string productId)
		{
			if(_products == null)
				return null;
			
			return _products.Find(x => x.productIdentifier == productId);
		}
		
		/// <summary>
		/// Seeds a 0 flag only for products that have no key, so an owned flag of 1 is never
		/// overwritten.
		/// </summary>
		private void ProductListRecieved(List<StoreKitProduct> list)
		{
			_products = list;
			
			for(int i = 0; i < _products.Count; i++)
			{
				string gameProductKey = IN_APP_PRODUCT + _products[i].productIdentifier;
				if(!PlayerPrefs.HasKey(gameProductKey))
				{
					PlayerPrefs.SetInt(gameProductKey, 0);
				}
			}
			
			PlayerPrefs.Save();
			
			_requestProductDataInProgress = false;
			this.ProductListRequestFailedMsg = string.Empty;
			
			MessengerGlobal<List<StoreKitProduct>>.Broadcast(MSG_PRODUCT_LIST_RECIEVED, _products);
		}

		private void ProductListRequestFailed(string msg)
		{
			_requestProductDataInProgress = false;
			this.ProductListRequestFailedMsg = msg;
		}
		
		private void PurchaseCancelled(string productId)
		{
			MessengerGlobal<string>.Broadcast(MSG_PRODUCT_PRODUCT_PURCHASE_CANCELLED, productId);
		}
		
		private void PurchaseFailed(string productId)
		{		
			MessengerGlobal<string>.Broadcast(MSG_PRODUCT_PRODUCT_PURCHASE_FAILED, productId);
		}

		private void PurchaseSuccessful(StoreKitTransaction transaction)
		{			
			FinishSuccessfulTransaction(transaction.productIdentifier);
		}
		
		/// <summary>
		/// Sets the flag to 1, saves, and broadcasts the purchase. For the penguin, the snail is
		/// unlocked and announced first.
		/// </summary>
		private void FinishSuccessfulTransaction(string productId)
		{		
			string gameProductKey = string.Empty;
			
			if(productId == "Character_Penguin")
			{
				//HACK
				gameProductKey = IN_APP_PRODUCT + "Character_SnailNew";
				PlayerPrefs.SetInt(gameProductKey, 1);
				PlayerPrefs.Save();
				MessengerGlobal<string>.Broadcast(MSG_PRODUCT_PURCHASED, "Character_SnailNew");
			}
			
			gameProductKey = IN_APP_PRODUCT + productId;
			PlayerPrefs.SetInt(gameProductKey, 1);
			PlayerPrefs.Save();
			
			MessengerGlobal<string>.Broadcast(MSG_PRODUCT_PURCHASED, productId);
		}
		
		private void RestoreTransactionsFinished()
		{
			// A persistent marker that at least one restore has completed.
			PlayerPrefs.SetInt("COMPLETED_TRANSACTION_RESTORED", 1);
			PlayerPrefs.Save();
			
			RestorePurchasesInProgress = false;
			
			StartForkCoroutine(RestoreFinishedDelayedMessageCoroutine());
		}
		
		/// <summary>
		/// Delays the finished broadcast until the end of the current frame; its payload is always
		/// -1.
		/// </summary>
		private IEnumerator RestoreFinishedDelayedMessageCoroutine()
		{
			yield return new WaitForEndOfFrame();
			
			MessengerGlobal<int>.Broadcast(MSG_RESTORE_PURCHASES_FINISHED, -1);
		}
		
		private void RestoreTransactionsFailed(string str)
		{
			RestorePurchasesInProgress = false;
			MessengerGlobal<string>.Broadcast(MSG_RESTORE_PURCHASES_FAILED, str);
		}
	}
}
