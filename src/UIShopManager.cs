/*
 * Runs a shop panel with two tabs. Coin items are bought with gems, and gem items are bought
 * through in-app purchase. Start subscribes to the purchase helper's events, fills the coin list
 * from config at once, selects the gem tab and closes the panel. The gem list is filled only when
 * the store's product list arrives, after the first online Open initializes the helper. The
 * activity indicator started then is stopped when products load, when a purchase finishes or when
 * the panel closes. The balance labels follow the money and gem managers' amount-changed events
 * while the panel is enabled.
 */
using System;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class UIShopManager : MonoInstance<UIShopManager> {
	public GameObject itemPanelPrefab;
	public Button closeButton;
	public Button coinTab;
	public Button gemTab;
	public Image coinListPanel;
	public Image gemListPanel;
	public Text moneyText;
	public Text gemText;

	/// <summary>
	/// These static no-op delegates let Open and Close invoke them without a null check. Listeners
	/// attach with +=.
	/// </summary>
	public static Action OnOpened = () => {};
	public static Action OnClosed = () => {};

	/// <summary>
	/// The tab names are cached in Start. SelectTab and OnClickTabButton identify tabs only by
	/// GameObject name, and the coin tab wins if both tabs share a name.
	/// </summary>
	string coinTabName;
	string gemTabName;

	/// <summary>
	/// This is a write-only setter that only renders the number as label text. The stored amount
	/// lives in the data manager.
	/// </summary>
	public long Money {
		set {
			moneyText.text = value.ToString ();
		}
	}

	public long Gem {
		set {
			gemText.text = value.ToString ();
		}
	}

	void OnEnable () {
		MoneyDataManager.Instance.AmountChanged += OnMoneyAmountChanged;
		GemDataManager.Instance.AmountChanged += OnGemAmountChanged;
	}

	/// <summary>
	/// HasInstance is checked first, so unsubscribing does not ask for a manager that has no
	/// instance.
	/// </summary>
	void OnDisable () {
		if (MoneyDataManager.HasInstance) {
			MoneyDataManager.Instance.AmountChanged -= OnMoneyAmountChanged;
		}

		if (GemDataManager.HasInstance) {
			GemDataManager.Instance.AmountChanged -= OnGemAmountChanged;
		}
	}

	void Awake () {
		base.Awake ();
	}

	/// <summary>
	/// isLoaded makes Init and the indicator run only on the first Open with a connection. While
	/// offline it stays false, so a later Open tries again.
	/// </summary>
	bool isLoaded = false;
	bool isOpened = false;
	public bool IsOpened{
		get {
			return isOpened;
		}
	}

	/// <summary>
	/// With no connection, an alert is shown, but the panel still opens and raises OnOpened.
	/// </summary>
	public void Open () {
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			UIAlertManager.Instance.__("NO_INTERNET_CONNECTION");
		} else {
			if (!isLoaded) {
				Handheld.SetActivityIndicatorStyle (AndroidActivityIndicatorStyle.Small);
				Handheld.StartActivityIndicator ();
				InAppPurchaseHelper.Init ();
				isLoaded = true;
			}
		}

		// setup for callback
		isOpened = true;
		OnOpened ();

		// active this
		gameObject.SetActive (true);
	}

	/// <summary>
	/// The indicator is stopped in case a product load or purchase is still pending. The flag is
	/// cleared before OnClosed, so listeners see IsOpened as false.
	/// </summary>
	public void Close () {
		// cancel
		Handheld.StopActivityIndicator ();

		// setup for callback
		isOpened = false;
		OnClosed ();

		// deactive this
		gameObject.SetActive (false);
	}

	void OnDestroy () {
		InAppPurchaseHelper.OnProductsLoaded -= OnProductsLoaded;
		InAppPurchaseHelper.OnProductPurchased -= OnProductPurchased;
	}

	void Start () {
		InAppPurchaseHelper.OnProductsLoaded += OnProductsLoaded;
		InAppPurchaseHelper.OnProductPurchased += OnProductPurchased;

		// save coninTab game object and gemTab game object name
		coinTabName = coinTab.name;
		gemTabName = gemTab.name;

		// set UI default
		Money = MoneyDataManager.Instance.Amount;
		Gem = GemDataManager.Instance.Amount;

		// Clears any children already placed under both list panels before the coin list is built.
		RemoveAllItems ();
		// money items can adds immediately.
		LoadMoneyProducts ();

		// set initial tab
		SelectTab (gemTab.name);

		// close
		Close ();
	}

	void Update () {
	}

	// button on HUD
	public void OnClickOpenButton () {
		Open ();
		AudioManager.Instance.Play ("Click");
	}

	public void OnClickCancelButton () {
		Close ();
		AudioManager.Instance.Play ("Click");
	}

	/// <summary>
	/// DisableAll first resets both tabs and hides both lists. The chosen tab's button is then made
	/// non-interactable to mark it as current. A name that matches neither tab leaves both lists
	/// hidden.
	/// </summary>
	void SelectTab (string tabName) {
		DisableAll ();

		if (tabName == coinTabName) {
			coinTab.interactable = false;
			coinListPanel.gameObject.SetActive (true);
		} else if (tabName == gemTabName) {
			gemTab.interactable = false;
			gemListPanel.gameObject.SetActive (true);
		} 
	}

	public void OnClickTabButton () {
		// Both tab buttons share this handler. The EventSystem's current selection tells which one
		// was pressed.
		GameObject selected = 
			EventSystem.current.currentSelectedGameObject;

		if (selected.name == coinTabName || selected.name == gemTabName) {
			SelectTab (selected.name);
			AudioManager.Instance.Play ("Select");
		}
	}

	public void DisableAll () {
		
		// enable tab buttons
		Button[] buttons = { coinTab, gemTab };
		foreach (var b in buttons) {
			b.interactable = true;
		}

		// hide all list panels
		Image[] panels = { coinListPanel, gemListPanel };
		foreach (var p in panels) {
			p.gameObject.SetActive (false);
		}
	}

	public void OnMoneyAmountChanged (long value) {
		Money = value;
	}

	public void OnGemAmountChanged (long value) {
		Gem = value;
	}

	/// <summary>
	/// Coin prices are in gems and come from local config, so this list needs no store response.
	/// </summary>
	void LoadMoneyProducts () {
		// remove all coin item
		RemoveCoinItems ();

		// add coin items
		foreach (InAppPurchaseConfig.ProductMoney item in InAppPurchaseConfig.ProductMoneyList) {
			AddMoneyItem (item.amount, item.price, item.productText);
		}
	}

	/// <summary>
	/// For each configured gold product, this finds the store product with the same sku. Configured
	/// products the store did not return get no item. The label uses the store's formatted price
	/// string, and the numeric amount and currency code are recorded on the config entry.
	/// </summary>
	void OnProductsLoaded (List<InAppPurchaseProductInfo> products) {
		
		// remove all gem item
		RemoveGemItems ();

		// add gem items
		foreach (InAppPurchaseConfig.ProductGold item in InAppPurchaseConfig.ProductGoldList) {
			InAppPurchaseConfig.ProductGold pi = item;

			var info = (from p in products
			              where p.sku == pi.productIdentifier
			              select p).FirstOrDefault ();

			if (info != null) {
				
				pi.priceAmount = info.priceAmount;
				pi.currencyCode = info.currencyCode;
				
				string descriptionText = info.price;

				AddGoldItem (
					pi.amount, 
					descriptionText,  
					info.sku,
					pi.productText);
			}
		}

		// cancel activity indicator
		Handheld.StopActivityIndicator ();
	}

	/// <summary>
	/// On success, the config entry is found by sku, the gems are granted, and the sku is consumed
	/// so that the consumable can be bought again. The purchase is then reported to the sales
	/// history and the analytics tracker. A failure only shows an alert, and the indicator is
	/// stopped in both cases.
	/// </summary>
	void OnProductPurchased (InAppPurchaseResult result) {

		if (result.isSuccess) {
			InAppPurchaseConfig.ProductGold targetProduct = InAppPurchaseConfig.FindProductGoldBySKU (result.sku);
			
			int itemAmount = targetProduct.amount;
			
			AcquireGem (itemAmount);

			// consume
			AndroidInAppPurchaseManager.instance.consume(result.sku);

			// For example, an amount of 100 gives the item name "Gold 100".
			string contentName = "Gold " + itemAmount.ToString ();
			
			// register history
			RegisterSalesHistory (result);

			// tracking by GA
			GoogleAnalyticsTracker.LogItem (
				result.transactionId,    // Order ID: ProductID and Data/Time
				contentName,    // Item Name: a content name
				result.sku,       // SKU/Code: ProductID
				"Gold",  // Item Category
				targetProduct.priceAmount,  // Item Price
				1,            // Item Quantity
				targetProduct.currencyCode); // Currency Code

			GoogleAnalyticsTracker.LogEvent (
				"Purchase",
				"Gold",
				contentName, 
				1);
		} else {
			UIAlertManager.Instance.__("FAILED_TO_PURCHASE");
		}

		Handheld.StopActivityIndicator ();
	}
	
	/// <summary>
	/// Clicking checks the gem balance and asks for confirmation before spending gems. For an item
	/// with amount 1000 and price 10, confirming calls Consume(10) on the gem manager and then
	/// grants 1000 money. Cancelling does nothing.
	/// </summary>
	void AddMoneyItem (int amount, int price, string text) {
		GameObject itemObj = GameObject.Instantiate (itemPanelPrefab) as GameObject;
		UIShopItem shopItem = itemObj.GetComponent<UIShopItem> ();

		// set values
		shopItem.productTextLabel.text = text;
		shopItem.ProductType = UIShopItem.ShopItemProductType.MONEY;
		shopItem.Amount = amount;
		shopItem.Price = price.ToString ();
 		
		shopItem.OnItemClicked += (UIShopItem item) => {
			// consume gem
			if (GemDataManager.Instance.Has(price)) {
				UIAlertManager.Instance.Create(
					LocalizationHelper.Format("CONFIRM_TO_BUY", shopItem.Amount), 
					() => {
						GemDataManager.Instance.Consume(price);
						AcquireMoney(amount);

						string contentName = "Money " + amount.ToString ();

						// tracking by GA
						GoogleAnalyticsTracker.LogEvent (
							"Purchase",
							"Money",
							contentName, 
							1);
					}, 
					() => {
						// none
					});
			} else {
				UIAlertManager.Instance.__("NO_GOLD");
			}
		};

		// With false, the item keeps the prefab's local layout under the list panel instead of
		// keeping its world position.
		itemObj.transform.SetParent (coinListPanel.transform, false);	
	}

	/// <summary>
	/// Clicking a gem item starts the indicator and then requests the store purchase for the item's
	/// sku. The result comes back through OnProductPurchased.
	/// </summary>
	void AddGoldItem (int amount, string price, string sku, string text) {
		GameObject itemObj = GameObject.Instantiate (itemPanelPrefab) as GameObject;
		UIShopItem shopItem = itemObj.GetComponent<UIShopItem> ();

		// set values
		shopItem.productTextLabel.text = text;
		shopItem.ProductType = UIShopItem.ShopItemProductType.GEM;
		shopItem.Sku = sku;
		shopItem.Amount = amount;
		shopItem.Price = price;

		// callback that clicked item.
		shopItem.OnItemClicked += (UIShopItem item) => {
			// show version check progress animation
			Handheld.StartActivityIndicator ();

			AudioManager.Instance.Play ("Click");

			// detecting crack
			if (Dordevo.CrackDetection.IsCracked ()) {
				GoogleAnalyticsTracker.LogEvent (
					"Cracked", 
					"PurchaseFailed", 
					item.Sku, 0);

				UIAlertManager.Instance.__("INVALID_PURCHASE");

			} else {
				InAppPurchaseHelper.Buy (item.Sku);
			}
		};

		itemObj.transform.SetParent (gemListPanel.transform, false);
	}

	/// <summary>
	/// Destroy takes effect at the end of the frame, so iterating the panel's children while
	/// destroying them visits every child.
	/// </summary>
	void RemoveItems(Transform panel) {
		// remove items which added to list panel
		foreach (Transform item in panel) {
			Destroy (item.gameObject);
		}
	}

	void RemoveCoinItems () {
		RemoveItems (coinListPanel.transform);
	}

	void RemoveGemItems () {
		RemoveItems (gemListPanel.transform);
	}

	void RemoveAllItems () {
		// remove coin items
		RemoveCoinItems ();
		// remove gem items
		RemoveGemItems ();
	}

	/// <summary>
	/// Adds the amount through the money manager and then confirms it with an alert and a success
	/// sound. AcquireGem below does the same for gems.
	/// </summary>
	void AcquireMoney (int value) {
		MoneyDataManager.Instance.Purchase (value);

		UIAlertManager.Instance.Create (
			LocalizationHelper.Format("BOUGHT_MONEY", value));

		AudioManager.Instance.Play ("Success");	
	}

	void AcquireGem (int value) {
		GemDataManager.Instance.Purchase (value);

		UIAlertManager.Instance.Create (
			LocalizationHelper.Format("BOUGHT_GOLD", value));

		AudioManager.Instance.Play ("Success");	
	}

	/// <summary>
	/// Posts the transaction id, app id, sku, device guid, receipt, version, platform and sandbox
	/// flag to a sales-history endpoint. The platform is empty on runtimes other than Android and
	/// iOS, the sandbox flag is sent as "0" or "1", and the response is ignored.
	/// </summary>
	void RegisterSalesHistory (InAppPurchaseResult iapResult) {
		string url = "https://platform.example/auth/iap/saleshistory/register";

		string platform = string.Empty;
		if (Application.platform == RuntimePlatform.Android) {
			platform = "android";
		} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			platform = "ios";
		}

		string sandbox = "0";
		if (iapResult.sandbox) {
			sandbox = "1";
		}

		Dictionary<string, string> param = new Dictionary<string, string> {
			{"transactionId", iapResult.transactionId},
			{"appId", CurrentBundleVersion.bundleIdentifier},
			{"productId", iapResult.sku},
			{"udid", PreviewLabs.PlayerPrefs.GetGuid()},
			{"receipt", iapResult.receipt},
			{"version", CurrentBundleVersion.version},
			{"platform", platform},
			{"sandbox", sandbox}
		};

		string keyId = "YOUR_KEY_ID";
		string keySecret = "YOUR_KEY_SECRET";
		WWWManager.Instance.RequestPost (url, param, keyId, keySecret, (WWW www) => {
		});
	}
}
