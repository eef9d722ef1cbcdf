/*
 * Adapts the IapVerification singleton, whose callback takes only a bool, to the two-argument
 * callback of IReceiptValidator. A closure captures the product for the result. Cancelling only
 * sets a flag on that same singleton.
 */
using System;
using Sony;
using QuameVio.Purchasing;
using UnityEngine.Purchasing;

namespace QuameVio.Lannodex
{
    public class LannodexReceiptValidator : IReceiptValidator
    {
        public void Validate(Product validatingProduct, Action<bool, Product> handleValidationComplete)
        {
            // Without a callback no result could be reported, so verification is never started.
            if (handleValidationComplete == null)
            {
                global::LogIt.Error(this, "Cannot announce validation results.");
                return;
            }

            Action<bool> validationListener =
                isValid => { handleValidationComplete.Invoke(isValid, validatingProduct); };
            IapVerification.Instance.Verify(validatingProduct, validationListener);
        }

        public void CancelRequest()
        {
            IapVerification.Instance.DoCancelRequest = true;
        }
    }
}
