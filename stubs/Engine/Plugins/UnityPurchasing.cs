// Stand-in for the Unity IAP plugin (UnityEngine.Purchasing): a billing stand-in. It initialises at
// once with the products the game configures and answers every purchase as unpaid
// (OnPurchaseFailed with PaymentDeclined), unless a test sets UnityPurchasing.approvePurchasesForTests,
// in which case the purchase is handed to the listener's ProcessPurchase.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum PurchaseProcessingResult { Complete, Pending }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return _instance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.RemoveAll(p => p.id == id);
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
        internal ProductDefinition(string id, ProductType type) { this.id = id; storeSpecificId = id; this.type = type; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; }
        public string isoCurrencyCode { get; }
        internal ProductMetadata(string price, string currency) { localizedPriceString = price; isoCurrencyCode = currency; }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        /// <summary>
        /// Always true here, whereas Unity IAP takes this from the product data the store returns.
        /// </summary>
        public bool availableToPurchase { get { return true; } }

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata(StandInPrice(definition.id), "USD");
        }

        // A made-up price: a dollar per 30 of the amount the id ends with, less a cent ("x_90" -> $2.99); $0.99 otherwise.
        static string StandInPrice(string id)
        {
            string digits = new string(id.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
            int dollars = digits.Length > 0 && digits.Length < 9 ? Math.Max(1, (int.Parse(digits) + 29) / 30) : 1;
            return "$" + (dollars - 0.01m).ToString("0.00", CultureInfo.InvariantCulture);
        }
    }

    public class ProductCollection
    {
        readonly List<Product> _products;
        internal ProductCollection(IEnumerable<Product> products) { _products = products.ToList(); }
        internal Product[] all { get { return _products.ToArray(); } }
        public Product WithID(string id) { return _products.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension { }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public static class UnityPurchasing
    {
        /// <summary>False: every purchase is answered unpaid. Only a test's own code sets it to approve purchases.</summary>
        public static bool approvePurchasesForTests;

        /// <summary>
        /// The listener is answered synchronously, before Initialize returns. Unity IAP initialises
        /// asynchronously and calls back later, so state that the caller sets right after
        /// Initialize is not yet in place when OnInitialized runs here.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.Count == 0)
            {
                Debug.Log("Unity IAP stand-in: no products configured");
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            StandInStore store = new StandInStore(listener, builder.products.Select(d => new Product(d)));
            Debug.Log("Unity IAP stand-in: initialised with " + string.Join(", ", store.products.all.Select(p => p.definition.id + " " + p.metadata.localizedPriceString)));
            listener.OnInitialized(store, store);
        }
    }

    /// <summary>The store the stand-in hands the listener: controller, extension provider and Apple extension at once.</summary>
    sealed class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener _listener;
        public ProductCollection products { get; }

        internal StandInStore(IStoreListener listener, IEnumerable<Product> products) { _listener = listener; this.products = new ProductCollection(products); }

        public void InitiatePurchase(Product product)
        {
            if (product == null || products.WithID(product.definition.id) != product)
            {
                Debug.Log("Unity IAP stand-in: unknown product");
                _listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
            }
            else if (UnityPurchasing.approvePurchasesForTests)
            {
                Debug.Log("Unity IAP stand-in: purchase of " + product.definition.id + " approved (test switch)");
                // The PurchaseProcessingResult returned is discarded. A Pending answer is neither
                // kept nor delivered again, unlike Unity IAP, which holds a pending purchase until
                // ConfirmPendingPurchase is called.
                _listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
            else
            {
                Debug.Log("Unity IAP stand-in: purchase of " + product.definition.id + " unpaid");
                _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
        }

        public T GetExtension<T>() where T : IStoreExtension { return this is T t ? t : default(T); }

        public void RestoreTransactions(Action<bool> callback)
        {
            Debug.Log("Unity IAP stand-in: nothing to restore");
            if (callback != null) callback(false);
        }
    }
}
