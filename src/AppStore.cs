/*
 * Wraps OpenIAB in-app billing in one Unity component and turns the library's callbacks into
 * AppStoreEvent dispatches through EventManager. Callers get the component from getInstance and
 * call init once, which subscribes the handlers and configures the library. They then use
 * purchaseItem, queryStore, checkPurchases or restorePurchases, each of which passes
 * hasStoreCapabilities and dispatches a transaction-started event. The asynchronous results arrive
 * in the On* handlers, which update the billing flags and dispatch purchased, listing, succeeded
 * or failed events. IAPurchase keeps a static registry of upper-cased SKUs, each mapped to the
 * same id in every store.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class AppStore : MonoBehaviour
{
	[TextArea]
	public string
		KEY_GOOGLEPLAY;

	private static OpenIABEventManager _eventManager;
	/// <summary>
	/// Set in purchaseItem before the request and cleared by the purchase-failed and consume
	/// callbacks, and by the purchase-succeeded callback once its payload check passes.
	/// </summary>
	private bool _processingPayment;
	/// <summary>
	/// Starts true, so requests on a device are attempted before the library reports billing
	/// support; OnBillingSupported and OnBillingNotSupported overwrite it.
	/// </summary>
	private bool _billingSupported = true;
	private string _billingSupportError = string.Empty;


	public class IAPurchase
	{
		public readonly string sku;
		public readonly int id;
		
		/// <summary>
		/// Keyed by upper-cased SKU and shared by all instances; registering the same SKU again
		/// replaces the earlier entry.
		/// </summary>
		private static Hashtable map = new Hashtable();

		private IAPurchase (string aSku, int aId = -1)
		{
			sku = aSku;
			id = aId;
			
			
			// Removing an existing key first is needed because Hashtable.Add throws on a duplicate
			// key.
			if(map[aSku] != null) 
				map.Remove(aSku);

			map.Add(aSku, this);

			// Every registration also maps the SKU to itself in each store, so the store-side
			// product id equals the SKU.
			AppStore.mapItemToStores(aSku);
		}
		
		public override string ToString () {
			return sku;
		}
		
		
		public static AppStore.IAPurchase purchaseFromSKU(string aSku) {
			// Upper-casing lets "coins" find an item registered as "Coins" (stored as "COINS"); an
			// unregistered SKU returns null.
			aSku = aSku.ToUpperInvariant();
			
			if (map[aSku] != null) return map[aSku] as AppStore.IAPurchase;
			
			return null;
		}
		
		public static AppStore.IAPurchase registerPurchaseWithSKU(string aSku, int aId = -1) {
			aSku = aSku.ToUpperInvariant();
		
			// The constructor is private, so this is the only way to register, and it keeps keys
			// upper-cased; id defaults to -1.
			return new AppStore.IAPurchase(aSku, aId);
		}
		


	}
	
	//events
	public  class AppStoreEvent : CustomEvent{
		
		public static string EVENT_ITEM_PURCHASED 				= "event_item_purchased";
		public static string EVENT_STORE_LISTING 				= "event_store_listing";
		public static string EVENT_STORE_SUPPORTED 				= "store_supported";
		public static string EVENT_STORE_NOT_SUPPORTED 			= "store_notsupported";
		public static string EVENT_STORE_TRANSACTION_STARTED 	= "store_transaction_started";
		public static string EVENT_STORE_TRANSACTION_SUCCEEDED 	= "store_transaction_succeeded";
		public static string EVENT_STORE_TRANSACTION_FAILED 	= "store_transaction_failed";
		
		/// <summary>
		/// itemSKU is filled only for purchased events; actionName only for transaction-started
		/// events, where it names the request.
		/// </summary>
		public  string itemSKU;
		public  string actionName;
		
		public AppStoreEvent(string eventType=""):base(eventType){
			
		}
		
	}
	
	
	protected static void mapItemToStores(string itemSku)
	{
		// The same SKU is passed as both the app-side and the store-side id for the Android, iOS
		// and WP8 store constants.
		OnePF.OpenIAB.mapSku(itemSku, OnePF.OpenIAB_Android.STORE_GOOGLE, itemSku);
		OnePF.OpenIAB.mapSku(itemSku, OnePF.OpenIAB_Android.STORE_AMAZON, itemSku);
		OnePF.OpenIAB.mapSku(itemSku, OnePF.OpenIAB_iOS.STORE, itemSku);
		OnePF.OpenIAB.mapSku(itemSku, OnePF.OpenIAB_WP8.STORE, itemSku);
	}
	
	
	// --- Singleton :
	private static AppStore instance = null;
	
	
	//@functions 
	private IEnumerator delayAction(Action action, float delay) {
		yield return new WaitForSeconds(delay);
		// A null action is skipped, so the coroutine then only waits.
		if (action != null) action();		
	}
	
	/// <summary>
	/// Lazily creates a GameObject holding the component; Awake also assigns instance, so a
	/// component already in the scene becomes the instance.
	/// </summary>
	public static AppStore getInstance(){
		
		if (instance == null){
			var go = new GameObject("AppStore");
			
			instance = (AppStore)go.AddComponent(typeof(AppStore));
		}
		
		return instance;
	}
	
	// will trigger the change event
	private void notifyAboutPurchase (string SKU){
		
		// Raised on purchase success and for every verified purchase in an inventory result, so
		// listeners may receive the same SKU on each query.
		AppStoreEvent ev = new AppStoreEvent (AppStoreEvent.EVENT_ITEM_PURCHASED);
		ev.itemSKU = SKU;
		EventManager.getInstance().dispatchEvent(ev);
	}
	
	private void notifyAboutAvailableProducts( List<OnePF.SkuDetails> products ){
			AppStoreEvent ev = new AppStoreEvent (AppStoreEvent.EVENT_STORE_LISTING);
			// Listeners read the SkuDetails list from the event's arguments under the key
			// "products".
			ev.arguments["products"] = products;
			EventManager.getInstance().dispatchEvent(ev);
	}
	
	private void notifyAbout (string customEventName, string actionName = "" ){
		AppStoreEvent ev = new AppStoreEvent (customEventName);
		ev.actionName = actionName;
		EventManager.getInstance().dispatchEvent(ev);
	}

	public void purchaseItem (string itemSKU){
		itemSKU = itemSKU.ToLowerInvariant();
		
		if(hasStoreCapabilities ()){
			_processingPayment = true;
			OnePF.OpenIAB.purchaseProduct(itemSKU, string.Empty);
			
			// Dispatched as soon as the request is issued; the outcome arrives later in
			// OnPurchaseSucceded or OnPurchaseFailed.
			notifyAbout(AppStoreEvent.EVENT_STORE_TRANSACTION_STARTED, "PURCHASE_ITEM");
		}
	}

	public void fakePurchase(string SKU)
	{
	}
	
	public  bool hasStoreCapabilities () {
		
		// In the editor this is always false; on a device it is the last value reported by the
		// library.
		bool canMakePayments = (Application.isEditor) ? false : _billingSupported;
		
		// Every negative check dispatches not-supported, so a blocked request produces that event
		// instead of a started one.
		if(!canMakePayments){
			notifyAbout(AppStoreEvent.EVENT_STORE_NOT_SUPPORTED);
		}

		return canMakePayments;
	}
	
	public string getBillingSupportError () {
		return _billingSupportError;		
	}

	public void queryStore () {
		if (hasStoreCapabilities ()) {
			OnePF.OpenIAB.queryInventory ();
			notifyAbout (AppStoreEvent.EVENT_STORE_TRANSACTION_STARTED, "QUERY_INVENTORY");
		}
	}
	
	public void checkPurchases () {
		if(hasStoreCapabilities ()){
			OnePF.OpenIAB.queryInventory();
			notifyAbout(AppStoreEvent.EVENT_STORE_TRANSACTION_STARTED, "QUERY_INVENTORY");
		}
	}

	public void restorePurchases() {
		if(hasStoreCapabilities ()){
			OnePF.OpenIAB.restoreTransactions();
			notifyAbout(AppStoreEvent.EVENT_STORE_TRANSACTION_STARTED, "RESTORE_INVENTORY");
		}
	}

	/// <summary>
	/// Goes straight to the library without hasStoreCapabilities, so no not-supported event can
	/// come from here.
	/// </summary>
	public void checkPurchasesForItems(string[] items) {
		OnePF.OpenIAB.queryInventory(items);
		notifyAbout(AppStoreEvent.EVENT_STORE_TRANSACTION_STARTED, "QUERY_INVENTORY");
	}



	void Awake(){
		instance = this;
		
		Debug.Log ("Setup App Store Integration...");
	}
	
	void Start () {

    }

	public void init()
	{
		// Handlers must be subscribed before OnePF.OpenIAB.init so the billing-supported or
		// not-supported callback it triggers is caught.
		registerEvents();

		// Create options and set key
		OnePF.Options options = new OnePF.Options();
		options.storeSearchStrategy = OnePF.SearchStrategy.INSTALLER_THEN_BEST_FIT;
		options.verifyMode = OnePF.OptionsVerifyMode.VERIFY_EVERYTHING;
		// Inventory is not checked during setup; owned items are reported only after an explicit
		// query or a restore.
		options.checkInventory = false;
		options.availableStoreNames = new string[]{OnePF.OpenIAB_Android.STORE_GOOGLE };

		// The key comes from the serialized KEY_GOOGLEPLAY field set in the inspector.
		options.storeKeys = new Dictionary<string, string>{
			{ OnePF.OpenIAB_Android.STORE_GOOGLE, KEY_GOOGLEPLAY },
		};

		// Initialize
		OnePF.OpenIAB.init( options );
	}

	void Update () {
	
	}
	
	private void registerEvents(){
		
		// Each call creates another GameObject hosting OpenIABEventManager, which raises the
		// static events subscribed below.
		GameObject go = new GameObject ("AppStoreEventManager");
		
		go.AddComponent(typeof(OpenIABEventManager));
		
		OpenIABEventManager.billingSupportedEvent += OnBillingSupported;
		OpenIABEventManager.billingNotSupportedEvent += OnBillingNotSupported;
		OpenIABEventManager.queryInventorySucceededEvent += OnQueryInventorySucceeded;
		OpenIABEventManager.queryInventoryFailedEvent += OnQueryInventoryFailed;
		OpenIABEventManager.purchaseSucceededEvent += OnPurchaseSucceded;
		OpenIABEventManager.purchaseFailedEvent += OnPurchaseFailed;
		OpenIABEventManager.consumePurchaseSucceededEvent += OnConsumePurchaseSucceeded;
		OpenIABEventManager.consumePurchaseFailedEvent += OnConsumePurchaseFailed;
		OpenIABEventManager.transactionRestoredEvent += OnTransactionRestored;
		OpenIABEventManager.restoreSucceededEvent += OnRestoreSucceeded;
		OpenIABEventManager.restoreFailedEvent += OnRestoreFailed;
	}
	
	private void removeEvents(){
		
		if (_eventManager)
			Destroy (_eventManager);
		
		OpenIABEventManager.billingSupportedEvent -= OnBillingSupported;
		OpenIABEventManager.billingNotSupportedEvent -= OnBillingNotSupported;
		OpenIABEventManager.queryInventorySucceededEvent -= OnQueryInventorySucceeded;
		OpenIABEventManager.queryInventoryFailedEvent -= OnQueryInventoryFailed;
		OpenIABEventManager.purchaseSucceededEvent -= OnPurchaseSucceded;
		OpenIABEventManager.purchaseFailedEvent -= OnPurchaseFailed;
		OpenIABEventManager.consumePurchaseSucceededEvent -= OnConsumePurchaseSucceeded;
		OpenIABEventManager.consumePurchaseFailedEvent -= OnConsumePurchaseFailed;
		OpenIABEventManager.transactionRestoredEvent -= OnTransactionRestored;
		OpenIABEventManager.restoreSucceededEvent -= OnRestoreSucceeded;
		OpenIABEventManager.restoreFailedEvent -= OnRestoreFailed;
	}
	
	/// <summary>
	/// Unsubscribing matters because the events are static and would otherwise still call handlers
	/// on a destroyed component.
	/// </summary>
	void OnDestroy() {
		
		removeEvents ();
		
	}
	
	private bool VerifyDeveloperPayload(string developerPayload) {
		
		return true;
	}
	
	private void OnBillingSupported(){
		_billingSupported = true;
		
		Debug.Log ("Billing is supported");
		
		notifyAbout(AppStoreEvent.EVENT_STORE_SUPPORTED);
		
	}
	private void OnBillingNotSupported(string error){
		
		_billingSupported = false;
		_billingSupportError = error;
		
		Debug.Log ("Billing not supported: "+error);
		
		notifyAbout(AppStoreEvent.EVENT_STORE_NOT_SUPPORTED);
	}
	
	private void OnQueryInventorySucceeded(OnePF.Inventory inventory){
		
		Debug.Log ("Query inventory succeeded: " + inventory);
		
		// The listing event goes out first, then one purchased event per non-null purchase whose
		// payload passes the check.
		notifyAboutAvailableProducts(inventory.GetAllAvailableSkus());
		
		var purchased_items = inventory.GetAllPurchases();
		
		foreach (OnePF.Purchase p in purchased_items){

			if( p != null && VerifyDeveloperPayload(p.DeveloperPayload)){
				
				notifyAboutPurchase(p.Sku);
			}
		}
	}

	private void OnQueryInventoryFailed(string error){
		Debug.Log ("Query inventory failed: " + error );
		
		notifyAbout(AppStoreEvent.EVENT_STORE_TRANSACTION_FAILED);
		
	}
	
	private void OnPurchaseSucceded(OnePF.Purchase purchase){
		
		Debug.Log ("Purchase succeded: "+ purchase.Sku +"; Payload: " + purchase.DeveloperPayload);
		
		// Returning here skips both the purchased event and clearing _processingPayment.
		if(!VerifyDeveloperPayload(purchase.DeveloperPayload)){
			return;
		}
		
		notifyAboutPurchase(purchase.Sku);
		
		_processingPayment = false;
	}
	private void OnPurchaseFailed (int errorCode, string error){
		
		Debug.Log ("Purchase failed: " + error);
		
		_processingPayment = false;
		
		notifyAbout(AppStoreEvent.EVENT_STORE_TRANSACTION_FAILED);
	}
	
	private void OnConsumePurchaseSucceeded (OnePF.Purchase purchase){
		
		Debug.Log ("Consume purchase succeded: " + purchase.ToString());
		_processingPayment = false;
		
		notifyAbout(AppStoreEvent.EVENT_STORE_TRANSACTION_SUCCEEDED);
	}
	
	private void OnConsumePurchaseFailed (string error){
		
		Debug.Log ("Consume purchase failed: " + error);
		
		_processingPayment = false;
		
		notifyAbout(AppStoreEvent.EVENT_STORE_TRANSACTION_FAILED);
	}
	
	private void OnTransactionRestored (string sku){
		
		Debug.Log ("Transaction restored: " + sku );
		
		// The restored SKU is only logged; the succeeded event carries no SKU.
		notifyAbout(AppStoreEvent.EVENT_STORE_TRANSACTION_SUCCEEDED);
	}
	private void OnRestoreSucceeded(){
		
		Debug.Log ("Transactions restored successfully");
		
		// A fresh inventory query delivers the owned purchases again through
		// OnQueryInventorySucceeded; no started event is dispatched for it.
		OnePF.OpenIAB.queryInventory();
		
	}
	private void OnRestoreFailed (string error){
		
		Debug.Log ("Transaction restore failed: " + error);
		
		notifyAbout(AppStoreEvent.EVENT_STORE_TRANSACTION_FAILED);
		
	}
}
