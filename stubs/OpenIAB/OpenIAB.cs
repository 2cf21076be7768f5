// Stand-in for the OpenIAB in-app billing plugin (namespace OnePF plus the global
// OpenIABEventManager). Billing is reported supported; the store lists no products and every
// purchase answers unpaid (purchaseFailedEvent). Only test code may set OpenIAB.testPaid, which makes
// purchases succeed; paid purchases are then reported by queryInventory and restoreTransactions.
// The billing service answers later, as messages to the event manager object: on its next Update.
// Purchases belong to the device: a new save folder starts without them.
using System;
using System.Collections.Generic;
using System.Linq;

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
		private readonly List<Purchase> _purchases;

		public Inventory(List<Purchase> purchases) { _purchases = purchases; }

		// The stand-in store lists no products.
		public List<SkuDetails> GetAllAvailableSkus() { return new List<SkuDetails>(); }
		public List<Purchase> GetAllPurchases() { return new List<Purchase>(_purchases); }

		public override string ToString() { return "Inventory: purchases [" + string.Join(", ", _purchases.Select(p => p.Sku)) + "]"; }
	}

	public static class OpenIAB
	{
		/// <summary>Test code only: purchases succeed instead of answering unpaid.</summary>
		public static bool testPaid = false;

		private static readonly List<Purchase> _paid = new List<Purchase>();
		private static string _device;

		public static void init(Options options)
		{
			if (_device != UnityEngine.Application.persistentDataPath) { _device = UnityEngine.Application.persistentDataPath; _paid.Clear(); }
			OpenIABEventManager.answer(() => OpenIABEventManager.billingSupportedEvent?.Invoke());
		}

		// Every sku is sold under its own name here, so the mapping changes nothing.
		public static void mapSku(string sku, string storeName, string storeSku) { }

		public static void purchaseProduct(string sku, string developerPayload)
		{
			if (!testPaid) {
				OpenIABEventManager.answer(() => OpenIABEventManager.purchaseFailedEvent?.Invoke(-1005, "Purchase of " + sku + " was not paid"));
				return;
			}
			Purchase purchase = new Purchase { Sku = sku, DeveloperPayload = developerPayload };
			_paid.Add(purchase);
			OpenIABEventManager.answer(() => OpenIABEventManager.purchaseSucceededEvent?.Invoke(purchase));
		}

		public static void queryInventory()
		{
			Inventory inventory = new Inventory(new List<Purchase>(_paid));
			OpenIABEventManager.answer(() => OpenIABEventManager.queryInventorySucceededEvent?.Invoke(inventory));
		}

		public static void queryInventory(string[] inAppSkus)
		{
			List<Purchase> owned = _paid.Where(p => inAppSkus.Any(s => string.Equals(s, p.Sku, StringComparison.OrdinalIgnoreCase))).ToList();
			OpenIABEventManager.answer(() => OpenIABEventManager.queryInventorySucceededEvent?.Invoke(new Inventory(owned)));
		}

		public static void restoreTransactions()
		{
			List<Purchase> paid = new List<Purchase>(_paid);
			OpenIABEventManager.answer(() => {
				foreach (Purchase p in paid)
					OpenIABEventManager.transactionRestoredEvent?.Invoke(p.Sku);
				OpenIABEventManager.restoreSucceededEvent?.Invoke();
			});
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
