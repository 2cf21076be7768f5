/*
 * Builds the upgrades menu with one item per game upgrade, placed in the paid list for purchase
 * items and in the free list otherwise. At start it registers handlers for app store events and
 * queries the store. Each handler hides or shows the loading indicator and may refresh every item.
 * The listing event attaches store SKU details to matching upgrades, so paid items show the store
 * price instead of the cents fallback, and open shows one tab and refreshes all items.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class UpgradesMenu : MonoBehaviour {

	public GameObject listFreeOptions;
	public GameObject listPaidOptions;
	public GameObject tabContentFree;
	public GameObject tabContentPaid;
	public GameObject loadingIndicator;
	public Button tabFreeOptions;
	public Button tabPaidOptions;

	public GameObject upgradeItemPrefab;
	
	public Color colorTabInactive;
	public Color colorTabActive;
	
	private List<UpgradeMenuItem> upgradeMenuItems = new List<UpgradeMenuItem>();

	public event Action<UpgradesMenu> onClose;

	void Start () {
		loadingIndicator.SetActive(false);
		loadOptions();
		initializeStoreFront();
	}

	private void initializeStoreFront() {
		// Each string names a handler method below, so renames must be kept in step. The listeners
		// are added before queryStore so that the listing reply has a handler.
		EventManager.getInstance().addEventListener(AppStore.AppStoreEvent.EVENT_STORE_NOT_SUPPORTED, this.gameObject, "OnStoreNotSupported"); 
		EventManager.getInstance().addEventListener(AppStore.AppStoreEvent.EVENT_ITEM_PURCHASED, this.gameObject, "OnStoreItemPurchased"); 
		EventManager.getInstance().addEventListener(AppStore.AppStoreEvent.EVENT_STORE_LISTING, this.gameObject, "OnStoreListingUpdated"); 
		EventManager.getInstance().addEventListener(AppStore.AppStoreEvent.EVENT_STORE_TRANSACTION_STARTED, this.gameObject, "OnStoreTransactionStarted"); 
		EventManager.getInstance().addEventListener(AppStore.AppStoreEvent.EVENT_STORE_TRANSACTION_FAILED, this.gameObject, "OnStoreTransactionFailed"); 

		AppStore.getInstance().queryStore();
	}

	void Update () {
	
	}

	/// <summary>
	/// A value of 0 shows the free tab and 1 the paid tab; any other value shows neither and gives
	/// both tab buttons the inactive color.
	/// </summary>
	public void open(int options = 0) {
		place();

		this.gameObject.SetActive(true);
		tabContentFree.SetActive(0 == options);
		tabContentPaid.SetActive(1 == options);

		tabFreeOptions.image.color = (options == 0) ? colorTabActive : colorTabInactive;
		tabPaidOptions.image.color = (options == 1) ? colorTabActive : colorTabInactive;
		refreshOptions();
	}

	private void place() {
		// Re-parenting to the same parent moves the menu to the last sibling, so it draws above
		// the others. Zero offsets then stretch it to its anchors.
		var parent = this.gameObject.transform.parent;
		this.gameObject.transform.parent = null;
		this.transform.SetParent(parent);
		this.transform.localPosition = Vector3.zero;
		this.transform.localScale = Vector3.one;
		this.GetComponent<RectTransform>().offsetMin = Vector2.zero;
		this.GetComponent<RectTransform>().offsetMax = Vector2.zero;
	}
	
	public void close() {
		this.gameObject.SetActive(false);
		if (onClose != null)
			onClose(this);
	}

	private void loadOptions() {
		foreach(Game.UpgradeData upgradeData in Game.get().upgrades) {
			var item = _addOptionItem(upgradeData.isPurchaseItem ? listPaidOptions : listFreeOptions);
			item.data = upgradeData;
			item.refresh();
			upgradeMenuItems.Add(item);
		}
	}

	private UpgradeMenuItem _addOptionItem(GameObject list) {
		// SetParent keeps the world scale, so the local scale is reset to one under the list.
		var instance = Instantiate(upgradeItemPrefab) as GameObject;
		instance.transform.SetParent(list.transform);
		instance.transform.localScale = Vector3.one;
		instance.SetActive(true);
		return instance.GetComponent<UpgradeMenuItem>();
	}

	public void restorePurchases() {
		Debug.Log("Trying to restore purchases...");
		AppStore.getInstance().restorePurchases();
	}

	private void refreshOptions() {
		foreach(var item in upgradeMenuItems) {
			item.refresh();
		}
	}

	public void OnStoreNotSupported(AppStore.AppStoreEvent evt) { 
		Game.get().showHint(__.l("MSG_STORE_BILLING_NOT_SUPPORTED"), 5f);
		loadingIndicator.SetActive(false);
	}

	public void OnStoreTransactionStarted(AppStore.AppStoreEvent evt) {
		// The hint appears only for purchase and restore actions, but the indicator shows for any
		// transaction.
		if ("PURCHASE_ITEM" == evt.actionName || "RESTORE_INVENTORY" == evt.actionName)
			Game.get().showHint(__.l("MSG_STORE_TRANSACTION_STARTED"), 5f);
		loadingIndicator.SetActive(true);
	}

	public void OnStoreTransactionFailed(AppStore.AppStoreEvent evt) { 
		Game.get().showHint(__.l("MSG_STORE_TRANSACTION_FAILED"), 3f);
		loadingIndicator.SetActive(false);
	}
	
	public void OnStoreItemPurchased(AppStore.AppStoreEvent evt) { 
		AppStore.IAPurchase purchase = AppStore.IAPurchase.purchaseFromSKU(evt.itemSKU);
		if (null != purchase) {
			// The purchase id is cast to an Items value, and the bought hint is skipped when the
			// inventory already holds that item.
			bool itemAlreadyPurchased = Game.get().player.inventory.hasItem((Items)purchase.id);
			if (!itemAlreadyPurchased) {
				Game.get().showHint(__.l("MSG_UPGRADE_BOUGHT"), 3f);
			}
			refreshOptions();
		}
		loadingIndicator.SetActive(false);
	}
		
	public void OnStoreListingUpdated(AppStore.AppStoreEvent evt) { 
		if (evt.arguments.ContainsKey("products")) {
			List<OnePF.SkuDetails> products = (List<OnePF.SkuDetails>)evt.arguments["products"];
			if (products != null) {
				foreach (OnePF.SkuDetails productDetails in products) {
					foreach (Game.UpgradeData upgradeData in Game.get().upgrades) {
						// Store SKUs are upper-cased before being compared with the itemSKU name,
						// so "sku_adfree" would match SKU_ADFREE; every matching upgrade gets the
						// details.
						if (upgradeData.isPurchaseItem && productDetails.Sku.ToUpperInvariant() == upgradeData.itemSKU.ToString()) {
							upgradeData.skuItemDetails = productDetails;
						}
					}
				}
			}
			refreshOptions();
		}
		loadingIndicator.SetActive(false);
	}
}
