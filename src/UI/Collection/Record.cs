/*
 * Drives one purchasable entry on the collection screen. It shows the store price, offers coin and
 * real-money buy buttons, and makes the entry's 3D model the player's character once the entry is
 * owned. Entries are told apart by the name of the _3DmodelObj GameObject: "Penguin" and "Default"
 * are free, "Lilows" only opens a web page, "Digger" shows only the money button, and any other
 * name shows both buttons until purchased. Awake subscribes to global purchase, product-list,
 * model-change and record-used messages, and OnDestroy removes the same six listeners, so the two
 * lists must be edited together.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using valdetix;
using Common;
using Audio;
using Oblanix.Entities.Characters;

namespace UI.Collection
{
	public class Record : MonoBehaviourExtend
	{

		#region Members

		/// <summary>
		/// This GameObject's name selects the entry's behaviour throughout the class. UseModel also
		/// saves it under CHARACTER_MODEL_NAME, so renaming it in the scene changes both.
		/// </summary>
		[SerializeField] protected GameObject _3DmodelObj = null;
		[SerializeField] protected GameObject _3DContainer = null;
		/// <summary>
		/// Coin cost, which is subtracted from the balance on a coin purchase.
		/// </summary>
		[SerializeField] protected int _coinsPrice = -1;
		/// <summary>
		/// Store product identifier. It is matched against StoreKitProduct.productIdentifier and
		/// sent with UI_COLLECTION_RECORD_USED. For ThemeRecord it also carries the theme name
		/// after its first six characters.
		/// </summary>
		[SerializeField] protected string _inAppProductID = null;
		[SerializeField] protected GameObject _sunBeam = null;
		[SerializeField] protected Button _buyForCoinsBtn = null;
		[SerializeField] protected Text _buyForCoinsValueText = null;
		[SerializeField] protected Button _buyForMoneyBtn = null;
		[SerializeField] protected Text _buyForMoneyValueText = null;
		[SerializeField] protected Image _lockImg = null;
		
		/// <summary>
		/// Set once a product with this record's ID is found. After that, ApplyProductsInfo does
		/// nothing, and the money button starts a purchase instead of showing the "not available"
		/// message.
		/// </summary>
		private bool _inAppReceived = false;
		/// <summary>
		/// Cached by Get3DModelAnimator on first use.
		/// </summary>
		private Animator _animator;

		#endregion
		
		#region Methods
		
		/// <summary>
		/// Main tap on the entry. Free or already purchased models are applied at once. Anything
		/// else goes to the money purchase flow, so an unowned coin-priced entry opens the money
		/// purchase rather than spending coins.
		/// </summary>
		public virtual void ProcessRecordButton()
		{
			// The "Lilows" entry only opens an external page here; it never becomes the active
			// model and plays no click.
			if (_3DmodelObj.name == "Lilows")
			{
				Application.OpenURL("http://www.zentaria.com/Projects/Oblanix/WebRedirect/CollectionLilowsAndroid.html");
				return;
			}
			
			if ((_3DmodelObj.name == "Penguin") ||
			    (_3DmodelObj.name == "Default") ||
			    (AppStoreKit.Instance.IsInAppProductPurchased(_inAppProductID)))
			{
				UseModel(false);
			}
			else
			{
				// The purchase plays its own click.
				ProcessBuyForMoneyButton();
				return;
			}
				
			SfxCtrl.Play("ButtonClick");
		}

		/// <summary>
		/// Spends coins when the balance covers _coinsPrice, otherwise broadcasts how many coins
		/// are missing. On success the product goes to PurchaseInAppProduct with a true flag, and
		/// the negative price is applied to the AppStoreKit count and broadcast as COINS_INCREMENT.
		/// </summary>
		public virtual void ProcessBuyForCoinsButton()
		{
			if (_3DmodelObj.name == "Lilows")
			{
				Application.OpenURL("http://www.zentaria.com/Projects/Oblanix/WebRedirect/CollectionLilowsAndroid.html");
				return;
			}
			
			if (_coinsPrice > AppStoreKit.GetActualCoinsCount())
			{
				// Example: a price of 300 with 120 coins broadcasts 180.
				MessengerGlobal<int>.Broadcast("UI_COINS_NEEDED", _coinsPrice - AppStoreKit.GetActualCoinsCount());
			}
			else
			{
				AppStoreKit.Instance.PurchaseInAppProduct(_inAppProductID, true);
				AppStoreKit.IncrementActualCoinsCount(-1 * _coinsPrice);
				MessengerGlobal<int, string>.Broadcast("COINS_INCREMENT", -1 * _coinsPrice, string.Empty);
			}
				
			SfxCtrl.Play("ButtonClick");
		}

		/// <summary>
		/// Starts a real-money purchase only after the product list has supplied this record's
		/// product. The CONNECTING panel shown first is hidden again by the purchased, cancelled or
		/// failed handlers.
		/// </summary>
		public virtual void ProcessBuyForMoneyButton()
		{
			if (_3DmodelObj.name == "Lilows")
			{
				Application.OpenURL("http://www.zentaria.com/Projects/Oblanix/WebRedirect/CollectionLilowsAndroid.html");
				return;
			}
			
			if (_inAppReceived)
			{
				MessengerGlobal<UIPanel.PanelType, bool, UIPanel.PanelType>.Broadcast("UI_SHOW_PANEL", UIPanel.PanelType.CONNECTING, true, UIPanel.PanelType.UNDEFINED);
				AppStoreKit.Instance.PurchaseInAppProduct(_inAppProductID, false);
			}
			else
			{
				// Without store data, the message appends the store's last product-list failure
				// text.
				MessageUI.MessageText = "Products are not available yet, try it later. (Missing internet connection?). " + AppStoreKit.Instance.ProductListRequestFailedMsg;
				MessengerGlobal<UIPanel.PanelType, bool, UIPanel.PanelType>.Broadcast("UI_SHOW_PANEL", UIPanel.PanelType.MESSAGE, true, UIPanel.PanelType.UNDEFINED);
			}
			
			
			SfxCtrl.Play("ButtonClick");
		}

		/// <summary>
		/// Listener for the product-list message; it only forwards to ApplyProductsInfo.
		/// </summary>
		public void InitializeInAppProduct(List<StoreKitProduct> products)
		{
			ApplyProductsInfo(products);
		}
		
		#endregion
		
		#region MonoBehaviour methods
		
		private void Awake()
		{
			// The price label stays hidden until ApplyProductsInfo fills it, except on "Lilows",
			// which keeps the label as set in the scene.
			if ((_buyForMoneyValueText != null) && (_3DmodelObj.name != "Lilows"))
			{
				_buyForMoneyValueText.gameObject.SetActive(false);
			}
			
			// Listeners are added in Awake and removed in OnDestroy, so a disabled record still
			// hears purchase results and product lists.
			MessengerGlobal<string>.AddListener("Common.AppStoreKit.APPSTOREKIT_MSG_PRODUCT_PURCHASED", InAppProductPurchased);
			MessengerGlobal<string>.AddListener("Common.AppStoreKit.APPSTOREKIT_MSG_PRODUCT_PRODUCT_PURCHASE_CANCELLED", InAppPurchaseCancelled);
			MessengerGlobal<string>.AddListener("Common.AppStoreKit.APPSTOREKIT_MSG_PRODUCT_PRODUCT_PURCHASE_FAILED", InAppPurchaseFailed);
			MessengerGlobal<string>.AddListener("CHANGE_CHARACTER_MODEL", CharacterModelChanged);
			MessengerGlobal<string, bool>.AddListener("UI_COLLECTION_RECORD_USED", CollectionRecordUsed);
			MessengerGlobal<List<StoreKitProduct>>.AddListener("Common.AppStoreKit.APPSTOREKIT_MSG_PRODUCT_LIST_RECIEVED",
			                                                   InitializeInAppProduct);
		}
		
		private void Start()
		{
			// Picks up products fetched before this record existed. Later lists arrive through the
			// product-list listener.
			InitializeInAppProduct(AppStoreKit.Instance.Products);
			UpdateButtons();
		}
		
		private void OnDestroy()
		{
			MessengerGlobal<string>.RemoveListener("Common.AppStoreKit.APPSTOREKIT_MSG_PRODUCT_PURCHASED", InAppProductPurchased);
			MessengerGlobal<string>.RemoveListener("Common.AppStoreKit.APPSTOREKIT_MSG_PRODUCT_PRODUCT_PURCHASE_CANCELLED", InAppPurchaseCancelled);
			MessengerGlobal<string>.RemoveListener("Common.AppStoreKit.APPSTOREKIT_MSG_PRODUCT_PRODUCT_PURCHASE_FAILED", InAppPurchaseFailed);
			MessengerGlobal<string>.RemoveListener("CHANGE_CHARACTER_MODEL", CharacterModelChanged);
			MessengerGlobal<string, bool>.RemoveListener("UI_COLLECTION_RECORD_USED", CollectionRecordUsed);
			MessengerGlobal<List<StoreKitProduct>>.RemoveListener("Common.AppStoreKit.APPSTOREKIT_MSG_PRODUCT_LIST_RECIEVED",
			                                                      InitializeInAppProduct);
		}

		/// <summary>
		/// When another record is used, this record's model gets the Default trigger. Records
		/// hidden in the hierarchy, or without an Animator, are skipped.
		/// </summary>
		private void CollectionRecordUsed(string productId, bool justPurchased)
		{
			if ((_inAppProductID != productId) &&
				(Get3DModelAnimator() != null) &&
				(gameObject.activeInHierarchy))
			{
				Get3DModelAnimator().SetTrigger("Default");
			}
		}
		
		/// <summary>
		/// Runs each time the record becomes visible: it refreshes the price and highlights the
		/// saved character. CHARACTER_MODEL_NAME defaults to "Penguin" when it has never been
		/// written.
		/// </summary>
		private void OnEnable()
		{
			ApplyProductsInfo(AppStoreKit.Instance.Products);

			if (!PlayerPrefs.HasKey("CHARACTER_MODEL_NAME"))
			{
				PlayerPrefs.SetString("CHARACTER_MODEL_NAME", "Penguin");
			}

			string actualCharacterModelName = PlayerPrefs.GetString("CHARACTER_MODEL_NAME");
			
			if (_sunBeam != null)
			{
				_sunBeam.SetActive(_3DmodelObj.name == actualCharacterModelName);
			}

			// Only the currently selected model plays the DelayedIdle trigger.
			if ((_3DmodelObj.name == actualCharacterModelName) &&
				(Get3DModelAnimator() != null))
			{
				Get3DModelAnimator().SetTrigger("DelayedIdle");
			}
		}
		
		/// <summary>
		/// Each record compares the broadcast name with its own model, so the sun beam follows the
		/// selection.
		/// </summary>
		private void CharacterModelChanged(string characterModelName)
		{
			if (_sunBeam != null)
			{
				_sunBeam.SetActive(_3DmodelObj.name == characterModelName);
			}
		}
		
		/// <summary>
		/// Scans the list for this record's product ID; on the first match it shows the formatted
		/// price and hides the lock image. A null list, or a product already applied, leaves the UI
		/// unchanged. With no match, _inAppReceived stays false and the next list is tried again.
		/// </summary>
		private void ApplyProductsInfo(List<StoreKitProduct> products)
		{
			if ((products == null) || _inAppReceived)
			{
				return;
			}
			
			for (int i = 0; i < products.Count; i++)
			{
				if (products[i].productIdentifier == _inAppProductID)
				{
					_buyForMoneyValueText.gameObject.SetActive(true);
					_buyForMoneyValueText.text = "" + products[i].formattedPrice;
					if (_lockImg != null)
					{
						_lockImg.gameObject.SetActive(false);
					}
					_inAppReceived = true;
					break;
				}
			}
		}
		
		/// <summary>
		/// Every record hears every purchase message, so the ID filter makes only the bought record
		/// react. It closes CONNECTING, refreshes its buttons and applies the model with
		/// justPurchased true.
		/// </summary>
		private void InAppProductPurchased(string productId)
		{
			if (productId != _inAppProductID)
			{
				return;
			}
			
			MessengerGlobal<UIPanel.PanelType, bool>.Broadcast("UI_HIDE_PANEL", UIPanel.PanelType.CONNECTING, true);
			UpdateButtons();
			UseModel(true);
		}
		
		/// <summary>
		/// Unlike the purchased handler, no ID check is made here, so every live record sends the
		/// hide request.
		/// </summary>
		private void InAppPurchaseCancelled(string productId)
		{
			MessengerGlobal<UIPanel.PanelType, bool>.Broadcast("UI_HIDE_PANEL", UIPanel.PanelType.CONNECTING, true);
		}
		
		private void InAppPurchaseFailed(string productId)
		{
			MessengerGlobal<UIPanel.PanelType, bool>.Broadcast("UI_HIDE_PANEL", UIPanel.PanelType.CONNECTING, true);
			MessageUI.MessageText = "Unable to purchase product at this time.";
			MessengerGlobal<UIPanel.PanelType, bool, UIPanel.PanelType>.Broadcast("UI_SHOW_PANEL", UIPanel.PanelType.MESSAGE, true, UIPanel.PanelType.UNDEFINED);
		}
		
		/// <summary>
		/// Each button is shown only while interactable. Example: an unpurchased "Digger" shows the
		/// money button and hides the coin button, and once purchased both are hidden. "Penguin"
		/// and "Default" never show either button.
		/// </summary>
		private void UpdateButtons()
		{
			bool inAppProductIsPurchased = AppStoreKit.Instance.IsInAppProductPurchased(_inAppProductID);

			if (_3DmodelObj.name == "Penguin" || _3DmodelObj.name == "Default")
			{
				_buyForMoneyBtn.interactable = false;
				_buyForMoneyBtn.gameObject.SetActive(_buyForMoneyBtn.interactable);
				_buyForCoinsBtn.interactable = false;
				_buyForCoinsBtn.gameObject.SetActive(_buyForCoinsBtn.interactable);
			}
			else if (_3DmodelObj.name == "Lilows")
			{
				_buyForMoneyBtn.interactable = true;
				_buyForMoneyBtn.gameObject.SetActive(_buyForMoneyBtn.interactable);
				_buyForCoinsBtn.interactable = false;
				_buyForCoinsBtn.gameObject.SetActive(_buyForCoinsBtn.interactable);
			}
			else if (_3DmodelObj.name == "Digger")
			{
				_buyForMoneyBtn.interactable = !inAppProductIsPurchased;
				_buyForMoneyBtn.gameObject.SetActive(_buyForMoneyBtn.interactable);
				_buyForCoinsBtn.interactable = false;
				_buyForCoinsBtn.gameObject.SetActive(_buyForCoinsBtn.interactable);	
			}
			else
			{
				_buyForMoneyBtn.interactable = !inAppProductIsPurchased;
				_buyForMoneyBtn.gameObject.SetActive(_buyForMoneyBtn.interactable);
				_buyForCoinsBtn.interactable = !inAppProductIsPurchased;
				_buyForCoinsBtn.gameObject.SetActive(_buyForCoinsBtn.interactable);
			}
		}
		
		/// <summary>
		/// Saves the model name before broadcasting, so a later OnEnable reads the new choice.
		/// CHANGE_CHARACTER_MODEL moves the sun beams, and UI_COLLECTION_RECORD_USED resets the
		/// other records' animators.
		/// </summary>
		protected virtual void UseModel(bool justPurchased)
		{
			PlayerPrefs.SetString("CHARACTER_MODEL_NAME", _3DmodelObj.name);
			PlayerPrefs.Save();
			
			MessengerGlobal<string>.Broadcast("CHANGE_CHARACTER_MODEL", _3DmodelObj.name);
			MessengerGlobal<string, bool>.Broadcast("UI_COLLECTION_RECORD_USED", _inAppProductID, justPurchased);
			
			// Unity's implicit bool check on the Animator treats a missing component as false.
			if (Get3DModelAnimator() && Get3DModelAnimator().gameObject.activeInHierarchy)
			{
				Get3DModelAnimator().SetTrigger("Jump");
			}
		}
		
		/// <summary>
		/// Fetches the Animator from the model lazily. If the model has none, the cache stays null
		/// and GetComponent runs again on every call.
		/// </summary>
		private Animator Get3DModelAnimator()
		{
			if (_animator == null)
			{
				_animator = _3DmodelObj.GetComponent<Animator>();
			}
			
			return _animator;
		}
		
		#endregion
		
	} // End of class Record
	
	
} // End of namespace UI.Collection
