// Stand-in for Unity IAP's store (UnityPurchasing, ConfigurationBuilder, IStoreListener, IStoreController): a Google Play store that answers unpaid; only a test's own call makes it pay.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

	public interface IExtensionProvider
	{
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
		public Product purchasedProduct { get; }
	}

	public class ProductCollection
	{
		internal readonly Dictionary<string, Product> m_Products = new Dictionary<string, Product>();
		public Product WithID(string id) { Product p; return m_Products.TryGetValue(id, out p) ? p : null; }
	}

	public class StandardPurchasingModule
	{
		static bool s_PayNext;

		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }

		/// For tests only: the next purchase is paid (it completes with a receipt) instead of declined.
		public static void PayNextPurchaseForTest() { s_PayNext = true; }

		internal static bool TakePayment()
		{
			bool paid = s_PayNext;
			s_PayNext = false;
			return paid;
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<string> m_Ids = new List<string>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			m_Ids.Add(id);
			return this;
		}
	}

	public static class UnityPurchasing
	{
		// Initialises at once: every product is available, priced as the store lists it.
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Store store = new Store(listener);
			foreach (string id in builder.m_Ids)
				store.products.m_Products[id] = new Product(id, Store.Listing(id));
			listener.OnInitialized(store, store);
		}
	}

	class Store : IStoreController, IExtensionProvider
	{
		readonly IStoreListener m_Listener;

		public Store(IStoreListener listener) { m_Listener = listener; }

		public ProductCollection products { get; } = new ProductCollection();

		// The store's price of a product: the package table's price for a package, else Unity's fake store price.
		internal static ProductMetadata Listing(string id)
		{
			string price = "$0.01";
			TextAsset table = Resources.Load<TextAsset>("Data/item_packages");
			if (table != null)
				foreach (JSONObject row in new JSONObject(table.text)["item_packages"].list)
					if (row["package"].str == id)
						price = row["price"].str;
			return new ProductMetadata(price, id, id, "USD", decimal.Parse(price.TrimStart('$'), CultureInfo.InvariantCulture));
		}

		// Declined unless a test paid for it; a paid one completes with a Google Play receipt (Store, TransactionID, Payload {json, signature}).
		public void InitiatePurchase(Product product)
		{
			if (!StandardPurchasingModule.TakePayment())
			{
				Debug.Log("Purchase declined (unpaid): " + product.id);
				m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				return;
			}
			string orderId = "GPA." + Guid.NewGuid().ToString("N");
			string json = JsonSerializer.Serialize(new Dictionary<string, object> { { "orderId", orderId }, { "packageName", Application.identifier },
				{ "productId", product.id }, { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }, { "purchaseState", 0 }, { "purchaseToken", Guid.NewGuid().ToString("N") } });
			string payload = JsonSerializer.Serialize(new Dictionary<string, string> { { "json", json }, { "signature", Convert.ToBase64String(Guid.NewGuid().ToByteArray()) } });
			product.receipt = JsonSerializer.Serialize(new Dictionary<string, string> { { "Store", "GooglePlay" }, { "TransactionID", orderId }, { "Payload", payload } });
			m_Listener.ProcessPurchase(new PurchaseEventArgs(product));
		}

		public void ConfirmPendingPurchase(Product product)
		{
			Debug.Log("Purchase confirmed: " + product.id);
		}
	}
}
