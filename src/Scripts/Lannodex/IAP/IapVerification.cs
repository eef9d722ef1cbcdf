using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Sony
{
    /// <summary>
    /// The publisher's receipt verification, asked by LannodexReceiptValidator before a purchase is granted.
    /// There is no verification server in this build, so it FAILS CLOSED: every receipt is refused unless a test
    /// has set TestHookVerify. GameConstants IAP_VERIFICATION_ENABLED = 0 turns verification off: the receipt is then
    /// refused without asking anyone, since this build has no unverified purchase path.
    /// </summary>
    public class IapVerification : MonoBehaviour
    {
        public static IapVerification Instance { get; private set; }

        /// <summary>
        /// TEST HOOK. Only tests set this; nothing in start/ or src may. It stands in for the verification server:
        /// while it is set (and IAP_VERIFICATION_ENABLED is on), Verify answers with its result. Tests clear it.
        /// </summary>
        public static Func<Product, bool> TestHookVerify;

        /// <summary>
        /// Set to drop the request in progress: its callback is then never called.
        /// </summary>
        public bool DoCancelRequest { get; set; }

        public void Init()
        {
            if (Instance != null)
            {
                return;
            }

            Instance = this;
        }

        public void Verify(Product product, Action<bool> onVerified)
        {
            if (onVerified == null)
            {
                SonyLog.Error(this, "Verify has no callback to answer.");
                return;
            }

            DoCancelRequest = false;
            StartCoroutine(VerifyRoutine(product, onVerified));
        }

        IEnumerator VerifyRoutine(Product product, Action<bool> onVerified)
        {
            // the answer comes back on a later frame, as a server's would
            yield return null;

            if (DoCancelRequest)
            {
                SonyLog.Log(this, "Verification request cancelled.");
                DoCancelRequest = false;
                yield break;
            }

            bool isValid = false;
            if (product == null || product.definition == null)
            {
                SonyLog.Error(this, "Refusing a missing product.");
            }
            else if (GameConstants.GetInt(GameConstants.Keys.IapVerificationEnabled) == 0)
            {
                SonyLog.Warning(this, "IAP verification is disabled; refusing " + product.definition.id + " (no unverified purchases in this build).");
            }
            else if (TestHookVerify == null)
            {
                SonyLog.Warning(this, "No receipt verification server; refusing " + product.definition.id + ".");
            }
            else
            {
                isValid = TestHookVerify(product);
                SonyLog.Log(this, "Receipt for " + product.definition.id + " transaction " + product.transactionID + (isValid ? " verified." : " refused."));
            }

            onVerified(isValid);
        }
    }
}
