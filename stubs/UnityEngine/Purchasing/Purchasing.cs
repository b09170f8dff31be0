// Stand-in for Unity IAP (UnityEngine.Purchasing): the store initialises with the products the code
// configures, all unpaid. A purchase ends in OnPurchaseFailed unless a test's own SetPaidForTest paid for
// that product first; restore finds nothing. Answers come on the next frame.
using System;
using System.Collections;
using System.Collections.Generic;
using StandIns;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable,
		Subscription,
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown,
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		ProductUnavailable,
		PaymentDeclined,
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending,
	}

	public class AppleAppStore
	{
		public const string Name = "AppleAppStore";
	}

	public class GooglePlay
	{
		public const string Name = "GooglePlay";
	}

	public class WinRT
	{
		public const string Name = "WinRTStore";
	}

	public interface IPurchasingModule
	{
	}

	public abstract class AbstractPurchasingModule : IPurchasingModule
	{
	}

	public class StandardPurchasingModule : AbstractPurchasingModule
	{
		static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

		StandardPurchasingModule()
		{
		}

		public static StandardPurchasingModule Instance()
		{
			return instance;
		}
	}

	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (var store in stores)
			{
				byStore[store] = id;
			}
		}

		internal string For(string store)
		{
			string id;
			return byStore.TryGetValue(store, out id) ? id : null;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return byStore.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class ProductDefinition
	{
		internal ProductDefinition(string id, string storeSpecificId)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
		}

		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
	}

	public class ProductMetadata
	{
		internal ProductMetadata(string title)
		{
			localizedTitle = title;
			localizedPriceString = string.Empty;
			localizedDescription = string.Empty;
		}

		public string localizedPriceString { get; private set; }
		public string localizedTitle { get; private set; }
		public string localizedDescription { get; private set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			// The stand-in store has no catalogue: no price or description, the id is the title.
			metadata = new ProductMetadata(definition.id);
			// Every product is reported as purchasable, whereas Unity sets this from what the
			// store returns for the product.
			availableToPurchase = true;
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get; private set; }
	}

	public class ProductCollection
	{
		internal ProductCollection(Product[] all)
		{
			this.all = all;
		}

		public Product[] all { get; private set; }

		public Product WithID(string id)
		{
			return Array.Find(all, p => p.definition.id == id || p.definition.storeSpecificId == id);
		}
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}

	public class ConfigurationBuilder
	{
		ConfigurationBuilder()
		{
		}

		public HashSet<ProductDefinition> products { get; } = new HashSet<ProductDefinition>();

		/// <summary>
		/// The modules passed in are ignored.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			// The game runs as on Android: the Google Play id is the store's id for the product.
			string storeId = storeIDs != null ? storeIDs.For(GooglePlay.Name) : null;
			products.Add(new ProductDefinition(id, storeId ?? id));
			return this;
		}
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreExtension
	{
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public abstract class UnityPurchasing
	{
		internal static readonly List<string> paid = new List<string>();

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var products = new List<Product>();
			foreach (var definition in builder.products)
			{
				products.Add(new Product(definition));
			}
			var store = new Store(listener, new ProductCollection(products.ToArray()));
			Debug.Log("[Billing] initialising with " + products.Count + " products");
			NextFrame.Run(() => listener.OnInitialized(store, store));
		}

		/// <summary>
		/// Test only: pays for one purchase of the product; the next purchase of it succeeds.
		/// </summary>
		public static void SetPaidForTest(string productId)
		{
			paid.Add(productId);
		}

		sealed class Store : IStoreController, IExtensionProvider, IAppleExtensions
		{
			readonly IStoreListener listener;

			public Store(IStoreListener listener, ProductCollection products)
			{
				this.listener = listener;
				this.products = products;
			}

			public ProductCollection products { get; private set; }

			/// <summary>
			/// The listener's ProcessPurchase result is dropped, so a Pending answer is never
			/// delivered again later, unlike Unity IAP, which keeps a pending purchase and
			/// redelivers it until it is confirmed.
			/// </summary>
			public void InitiatePurchase(Product product)
			{
				bool isPaid = paid.Remove(product.definition.id);
				Debug.Log("[Billing] purchase " + product.definition.id + (isPaid ? ": paid" : ": unpaid"));
				NextFrame.Run(() =>
				{
					if (isPaid)
					{
						listener.ProcessPurchase(new PurchaseEventArgs(product));
					}
					else
					{
						listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
					}
				});
			}

			public T GetExtension<T>() where T : IStoreExtension
			{
				return this is T extension ? extension : default(T);
			}

			/// <summary>
			/// The callback always reports success one frame later, and ProcessPurchase is never
			/// called for restored items.
			/// </summary>
			public void RestoreTransactions(Action<bool> callback)
			{
				Debug.Log("[Billing] restore: nothing to restore");
				NextFrame.Run(() => callback(true));
			}
		}
	}
}
