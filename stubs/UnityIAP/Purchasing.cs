// Stand-in for Unity IAP (UnityEngine.Purchasing): a billing service that answers unpaid. It
// initializes with the products it is configured with, priced from TestStore's table; a purchase
// fails with PaymentDeclined, nothing is owned and a restore finds nothing. Only a test's own
// TestStore.ApproveNextPurchase() lets one purchase go through; the store account then keeps a
// bought non-consumable (it has a receipt and comes back on a restore).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; }
        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(decimal price)
        {
            // Always formats in US dollars, so a price of 0.99 reads $0.99 whatever the device
            // locale, where a real store returns its own localized string.
            localizedPriceString = price.ToString("C", CultureInfo.GetCultureInfo("en-US"));
        }

        public string localizedPriceString { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public string receipt { get; internal set; }
        public bool hasReceipt => receipt != null;
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] products)
        {
            all = products;
        }

        public Product[] all { get; }

        public Product WithID(string id)
        {
            return all.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product)
        {
            purchasedProduct = product;
        }

        public Product purchasedProduct { get; }
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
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

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return _instance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        /// <summary>
        /// Both module arguments are ignored, so every builder connects to TestStore once it is
        /// passed to UnityPurchasing.Initialize.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.RemoveAll(p => p.id == id);
            Products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.Products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }

            var store = new TestStore.Connection(listener, builder.Products);
            // The listener hears back synchronously, before Initialize returns, while Unity IAP
            // reports initialization later, once the store answers.
            listener.OnInitialized(store, store);
        }
    }

    /// <summary>The store's side: price table, the account's owned products, and the test-only approval.</summary>
    public static class TestStore
    {
        private static readonly Dictionary<string, decimal> _prices = new Dictionary<string, decimal>();
        private static readonly HashSet<string> _owned = new HashSet<string>();
        private static int _approvals;
        private static int _transactions;

        /// <summary>Price of a product id not set with SetPrice.</summary>
        public const decimal DefaultPrice = 0.99m;

        /// <summary>Purchases attempted, with their outcome (test reading).</summary>
        public static readonly List<string> Log = new List<string>();

        public static void SetPrice(string productId, decimal price)
        {
            _prices[productId] = price;
        }

        /// <summary>Test only: the next purchase is paid and goes through.</summary>
        public static void ApproveNextPurchase()
        {
            _approvals++;
        }

        /// <summary>Test only: forgets prices, approvals and the account's purchases.</summary>
        public static void Reset()
        {
            _prices.Clear();
            _owned.Clear();
            _approvals = 0;
            Log.Clear();
        }

        private static string CreateReceipt(Product product)
        {
            return "{\"Store\":\"TestStore\",\"TransactionID\":\"" + (++_transactions) + "\",\"Payload\":\"" + product.definition.id + "\"}";
        }

        internal class Connection : IStoreController, IExtensionProvider, IAppleExtensions
        {
            private readonly IStoreListener _listener;

            public Connection(IStoreListener listener, List<ProductDefinition> definitions)
            {
                _listener = listener;
                products = new ProductCollection(definitions.Select(d => new Product(d,
                    new ProductMetadata(_prices.TryGetValue(d.id, out decimal price) ? price : DefaultPrice))).ToArray());
                foreach (Product product in products.all.Where(p => _owned.Contains(p.definition.id)))
                {
                    product.receipt = CreateReceipt(product);
                }
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(Product product)
            {
                if (product.definition.type == ProductType.NonConsumable && product.hasReceipt)
                {
                    Log.Add(product.definition.id + ": DuplicateTransaction");
                    _listener.OnPurchaseFailed(product, PurchaseFailureReason.DuplicateTransaction);
                    return;
                }

                if (_approvals == 0)
                {
                    Log.Add(product.definition.id + ": PaymentDeclined");
                    _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }

                _approvals--;
                Log.Add(product.definition.id + ": Purchased");
                product.receipt = CreateReceipt(product);
                if (product.definition.type == ProductType.NonConsumable)
                {
                    _owned.Add(product.definition.id);
                }

                // The returned PurchaseProcessingResult is dropped, so a Pending answer is never
                // delivered again, whereas Unity IAP resends pending purchases until they are
                // confirmed. This call also runs before InitiatePurchase returns.
                _listener.ProcessPurchase(new PurchaseEventArgs(product));
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                // One connection serves every extension it implements, so IAppleExtensions is
                // returned on any platform, and any other extension type gives null.
                return this is T extension ? extension : default;
            }

            public void RestoreTransactions(Action<bool> callback)
            {
                foreach (Product product in products.all.Where(p => _owned.Contains(p.definition.id)))
                {
                    product.receipt = CreateReceipt(product);
                    _listener.ProcessPurchase(new PurchaseEventArgs(product));
                }

                callback?.Invoke(true);
            }
        }
    }
}
