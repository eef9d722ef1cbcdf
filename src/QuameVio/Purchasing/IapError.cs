/*
 * Defines the codes a failed purchase attempt is reported with, and converts Unity IAP's
 * PurchaseFailureReason into them. Each store reason that has a matching code maps to it, and
 * everything else becomes Unknown. The remaining codes have no store reason mapped to them here.
 */
using UnityEngine.Purchasing;

namespace QuameVio.Purchasing
{
    // Why a purchase attempt failed (iapEvent analytics "adError").
    public enum IapError
    {
        Unknown,
        MissingCallback,
        PurchasingUnavailable,
        SimultaneousIaps,
        SkuNotProvided,
        MissingProductData,
        InvalidSku,
        SkuMismatch,
        MissingVaildator,
        ValidatorException,
        FailedValidation,
        TimeOut,
        UserCancelled,
        PaymentDeclined,
        SignatureInvalid,
        DuplicateTransaction
    }

    public static class PurchaseFailureReasonExtensions
    {
        // The store's reason for a failed purchase, as an IapError.
        public static IapError ToIapError(this PurchaseFailureReason reason)
        {
            switch (reason)
            {
                case PurchaseFailureReason.PurchasingUnavailable:
                    return IapError.PurchasingUnavailable;
                // A purchase started while an earlier one is still pending is reported as
                // simultaneous purchases.
                case PurchaseFailureReason.ExistingPurchasePending:
                    return IapError.SimultaneousIaps;
                // A product the store cannot sell is reported the same way as a SKU that has no
                // product data.
                case PurchaseFailureReason.ProductUnavailable:
                    return IapError.MissingProductData;
                case PurchaseFailureReason.SignatureInvalid:
                    return IapError.SignatureInvalid;
                case PurchaseFailureReason.UserCancelled:
                    return IapError.UserCancelled;
                case PurchaseFailureReason.PaymentDeclined:
                    return IapError.PaymentDeclined;
                case PurchaseFailureReason.DuplicateTransaction:
                    return IapError.DuplicateTransaction;
                // Every other store reason becomes Unknown, so the conversion always returns a
                // code and never throws.
                default:
                    return IapError.Unknown;
            }
        }
    }
}
