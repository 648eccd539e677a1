// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that initialises with the products the game adds and answers
// every purchase unpaid (OnPurchaseFailed, PaymentDeclined) on the next frame; only a test's own
// `UnityPurchasing.TestPaysNext = true` lets the next purchase through (ProcessPurchase with a receipt).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable }

    public enum PurchaseProcessingResult { Complete }

    public enum PurchaseFailureReason { UserCancelled, PaymentDeclined }

    public enum InitializationFailureReason { PurchasingUnavailable }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<Product> products = new List<Product>();

        public static ConfigurationBuilder Instance(IPurchasingModule module) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.RemoveAll(p => p.definition.id == id);
            products.Add(new Product(new ProductDefinition(id)));
            return this;
        }
    }

    public class ProductDefinition
    {
        public readonly string id;

        public ProductDefinition(string id) { this.id = id; }
    }

    // No store here knows a price: empty, so the game keeps the price text of its own tables.
    public class ProductMetadata
    {
        public string localizedPriceString = string.Empty;
    }

    public class Product
    {
        public readonly ProductDefinition definition;
        public readonly ProductMetadata metadata = new ProductMetadata();
        public bool availableToPurchase = true;
        public string receipt;

        internal Product(ProductDefinition definition) { this.definition = definition; }
    }

    public class ProductCollection
    {
        public readonly Product[] all;

        internal ProductCollection(Product[] all) { this.all = all; }

        public Product WithID(string id) { return Array.Find(all, p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public readonly Product purchasedProduct;

        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product, string payload);
    }

    public interface IStoreExtension { }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RefreshAppReceipt(Action<string> successCallback, Action errorCallback);
        void RestoreTransactions(Action<bool> callback);
    }

    public static class UnityPurchasing
    {
        // Set only by a test: the next purchase is paid, then it falls back to false.
        public static bool TestPaysNext { get; set; }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StandInStore(listener, builder.products.ToArray());
            EngineLoop.Post(() => listener.OnInitialized(store, store));
        }
    }

    class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener m_listener;

        public ProductCollection products { get; private set; }

        public StandInStore(IStoreListener listener, Product[] all)
        {
            m_listener = listener;
            products = new ProductCollection(all);
        }

        public void InitiatePurchase(Product product, string payload)
        {
            bool paid = UnityPurchasing.TestPaysNext;
            UnityPurchasing.TestPaysNext = false;
            Debug.Log("[UnityIAP] purchase " + product.definition.id + (paid ? ": paid (test)" : ": declined"));
            if (paid)
            {
                // Receipt in Unity IAP's shape: Store, TransactionID, and a Payload holding json + signature.
                var inner = new JObject { { "json", new JObject { { "productId", product.definition.id } }.ToString(Formatting.None) }, { "signature", string.Empty } };
                product.receipt = new JObject { { "Store", "StandIn" }, { "TransactionID", Guid.NewGuid().ToString("N") }, { "Payload", inner.ToString(Formatting.None) } }.ToString(Formatting.None);
                EngineLoop.Post(() => m_listener.ProcessPurchase(new PurchaseEventArgs(product)));
            }
            else
            {
                EngineLoop.Post(() => m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
            }
        }

        public T GetExtension<T>() where T : IStoreExtension { return this is T t ? t : default(T); }

        // There is no App Store here: no receipt to refresh, nothing to restore.
        public void RefreshAppReceipt(Action<string> successCallback, Action errorCallback) { EngineLoop.Post(errorCallback); }

        public void RestoreTransactions(Action<bool> callback) { EngineLoop.Post(() => callback(false)); }
    }
}
