// Unity IAP stand-in (UnityEngine.Purchasing, codeless form): the store answers UNPAID. Every purchase fails
// (PaymentDeclined) and a restore finds nothing, unless a test marked a product as owned with
// CodelessIAPStoreListener.MarkOwnedForTest(productId): then its purchase completes and a restore returns it.
// Results go to the enabled IAPButtons of that product (else to the IAPListeners), as with the engine's codeless IAP.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Purchasing
{
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum PurchaseProcessingResult { Complete, Pending }

    public sealed class ProductDefinition
    {
        public ProductDefinition(string id) { this.id = storeSpecificId = id; }
        public string id { get; }
        public string storeSpecificId { get; }
    }

    public sealed class Product
    {
        internal Product(string id) { definition = new ProductDefinition(id); }
        public ProductDefinition definition { get; }
        public bool availableToPurchase => true;
        // An owned product carries its receipt from the start, as the store reports owned products at initialization.
        public string transactionID => CodelessIAPStoreListener.IsOwned(definition.id) ? "GPA.stand-in." + definition.id : null;
        public string receipt => transactionID == null ? null : "{\"Store\":\"StandIn\",\"TransactionID\":\"" + transactionID + "\"}";
        public bool hasReceipt => receipt != null;
    }

    public sealed class ProductCollection
    {
        internal readonly List<Product> list = new List<Product>();
        public Product[] all => list.ToArray();
        public Product WithID(string id) => list.FirstOrDefault(p => p.definition.id == id);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension { }
    public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }
    public interface IGooglePlayStoreExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }
    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

    public sealed class CodelessIAPStoreListener : IStoreController, IExtensionProvider, IAppleExtensions, IGooglePlayStoreExtensions
    {
        static CodelessIAPStoreListener instance;
        static readonly HashSet<string> owned = new HashSet<string>();
        /// <summary>Every store answer, as "purchased ID", "failed ID REASON", "restored ID" (test hook).</summary>
        public static readonly List<string> Log = new List<string>();
        readonly List<IAPButton> buttons = new List<IAPButton>();
        readonly List<IAPListener> listeners = new List<IAPListener>();

        public static CodelessIAPStoreListener Instance => instance ?? (instance = new CodelessIAPStoreListener());
        static CodelessIAPStoreListener() { EngineLoop.OnReset += () => { instance = null; owned.Clear(); Log.Clear(); }; }
        public static bool initializationComplete => true;
        /// <summary>Test hook: the test has paid for this product.</summary>
        public static void MarkOwnedForTest(string productId) { owned.Add(productId); }
        public static bool IsOwned(string productId) => owned.Contains(productId);

        public IStoreController StoreController => this;
        public IExtensionProvider ExtensionProvider => this;
        public ProductCollection products { get; } = new ProductCollection();
        public T GetExtension<T>() where T : IStoreExtension => (T)(object)this;

        public Product GetProduct(string productId)
        {
            Product product = products.WithID(productId);
            if (product == null) products.list.Add(product = new Product(productId));
            return product;
        }

        public void AddButton(IAPButton button) { if (!buttons.Contains(button)) buttons.Add(button); GetProduct(button.productId); }
        public void RemoveButton(IAPButton button) { buttons.Remove(button); }
        public void AddListener(IAPListener listener) { if (!listeners.Contains(listener)) listeners.Add(listener); }
        public void RemoveListener(IAPListener listener) { listeners.Remove(listener); }

        public void InitiatePurchase(string productId) => InitiatePurchase(GetProduct(productId));

        public void InitiatePurchase(Product product)
        {
            string id = product.definition.id;
            if (owned.Contains(id)) Complete(product, "purchased");
            else
            {
                Record("failed " + id + " " + PurchaseFailureReason.PaymentDeclined);
                var targets = buttons.Where(b => b && b.productId == id && b.buttonType == IAPButton.ButtonType.Purchase).ToList();
                if (targets.Count > 0) targets.ForEach(b => b.onPurchaseFailed.Invoke(product, PurchaseFailureReason.PaymentDeclined));
                else listeners.Where(l => l).ToList().ForEach(l => l.onPurchaseFailed.Invoke(product, PurchaseFailureReason.PaymentDeclined));
            }
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            Record("restore: " + (owned.Count == 0 ? "nothing found" : string.Join(", ", owned)));
            foreach (string id in owned.ToList()) Complete(GetProduct(id), "restored");
            callback?.Invoke(true);
        }

        void Complete(Product product, string what)
        {
            string id = product.definition.id;
            Record(what + " " + id);
            var targets = buttons.Where(b => b && b.productId == id && b.buttonType == IAPButton.ButtonType.Purchase).ToList();
            if (targets.Count > 0) targets.ForEach(b => b.onPurchaseComplete.Invoke(product));
            else listeners.Where(l => l).ToList().ForEach(l => l.onPurchaseComplete.Invoke(product));
        }

        static void Record(string entry) { Log.Add(entry); Console.WriteLine("[IAP] " + entry); }
    }

    [Serializable] public class OnPurchaseCompletedEvent : UnityEvent<Product> { }
    [Serializable] public class OnPurchaseFailedEvent : UnityEvent<Product, PurchaseFailureReason> { }

    /// <summary>The engine's store button: Purchase() (the scene button's click) buys productId, or restores for a Restore button.</summary>
    public class IAPButton : MonoBehaviour
    {
        public enum ButtonType { Purchase, Restore }
        public string productId;
        public ButtonType buttonType = ButtonType.Purchase;
        public bool consumePurchase = true;
        public OnPurchaseCompletedEvent onPurchaseComplete = new OnPurchaseCompletedEvent();
        public OnPurchaseFailedEvent onPurchaseFailed = new OnPurchaseFailedEvent();

        void OnEnable() { if (buttonType == ButtonType.Purchase) CodelessIAPStoreListener.Instance.AddButton(this); }
        void OnDisable() { CodelessIAPStoreListener.Instance.RemoveButton(this); }

        public void Purchase()
        {
            if (buttonType == ButtonType.Restore) CodelessIAPStoreListener.Instance.ExtensionProvider.GetExtension<IGooglePlayStoreExtensions>().RestoreTransactions(null);
            else CodelessIAPStoreListener.Instance.InitiatePurchase(productId);
        }
    }

    /// <summary>Receives the store's answers for products that no enabled IAPButton handles.</summary>
    public class IAPListener : MonoBehaviour
    {
        public OnPurchaseCompletedEvent onPurchaseComplete = new OnPurchaseCompletedEvent();
        public OnPurchaseFailedEvent onPurchaseFailed = new OnPurchaseFailedEvent();
        void OnEnable() { CodelessIAPStoreListener.Instance.AddListener(this); }
        void OnDisable() { CodelessIAPStoreListener.Instance.RemoveListener(this); }
    }
}
