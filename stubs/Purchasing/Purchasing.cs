// Stand-in for Unity IAP (UnityEngine.Purchasing): the public types the game calls; the store itself is in StandInStore.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule
    {
    }
}

namespace UnityEngine.Purchasing
{
    using UnityEngine.Purchasing.Extension;

    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription,
    }

    public enum FakeStoreUIMode
    {
        Default,
        StandardUser,
        DeveloperUser,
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
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown,
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending,
    }

    // Products are the same when their ids are (HashSet<ProductDefinition> relies on it).
    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            storeSpecificId = id;
            this.type = type;
        }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }

        public override bool Equals(object obj)
        {
            return obj is ProductDefinition other && other.id == id;
        }

        public override int GetHashCode()
        {
            return id == null ? 0 : id.GetHashCode();
        }
    }

    public class ProductMetadata
    {
        internal ProductMetadata(string localizedPriceString, string isoCurrencyCode, decimal localizedPrice)
        {
            this.localizedPriceString = localizedPriceString;
            this.isoCurrencyCode = isoCurrencyCode;
            this.localizedPrice = localizedPrice;
        }

        public string localizedPriceString { get; private set; }
        public string isoCurrencyCode { get; private set; }
        public decimal localizedPrice { get; private set; }
    }

    // One instance per product id for the store's lifetime; a purchase sets transactionID and receipt on it (as Unity IAP does).
    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly List<Product> m_Products = new List<Product>();

        public Product[] all
        {
            get { return m_Products.ToArray(); }
        }

        // By id or store-specific id; null when unknown.
        public Product WithID(string id)
        {
            return m_Products.FirstOrDefault(p => p.definition.id == id || p.definition.storeSpecificId == id);
        }

        internal void Add(Product product)
        {
            m_Products.Add(product);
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
        void InitiatePurchase(string productId);
        void FetchAdditionalProducts(HashSet<ProductDefinition> products, Action successCallback, Action<InitializationFailureReason> failCallback);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    public interface IAppleExtensions
    {
    }

    public interface IGooglePlayConfiguration
    {
        void SetPublicKey(string key);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static StandardPurchasingModule s_Instance;

        static StandardPurchasingModule()
        {
            global::StandIn.Host.OnReset += () => s_Instance = null;
        }

        private StandardPurchasingModule()
        {
        }

        public FakeStoreUIMode useFakeStoreUIMode { get; set; }

        public static StandardPurchasingModule Instance()
        {
            if (s_Instance == null)
            {
                s_Instance = new StandardPurchasingModule();
            }
            return s_Instance;
        }
    }

    public class ConfigurationBuilder
    {
        private sealed class GooglePlayConfiguration : IGooglePlayConfiguration
        {
            public string PublicKey;

            public void SetPublicKey(string key) { PublicKey = key; }
        }

        private readonly GooglePlayConfiguration m_GooglePlay = new GooglePlayConfiguration();

        private ConfigurationBuilder()
        {
            products = new HashSet<ProductDefinition>();
        }

        public HashSet<ProductDefinition> products { get; private set; }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        // The store configuration of that kind (only Google Play's is offered).
        public T Configure<T>()
        {
            return m_GooglePlay is T config ? config : default(T);
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        // Answers on a later frame: OnInitialized with every configured product, or OnInitializeFailed(NoProductsAvailable).
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            global::StandIn.StandInStore.Initialize(listener, builder.products);
        }
    }
}
