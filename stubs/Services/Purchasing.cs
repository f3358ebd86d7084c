// Stand-in for the store's billing service (UnityEngine.Purchasing, .Security, .Extension). It lists
// the products it is given with the titles and prices of its catalogue (StoreCatalogue), answers
// every purchase unpaid, and its receipt validator always refuses. Only a test's own call to
// Store.PayNextPurchase makes one purchase paid.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum PurchaseFailureReason { PurchasingUnavailable, UserCancelled, ProductUnavailable, Unknown }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public class ProductDefinition
	{
		public string id;
		public ProductType type;
	}

	public class ProductMetadata
	{
		public string localizedTitle, localizedDescription, localizedPriceString;
	}

	public class Product
	{
		public ProductDefinition definition;
		public ProductMetadata metadata;
		public string receipt;
		public bool hasReceipt { get { return receipt != null; } }
	}

	public class ProductCollection
	{
		public Product[] all;
		public Product WithID(string id) { return Array.Find(all, p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct;
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product p);
		void InitiatePurchase(string id);
		void ConfirmPendingPurchase(Product p);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IGooglePlayConfiguration { void SetPublicKey(string key); }
	public interface IAppleExtensions { void RestoreTransactions(Action<bool> callback); }

	public class StandardPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ConfigurationBuilder : IGooglePlayConfiguration
	{
		internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();
		public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }
		public T Configure<T>() { return (T)(object)this; }
		public void SetPublicKey(string key) { }
		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			definitions.Add(new ProductDefinition { id = id, type = type });
			return this;
		}
	}

	public static class UnityPurchasing
	{
		/// <summary>The store answers on a later frame, as the real one does.</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Store store = new Store(listener, builder.definitions);
			Runtime.BeforeUpdate += store.Ready;
		}
	}

	/// <summary>The stand-in store: the controller and the extensions handed to the listener.</summary>
	public class Store : IStoreController, IExtensionProvider, IAppleExtensions
	{
		static string paidNext;
		readonly IStoreListener listener;
		public ProductCollection products { get; private set; }

		/// <summary>For a test's own call only: the next purchase of this product is paid.</summary>
		public static void PayNextPurchase(string productId) { paidNext = productId; }

		internal Store(IStoreListener listener, List<ProductDefinition> definitions)
		{
			this.listener = listener;
			var list = new List<Product>();
			foreach (ProductDefinition d in definitions)
				list.Add(new Product { definition = d, metadata = StoreCatalogue.Metadata(d.id) });
			products = new ProductCollection { all = list.ToArray() };
		}

		internal void Ready()
		{
			Runtime.BeforeUpdate -= Ready;
			listener.OnInitialized(this, this);
		}

		public void InitiatePurchase(string id) { InitiatePurchase(products.WithID(id)); }
		public void InitiatePurchase(Product p)
		{
			if (p == null || paidNext != p.definition.id)
			{
				listener.OnPurchaseFailed(p, PurchaseFailureReason.UserCancelled);
				return;
			}
			paidNext = null;
			p.receipt = "{\"Store\":\"StandIn\",\"ProductId\":\"" + p.definition.id + "\",\"TransactionID\":\"" + Guid.NewGuid().ToString("N") + "\"}";
			listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = p });
		}

		public void ConfirmPendingPurchase(Product p) { if (p.definition.type == ProductType.Consumable) p.receipt = null; }
		public T GetExtension<T>() { return (T)(object)this; }
		public void RestoreTransactions(Action<bool> callback) { callback(true); }
	}

	/// <summary>The products as the store's console would list them.</summary>
	static class StoreCatalogue
	{
		public static ProductMetadata Metadata(string id)
		{
			string coins = id.Substring(id.LastIndexOf('.') + 1);
			int thousands = int.Parse(coins.TrimEnd('k'));
			decimal price = thousands switch { 5 => 0.99m, 12 => 1.99m, 30 => 4.99m, _ => 9.99m };
			return new ProductMetadata
			{
				localizedTitle = thousands + ",000 Coins",
				localizedDescription = "Adds " + thousands + ",000 coins to your funds",
				localizedPriceString = "$" + price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)
			};
		}
	}
}

namespace UnityEngine.Purchasing.Extension
{
	public interface IExtensionProvider { T GetExtension<T>(); }
}

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception { }

	public interface IPurchaseReceipt
	{
		string productID { get; }
		DateTime purchaseDate { get; }
		string transactionID { get; }
	}

	/// <summary>The obfuscated store keys; the stand-in has none.</summary>
	public static class GooglePlayTangle { public static byte[] Data() { return new byte[0]; } }
	public static class AppleTangle { public static byte[] Data() { return new byte[0]; } }

	/// <summary>Checks receipts against the store's keys; with no keys here it refuses every receipt.</summary>
	public class CrossPlatformValidator
	{
		public CrossPlatformValidator(byte[] googleKey, byte[] appleKey, string appId) { }
		public IPurchaseReceipt[] Validate(string receipt) { throw new IAPSecurityException(); }
	}
}
