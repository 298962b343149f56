// Stands in for UnityEngine.Purchasing (Unity IAP): a store that knows the products asked for and answers every purchase unpaid.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum InitializationFailureReason { PurchasingUnavailable }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

	public interface IPurchasingModule { }
	public interface IStoreExtension { }
	public interface IStoreConfiguration { }

	public interface IGooglePlayConfiguration : IStoreConfiguration
	{
		void SetPublicKey(string key);
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
		void RegisterPurchaseDeferredListener(Action<Product> callback);
	}

	public static class AppleAppStore { public const string Name = "AppleAppStore"; }
	public static class GooglePlay { public const string Name = "GooglePlay"; }

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		readonly Dictionary<string, string> m_ids = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (string s in stores)
				m_ids[s] = id;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return m_ids.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return m_ids.GetEnumerator(); }
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		public string storeSpecificId { get; private set; }

		internal ProductDefinition(string id, string storeSpecificId) { this.id = id; this.storeSpecificId = storeSpecificId; }
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; internal set; }
		public string localizedTitle { get; internal set; }
		public string localizedDescription { get; internal set; }
		public string isoCurrencyCode { get; internal set; }
		public decimal localizedPrice { get; internal set; }
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		public ProductMetadata metadata { get; internal set; }
		public bool availableToPurchase { get; internal set; }
		public string transactionID { get; internal set; }
		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		internal readonly List<Product> m_products = new List<Product>();

		public Product WithID(string id) { return m_products.Find(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; internal set; }
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();
		readonly StandInStore.Config m_config = new StandInStore.Config();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

		public T Configure<T>() where T : IStoreConfiguration { return (T)(object)m_config; }

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			// The store-specific id is the Google Play entry whenever one is given, on any
			// platform, whereas Unity IAP takes the entry of the store in use.
			string specific = id;
			foreach (KeyValuePair<string, string> p in storeIDs)
				if (p.Key == GooglePlay.Name)
					specific = p.Value;
			m_products.Add(new ProductDefinition(id, specific));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			StandInStore store = new StandInStore(listener, builder.m_products);
			Engine.Later(() => listener.OnInitialized(store, store));
		}
	}

	// The store: no payment service behind it, so every purchase fails as declined. Only a test may let the next
	// purchase pass (PayNextPurchase = true), which then goes to the listener as a pending purchase with a receipt.
	public class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
	{
		internal class Config : IGooglePlayConfiguration
		{
			public void SetPublicKey(string key) { }
		}

		public static bool PayNextPurchase;
		public static readonly List<string> ConfirmedTransactions = new List<string>();

		static int s_transactions;
		readonly IStoreListener m_listener;
		readonly ProductCollection m_products = new ProductCollection();

		internal StandInStore(IStoreListener listener, List<ProductDefinition> definitions)
		{
			m_listener = listener;
			// Every product is available, titled with its id, with empty price, description and
			// currency strings and a price of 0, where a real store fills these from its catalog.
			foreach (ProductDefinition d in definitions)
				m_products.m_products.Add(new Product
				{
					definition = d,
					availableToPurchase = true,
					metadata = new ProductMetadata { localizedTitle = d.id, localizedDescription = "", localizedPriceString = "", isoCurrencyCode = "" }
				});
		}

		public ProductCollection products { get { return m_products; } }

		public void InitiatePurchase(Product product)
		{
			bool pay = PayNextPurchase;
			PayNextPurchase = false;
			Engine.Later(() =>
			{
				if (!pay)
				{
					m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
					return;
				}
				product.transactionID = "standin." + (++s_transactions);
				product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"" + product.definition.storeSpecificId + "\"}";
				// The listener's Complete or Pending answer is ignored; a transaction counts as
				// confirmed only once ConfirmPendingPurchase adds it, whereas Unity IAP finishes
				// the transaction when Complete is returned.
				m_listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
			});
		}

		public void ConfirmPendingPurchase(Product product) { ConfirmedTransactions.Add(product.transactionID); }

		public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }

		/// <summary>
		/// Restoring always reports failure on a later step and restores nothing.
		/// </summary>
		public void RestoreTransactions(Action<bool> callback) { Engine.Later(() => callback(false)); }
		public void RegisterPurchaseDeferredListener(Action<Product> callback) { }

		internal static void ResetState()
		{
			PayNextPurchase = false;
			ConfirmedTransactions.Clear();
		}
	}
}
