using System;

namespace QuameVio.Purchasing
{
    // Checks a purchased product's receipt before the game grants it. PurchaseService treats a null validator,
    // an exception, a false answer or no answer within its timeout as a failed validation.
    public interface IReceiptValidator
    {
        void Validate(UnityEngine.Purchasing.Product product, Action<bool, UnityEngine.Purchasing.Product> handleValidationComplete);

        /// <summary>
        /// Drops a pending Validate request; an unanswered request counts as a failed validation.
        /// </summary>
        void CancelRequest();
    }
}
