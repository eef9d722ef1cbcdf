/*
 * Sample initializer that creates itself on load for one specific application identifier only. It
 * supplies no SKUs, no Android key and no receipt validator to the base, and warns whenever the
 * SKU list or key is read.
 */
using UnityEngine;

namespace QuameVio.Purchasing.Example {
	public class ExamplePurchaseServiceInitializer : BasePurchaseServiceInitializer {
		public ExamplePurchaseServiceInitializer() {

		}

		/// <summary>
		/// Creates a new GameObject carrying this component and stores it in the base's static
		/// Instance; the base Start then begins initialization.
		/// </summary>
		[RuntimeInitializeOnLoadMethodAttribute]
		static void CreateInstance() {
			if (Application.identifier != "com.tictocgames.common") {
				return;
			}
			if (BasePurchaseServiceInitializer.Instance != null) {
				LogIt.Error (nameof (ExamplePurchaseServiceInitializer), "CreateInstance is running twice!");
			}
			GameObject servicePrefab = new GameObject (nameof (ExamplePurchaseServiceInitializer));
			Instance = servicePrefab.AddComponent<ExamplePurchaseServiceInitializer> ();
		}

        protected override string[] Skus {
            get {
                LogIt.Warn(this, "QuameVioCommon does not have Skus set up in iTunesConnect or the Google Play Dashboard yet.");
                return new string[] {};
            }
        }


        protected override string AndroidIapKey {
            get {
                LogIt.Warn(this, "QuameVioCommon does not have a AndroidIapKey yet as it is not set up in the Google Play Dashboard yet.");
                return null;
            }
        }

        protected override IReceiptValidator ReceiptValidator {
			get {
				return null;
			}
		}
	}
}
