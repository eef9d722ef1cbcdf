/*
 * Adapts Unity IAP's IStoreListener callbacks into C# events, so PurchaseService hears about store
 * initialization and about each purchase's success or failure without implementing the interface
 * itself. Each callback only forwards its arguments, and a callback does nothing when no one has
 * subscribed.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

namespace QuameVio.Purchasing
{
    // Unity IAP's store listener, turned into events for PurchaseService.
    public class StoreListener : IStoreListener
    {
        public event Action<IStoreController, IExtensionProvider> InitializationSucceeded;
        public event Action InitializationFailed;
        public event Action<Product> PurchaseSuccess;
        public event Action<Product, PurchaseFailureReason> PurchaseFailed;

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // Every raise checks for null first, because invoking an event that has no subscribers
            // would throw NullReferenceException.
            if (InitializationSucceeded != null)
            {
                InitializationSucceeded(controller, extensions);
            }
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.LogWarning("StoreListener: initialization failed: " + error);
            if (InitializationFailed != null)
            {
                InitializationFailed();
            }
        }

        // The purchase stays pending: it is confirmed (ConfirmPendingPurchase) only once the game has validated and fulfilled it.
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            if (PurchaseSuccess != null)
            {
                PurchaseSuccess(e.purchasedProduct);
            }
            // Pending is returned even when there is no subscriber, so the transaction is left
            // open in the store instead of being completed unseen.
            return PurchaseProcessingResult.Pending;
        }

        public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            if (PurchaseFailed != null)
            {
                PurchaseFailed(i, p);
            }
        }
    }
}
