// Stand-in for the OpenIAB in-app billing plugin (namespace OnePF plus the global
// OpenIABEventManager). Billing is reported supported; the store lists no products, every
// purchase answers unpaid (purchaseFailedEvent), and inventory queries and restores report none.
// The billing service answers later, as messages to the event manager object: on its next Update.
using System;
using System.Collections.Generic;

namespace OnePF
{
	public enum SearchStrategy { INSTALLER_THEN_BEST_FIT }

	public enum OptionsVerifyMode { VERIFY_EVERYTHING }

	public class Options
	{
		public SearchStrategy storeSearchStrategy;
		public OptionsVerifyMode verifyMode;
		public bool checkInventory = true;
		public string[] availableStoreNames = new string[0];
		public Dictionary<string, string> storeKeys = new Dictionary<string, string>();
	}

	public static class OpenIAB_Android
	{
		public const string STORE_GOOGLE = "com.google.play";
		public const string STORE_AMAZON = "com.amazon.apps";
	}

	public static class OpenIAB_iOS { public const string STORE = "appstore"; }

	public static class OpenIAB_WP8 { public const string STORE = "wp8"; }

	public class SkuDetails
	{
		public string Sku;
		public string PriceValue;
		public string CurrencyCode;
	}

	public class Purchase
	{
		public string Sku;
		public string DeveloperPayload;

		public override string ToString() { return "Purchase " + Sku + " (payload: " + DeveloperPayload + ")"; }
	}

	public class Inventory
	{
		// The stand-in store lists no products and holds no purchases.
		public List<SkuDetails> GetAllAvailableSkus() { return new List<SkuDetails>(); }
		public List<Purchase> GetAllPurchases() { return new List<Purchase>(); }

		public override string ToString() { return "Inventory: no purchases"; }
	}

	public static class OpenIAB
	{
		public static void init(Options options)
		{
			OpenIABEventManager.answer(() => OpenIABEventManager.billingSupportedEvent?.Invoke());
		}

		// Every sku is sold under its own name here, so the mapping changes nothing.
		public static void mapSku(string sku, string storeName, string storeSku) { }

		public static void purchaseProduct(string sku, string developerPayload)
		{
			OpenIABEventManager.answer(() => OpenIABEventManager.purchaseFailedEvent?.Invoke(-1005, "Purchase of " + sku + " was not paid"));
		}

		public static void queryInventory()
		{
			OpenIABEventManager.answer(() => OpenIABEventManager.queryInventorySucceededEvent?.Invoke(new Inventory()));
		}

		public static void queryInventory(string[] inAppSkus) { queryInventory(); }

		public static void restoreTransactions()
		{
			OpenIABEventManager.answer(() => OpenIABEventManager.restoreSucceededEvent?.Invoke());
		}
	}
}

public class OpenIABEventManager : UnityEngine.MonoBehaviour
{
	public static Action billingSupportedEvent;
	public static Action<string> billingNotSupportedEvent;
	public static Action<OnePF.Inventory> queryInventorySucceededEvent;
	public static Action<string> queryInventoryFailedEvent;
	public static Action<OnePF.Purchase> purchaseSucceededEvent;
	public static Action<int, string> purchaseFailedEvent;
	public static Action<OnePF.Purchase> consumePurchaseSucceededEvent;
	public static Action<string> consumePurchaseFailedEvent;
	public static Action<string> transactionRestoredEvent;
	public static Action restoreSucceededEvent;
	public static Action<string> restoreFailedEvent;

	private static readonly Queue<Action> _answers = new Queue<Action>();

	internal static void answer(Action a) { _answers.Enqueue(a); }

	void Awake() { DontDestroyOnLoad(gameObject); _answers.Clear(); }

	void Update() { while (_answers.Count > 0) _answers.Dequeue()(); }
}
