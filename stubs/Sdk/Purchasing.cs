// Unity IAP stand-in (UnityEngine.Purchasing, codeless form): the store answers UNPAID. Every purchase fails
// (PaymentDeclined) and a restore finds nothing, unless a test marked a product as owned with
// CodelessIAPStoreListener.MarkOwnedForTest(productId): then its purchase completes and a restore returns it.
// Results go to the enabled IAPButtons of that product, as with the engine's codeless IAP.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Purchasing
{
    public enum PurchaseFailureReason { PaymentDeclined }

    public sealed class ProductDefinition
    {
        public ProductDefinition(string id) { this.id = id; }
        public string id { get; }
    }

    public sealed class Product
    {
        internal Product(string id) { definition = new ProductDefinition(id); }
        public ProductDefinition definition { get; }
        // An owned product carries its receipt from the start, as the store reports owned products at initialization.
        public bool hasReceipt => CodelessIAPStoreListener.IsOwned(definition.id);
    }

    public interface IStoreExtension { }
    public interface IGooglePlayStoreExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }
    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

    public sealed class CodelessIAPStoreListener : IExtensionProvider, IGooglePlayStoreExtensions
    {
        static CodelessIAPStoreListener instance;
        static readonly HashSet<string> owned = new HashSet<string>();
        /// <summary>Every store answer, as "purchased ID", "failed ID REASON", "restored ID" (test hook).</summary>
        public static readonly List<string> Log = new List<string>();
        readonly List<IAPButton> buttons = new List<IAPButton>();
        readonly Dictionary<string, Product> products = new Dictionary<string, Product>();

        public static CodelessIAPStoreListener Instance => instance ?? (instance = new CodelessIAPStoreListener());
        static CodelessIAPStoreListener() { EngineLoop.OnReset += () => { instance = null; owned.Clear(); Log.Clear(); }; }
        /// <summary>Test hook: the test has paid for this product.</summary>
        public static void MarkOwnedForTest(string productId) { owned.Add(productId); }
        public static bool IsOwned(string productId) => owned.Contains(productId);

        public IExtensionProvider ExtensionProvider => this;
        public T GetExtension<T>() where T : IStoreExtension => (T)(object)this;

        public Product GetProduct(string productId)
        {
            if (!products.TryGetValue(productId, out Product product)) products[productId] = product = new Product(productId);
            return product;
        }

        public void AddButton(IAPButton button) { if (!buttons.Contains(button)) buttons.Add(button); }
        public void RemoveButton(IAPButton button) { buttons.Remove(button); }

        public void InitiatePurchase(string productId)
        {
            Product product = GetProduct(productId);
            if (owned.Contains(productId)) Complete(product, "purchased");
            else
            {
                Record("failed " + productId + " " + PurchaseFailureReason.PaymentDeclined);
                foreach (var b in ButtonsOf(productId)) b.onPurchaseFailed.Invoke(product, PurchaseFailureReason.PaymentDeclined);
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
            Record(what + " " + product.definition.id);
            foreach (var b in ButtonsOf(product.definition.id)) b.onPurchaseComplete.Invoke(product);
        }

        List<IAPButton> ButtonsOf(string id) => buttons.Where(b => b && b.productId == id).ToList();

        static void Record(string entry) { Log.Add(entry); Console.WriteLine("[IAP] " + entry); }
    }

    [Serializable] public class OnPurchaseCompletedEvent : UnityEvent<Product> { }
    [Serializable] public class OnPurchaseFailedEvent : UnityEvent<Product, PurchaseFailureReason> { }

    /// <summary>The engine's store button: Purchase() (the scene button's click) buys productId.</summary>
    public class IAPButton : MonoBehaviour
    {
        public string productId;
        public OnPurchaseCompletedEvent onPurchaseComplete = new OnPurchaseCompletedEvent();
        public OnPurchaseFailedEvent onPurchaseFailed = new OnPurchaseFailedEvent();

        void OnEnable() { CodelessIAPStoreListener.Instance.AddButton(this); }
        void OnDisable() { CodelessIAPStoreListener.Instance.RemoveButton(this); }

        public void Purchase() => CodelessIAPStoreListener.Instance.InitiatePurchase(productId);
    }
}
