using System;
using System.Collections.Generic;

namespace QuameVio.Purchasing
{
    // The in-app purchase service (PurchaseService.Instance).
    public interface IPurchaseService
    {
        event Action<UnityEngine.Purchasing.Product> ProductFulfilled;

        void InitService(string[] productIds, string androidPublicKey, IReceiptValidator validator, bool enableDebugLogging, Action<bool> initResultCallback, BasePurchaseServiceInitializer dontDestroyCoroutineRunner);

        void AddSKUs(List<string> skus);

        bool PurchaseEnabled();

        bool HasProductDataFor(string sku);

        string GetProductPrice(string sku);

        // resultCallback(sku, product, validated, fulfil): fulfil grants and confirms the purchase; it is null unless validated.
        void PurchaseProduct(string sku, Action<string, UnityEngine.Purchasing.Product, bool, Action> resultCallback);

        /// <summary>
        /// Purchased products not yet fulfilled; pass each one to FulfillUnfulfilled to grant it.
        /// </summary>
        List<UnityEngine.Purchasing.Product> GetUnfulfilledProducts();

        void FulfillUnfulfilled(UnityEngine.Purchasing.Product p);
    }
}
