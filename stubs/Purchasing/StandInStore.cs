// Stand-in for the app store behind Unity IAP: answers on the next frame, and every purchase fails UNPAID (UserCancelled)
// unless a test has called StandInStore.PayNextPurchase. The game's own receipt validation and purchase checks still run.
// As the app store does, a paid purchase the game has not confirmed stays pending for the account (kept in the device's
// folder, store-pending.json) and is delivered again when the game next initializes the store.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Purchasing;

namespace StandIn
{
    public static class StandInStore
    {
        private sealed class Pending
        {
            public int Frame;
            public Action Call;
        }

        private static readonly List<Pending> s_Pending = new List<Pending>();
        private static readonly List<string> s_Confirmed = new List<string>();
        private static string s_PaidReceipt;
        private static StandInStoreRunner s_Runner;

        static StandInStore()
        {
            Host.OnReset += () =>
            {
                s_Pending.Clear();
                s_Confirmed.Clear();
                s_PaidReceipt = null;
                s_Runner = null;
            };
        }

        // TEST HOOK. Only tests call this; nothing in start/ or src may. The next purchase the game starts is paid:
        // ProcessPurchase gets the product with a new transactionID and a Unity IAP receipt
        // {"Store":"GooglePlay","TransactionID":...,"Payload":receipt}. Cleared by Host.Reset.
        public static void PayNextPurchase(string receipt)
        {
            if (receipt == null)
            {
                throw new ArgumentNullException(nameof(receipt));
            }
            s_PaidReceipt = receipt;
        }

        // Transaction ids the game confirmed (ConfirmPendingPurchase, or ProcessPurchase returning Complete), in order.
        public static IReadOnlyList<string> ConfirmedTransactions
        {
            get { return s_Confirmed; }
        }

        internal static void Initialize(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
        {
            StandInStoreController controller = new StandInStoreController(listener);
            controller.Add(definitions);
            NextFrame(() =>
            {
                if (controller.products.all.Length == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                }
                else
                {
                    listener.OnInitialized(controller, controller);
                    foreach (KeyValuePair<string, string[]> pending in LoadPending())
                    {
                        Product product = controller.products.WithID(pending.Value[0]);
                        if (product == null)
                        {
                            continue;
                        }
                        product.transactionID = pending.Key;
                        product.receipt = pending.Value[1];
                        controller.PendingTransactions.Add(pending.Key);
                        Debug.Log("StandInStore: pending purchase of " + product.definition.id + " delivered again, transaction " + pending.Key);
                        if (controller.Listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
                        {
                            Confirm(controller, product);
                        }
                    }
                }
            });
        }

        // transaction id -> [product id, receipt] of the paid purchases not yet confirmed
        private static string PendingPath
        {
            get { return System.IO.Path.Combine(Host.DataPath, "store-pending.json"); }
        }

        private static Dictionary<string, string[]> LoadPending()
        {
            return System.IO.File.Exists(PendingPath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string[]>>(System.IO.File.ReadAllText(PendingPath))
                : new Dictionary<string, string[]>();
        }

        private static void SavePending(Dictionary<string, string[]> pending)
        {
            System.IO.File.WriteAllText(PendingPath, JsonConvert.SerializeObject(pending));
        }

        // The purchase's answer: paid (if a test asked for it) or failed as cancelled by the user.
        internal static void Answer(StandInStoreController controller, Product product)
        {
            string receipt = s_PaidReceipt;
            s_PaidReceipt = null;
            if (receipt == null)
            {
                Debug.Log("StandInStore: purchase of " + product.definition.id + " not paid (UserCancelled)");
                controller.Listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
                return;
            }
            string transactionId = "GPA.standin." + Guid.NewGuid().ToString("N");
            product.transactionID = transactionId;
            product.receipt = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "Store", "GooglePlay" },
                { "TransactionID", transactionId },
                { "Payload", receipt },
            });
            Debug.Log("StandInStore: purchase of " + product.definition.id + " paid, transaction " + transactionId);
            controller.PendingTransactions.Add(transactionId);
            Dictionary<string, string[]> pending = LoadPending();
            pending[transactionId] = new[] { product.definition.id, product.receipt };
            SavePending(pending);
            if (controller.Listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
            {
                Confirm(controller, product);
            }
        }

        internal static void Confirm(StandInStoreController controller, Product product)
        {
            if (product == null || product.transactionID == null || !controller.PendingTransactions.Remove(product.transactionID))
            {
                Debug.LogWarning("StandInStore: nothing pending to confirm for " + (product == null ? "null" : product.definition.id));
                return;
            }
            s_Confirmed.Add(product.transactionID);
            Dictionary<string, string[]> pending = LoadPending();
            if (pending.Remove(product.transactionID))
            {
                SavePending(pending);
            }
            Debug.Log("StandInStore: confirmed " + product.definition.id + " transaction " + product.transactionID);
        }

        // Runs call in a later frame's Update (never the current frame).
        internal static void NextFrame(Action call)
        {
            if (s_Runner == null)
            {
                GameObject go = new GameObject("[UnityIAP]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_Runner = go.AddComponent<StandInStoreRunner>();
            }
            s_Pending.Add(new Pending { Frame = Time.frameCount, Call = call });
        }

        internal static void RunDue()
        {
            foreach (Pending p in s_Pending.ToArray())
            {
                if (p.Frame >= Time.frameCount)
                {
                    continue;
                }
                s_Pending.Remove(p);
                try
                {
                    p.Call();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    internal sealed class StandInStoreRunner : MonoBehaviour
    {
        private void Update()
        {
            StandInStore.RunDue();
        }
    }

    // The store controller and extension provider handed to OnInitialized. Every product has the same plain metadata.
    internal sealed class StandInStoreController : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private bool m_PurchaseInProgress;

        internal StandInStoreController(IStoreListener listener)
        {
            Listener = listener;
            products = new ProductCollection();
        }

        internal IStoreListener Listener { get; private set; }
        internal HashSet<string> PendingTransactions { get; } = new HashSet<string>();

        public ProductCollection products { get; private set; }

        internal void Add(IEnumerable<ProductDefinition> definitions)
        {
            foreach (ProductDefinition d in definitions)
            {
                if (products.WithID(d.id) == null)
                {
                    products.Add(new Product(d, new ProductMetadata("$0.99", "USD", 0.99m)));
                }
            }
        }

        public void InitiatePurchase(string productId)
        {
            Product product = products.WithID(productId);
            if (product == null)
            {
                Debug.LogWarning("StandInStore: unable to purchase unknown product with id: " + productId);
            }
            InitiatePurchase(product);
        }

        // Unity IAP's rules: a null product is ignored; one purchase at a time (ExistingPurchasePending).
        public void InitiatePurchase(Product product)
        {
            if (product == null)
            {
                Debug.LogWarning("StandInStore: trying to purchase null Product");
                return;
            }
            if (m_PurchaseInProgress)
            {
                StandInStore.NextFrame(() => Listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending));
                return;
            }
            m_PurchaseInProgress = true;
            StandInStore.NextFrame(() =>
            {
                m_PurchaseInProgress = false;
                StandInStore.Answer(this, product);
            });
        }

        public void FetchAdditionalProducts(HashSet<ProductDefinition> additional, Action successCallback, Action<InitializationFailureReason> failCallback)
        {
            Add(additional);
            StandInStore.NextFrame(() => successCallback?.Invoke());
        }

        public void ConfirmPendingPurchase(Product product)
        {
            StandInStore.Confirm(this, product);
        }

        public T GetExtension<T>()
        {
            return this is T extension ? extension : default(T);
        }
    }
}
