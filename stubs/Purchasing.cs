// Stand-in for Unity IAP (UnityEngine.Purchasing): the store initializes at once and every purchase is declined.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    /// <summary>Receives store initialization and purchase results.</summary>
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    /// <summary>Holds the store's products and starts purchases.</summary>
    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    /// <summary>Hands out store-specific extensions.</summary>
    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    /// <summary>Marker for store-specific extensions.</summary>
    public interface IStoreExtension
    {
    }

    /// <summary>Apple store extension; restoring never finds anything here.</summary>
    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    /// <summary>Marker for a purchasing module.</summary>
    public interface IPurchasingModule
    {
    }

    /// <summary>The default purchasing module; it carries no settings.</summary>
    public class StandardPurchasingModule : IPurchasingModule
    {
        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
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

    /// <summary>Apple App Store name constant.</summary>
    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    /// <summary>Google Play store name constant.</summary>
    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    /// <summary>Store-specific product ids, as (store name, id) pairs.</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

        /// <summary>Uses id as the product id on each of the given stores.</summary>
        public void Add(string id, params string[] stores)
        {
            if (stores == null)
            {
                return;
            }
            foreach (string store in stores)
            {
                byStore[store] = id;
            }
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

    /// <summary>Collects the products to offer before UnityPurchasing.Initialize.</summary>
    public class ConfigurationBuilder
    {
        private readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        /// <summary>
        /// Adds a product; adding an id again replaces the earlier one. This stand-in plays no
        /// particular store, so the store ids are not used and storeSpecificId equals id.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }
            definitions.RemoveAll(d => d.id == id);
            definitions.Add(new ProductDefinition(id, id));
            return this;
        }

        internal IList<ProductDefinition> Definitions
        {
            get { return definitions; }
        }
    }

    /// <summary>A product's generic id and its id on the store.</summary>
    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
        }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
    }

    /// <summary>A product offered by the store; it never holds a receipt here.</summary>
    public class Product
    {
        public Product(ProductDefinition definition, bool availableToPurchase)
        {
            if (definition == null)
            {
                throw new ArgumentNullException("definition");
            }
            this.definition = definition;
            this.availableToPurchase = availableToPurchase;
        }

        public ProductDefinition definition { get; private set; }
        public bool availableToPurchase { get; private set; }

        public bool hasReceipt
        {
            get { return false; }
        }
    }

    /// <summary>The products the store controller holds.</summary>
    public class ProductCollection
    {
        private readonly Product[] products;

        public ProductCollection(IEnumerable<Product> products)
        {
            this.products = new List<Product>(products).ToArray();
        }

        public Product[] all
        {
            get { return (Product[])products.Clone(); }
        }

        /// <summary>The product with the given id, or null when unknown.</summary>
        public Product WithID(string id)
        {
            foreach (Product product in products)
            {
                if (product.definition.id == id)
                {
                    return product;
                }
            }
            return null;
        }
    }

    /// <summary>Describes a purchase handed to IStoreListener.ProcessPurchase.</summary>
    public class PurchaseEventArgs
    {
        public PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    /// <summary>
    /// Starts the store. Initialize answers the listener at once with OnInitialized; every
    /// purchase is then answered with OnPurchaseFailed(PaymentDeclined).
    /// </summary>
    public static class UnityPurchasing
    {
        /// <summary>How many times Initialize was called since the last Reset.</summary>
        public static int InitializeCount { get; private set; }

        /// <summary>The product passed to the last InitiatePurchase, or null.</summary>
        public static Product LastPurchaseAttempt { get; private set; }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (listener == null)
            {
                throw new ArgumentNullException("listener");
            }
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            InitializeCount++;

            List<Product> products = new List<Product>();
            foreach (ProductDefinition definition in builder.Definitions)
            {
                products.Add(new Product(definition, true));
            }

            StoreController controller = new StoreController(listener, new ProductCollection(products));
            listener.OnInitialized(controller, new ExtensionProvider());
        }

        /// <summary>Clears the recorded count and purchase attempt, for tests.</summary>
        public static void Reset()
        {
            InitializeCount = 0;
            LastPurchaseAttempt = null;
        }

        private static void RecordPurchaseAttempt(Product product)
        {
            LastPurchaseAttempt = product;
        }

        private sealed class StoreController : IStoreController
        {
            private readonly IStoreListener listener;
            private readonly ProductCollection productCollection;

            public StoreController(IStoreListener listener, ProductCollection productCollection)
            {
                this.listener = listener;
                this.productCollection = productCollection;
            }

            public ProductCollection products
            {
                get { return productCollection; }
            }

            /// <summary>Never pays: always answers OnPurchaseFailed(product, PaymentDeclined).</summary>
            public void InitiatePurchase(Product product)
            {
                if (product == null)
                {
                    throw new ArgumentNullException("product");
                }
                RecordPurchaseAttempt(product);
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
        }

        private sealed class ExtensionProvider : IExtensionProvider
        {
            public T GetExtension<T>() where T : IStoreExtension
            {
                IStoreExtension apple = new AppleExtensions();
                if (apple is T)
                {
                    return (T)apple;
                }
                return default(T);
            }
        }

        private sealed class AppleExtensions : IAppleExtensions
        {
            /// <summary>Nothing is restored: answers false at once.</summary>
            public void RestoreTransactions(Action<bool> callback)
            {
                if (callback != null)
                {
                    callback(false);
                }
            }
        }
    }
}
