/*
 * Base for IAP setup objects. At Start it keeps itself across scenes and passes the subclass's
 * SKUs, Android key and receipt validator to PurchaseService. Whenever the result callback reports
 * failure, it retries after a growing delay.
 */
using UnityEngine;

namespace QuameVio.Purchasing {
    public abstract class BasePurchaseServiceInitializer : MonoBehaviour {
		const bool m_editorDebug = false;

		protected static BasePurchaseServiceInitializer Instance;

		int secondsToWait = 60;
        protected abstract string[] Skus { get; }

        protected abstract string AndroidIapKey { get; }

        protected abstract IReceiptValidator ReceiptValidator { get; }

        public void Start() {
			DontDestroyOnLoad (this.gameObject);
			PurchaseService.Instance.InitService(Skus, AndroidIapKey, ReceiptValidator, 
				 m_editorDebug,  HandleInitResult, this);
		}

		void HandleInitResult(bool success) {
			if (success) {
				LogIt.Log(this, "Success initializing IAP!");
			} else {
				LogIt.Error(this, "Error initializing IAP.");
				StartCoroutine(WaitThenAttemptInitializingAgain());
			}
		}

		System.Collections.IEnumerator WaitThenAttemptInitializingAgain() {
            LogIt.Log(this, "Waiting "+secondsToWait+" before attempting IAP initialization again.");
			yield return new WaitForSecondsRealtime (secondsToWait);
			// The delay grows by 60 seconds per failure (60, 120, 180 and so on) and stays at 900
			// from the fifteenth wait on.
			secondsToWait = Mathf.Clamp (secondsToWait + 60, 10, 900);
			LogIt.Log (this, "Attempting IAP initialization again.");
			PurchaseService.Instance.InitService(Skus, AndroidIapKey, ReceiptValidator, 
				m_editorDebug, HandleInitResult, this);
		}
	}
}
