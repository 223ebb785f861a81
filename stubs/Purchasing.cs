// Stand-in for the app store behind Unity's purchasing API, written for this project: it knows a
// price for each product from a small table of its own and declines every payment. Only a test's
// own call sets Pays.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined,
        ProductUnavailable
    }

    public enum InitializationFailureReason
    {
        NoProductsAvailable
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();

        public Product WithID(string id)
        {
            return all.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            // The product type is dropped.
            definitions.Add(new ProductDefinition { id = id });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// The store's own catalogue: what it sells, at what price.
        /// </summary>
        private static readonly Dictionary<string, string> prices = new Dictionary<string, string>
        {
            { "coins1", "$0.99" }, { "coins2", "$1.99" }, { "coins3", "$4.99" }, { "coins4", "$9.99" },
            { "removeads", "$2.99" }, { "doublecoins", "$3.99" }
        };

        /// <summary>
        /// False: every payment is declined. Only a test sets it.
        /// </summary>
        public static bool Pays;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // Unlike Unity, which reports back later, the listener is called before Initialize
            // returns, and ids missing from the local price table are dropped.
            var controller = new StoreController(listener);
            foreach (var definition in builder.definitions.Where(d => prices.ContainsKey(d.id)))
            {
                controller.products.all.Add(new Product
                {
                    definition = definition, metadata = new ProductMetadata { localizedPriceString = prices[definition.id] }
                });
            }
            if (controller.products.all.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            Console.WriteLine("[store] initialized with " + controller.products.all.Count + " products");
            listener.OnInitialized(controller);
        }

        private class StoreController : IStoreController
        {
            private readonly IStoreListener listener;

            public StoreController(IStoreListener listener)
            {
                this.listener = listener;
            }

            public ProductCollection products { get; } = new ProductCollection();

            public void InitiatePurchase(string productId)
            {
                var product = products.WithID(productId);
                if (product == null)
                {
                    listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                }
                else if (!Pays)
                {
                    Console.WriteLine("[store] payment for " + productId + " (" + product.metadata.localizedPriceString + ") declined");
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                }
                else
                {
                    Console.WriteLine("[store] " + productId + " paid");
                    // ProcessPurchase runs before InitiatePurchase returns, and its result is
                    // ignored, so Pending changes nothing here.
                    listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
                }
            }
        }
    }
}
