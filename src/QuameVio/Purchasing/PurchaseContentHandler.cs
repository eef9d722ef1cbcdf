/*
 * Wraps Unity IAP in one process-wide instance that sets up the store, runs consumable purchases
 * one at a time, validates their receipts and hands the game a fulfillment action to run once it
 * has granted the item. InitService must run first: it binds the StoreListener handlers,
 * configures the builder and calls UnityPurchasing.Initialize, and the success handler then stores
 * the IStoreController that every later store call needs. A purchase runs as coroutines on the
 * supplied runner: PurchaseProductRoutine sets SkuInProgress,
 * PurchaseThroughStoreControllerRoutine polls two fields that the listener handlers fill, and
 * ValidatePurchaseRoutine waits for the validator. The fulfillment action confirms the pending
 * purchase, raises ProductFulfilled and clears SkuInProgress and the persisted attempt id, so no
 * further purchase can start until it has run. Purchases that arrive with no matching
 * SkuInProgress are validated separately and parked in UnfulfilledConsumables for
 * FulfillUnfulfilled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuameVio.Purchasing
{
	public class PurchaseService : IPurchaseService
	{
		/// <summary>
		/// The constructor is private, so this field holds the only instance, created when the type
		/// is first used.
		/// </summary>
		private static readonly IPurchaseService MInstance = new PurchaseService();
		/// <summary>
		/// Backing delegate for ProductFulfilled. Only the fulfillment action invokes it, after
		/// checking it for null and inside a try that logs any exception a subscriber throws.
		/// </summary>
		private event Action<UnityEngine.Purchasing.Product> MProductFulfilledEvent;
		public event Action<UnityEngine.Purchasing.Product> ProductFulfilled
		{
			add { MProductFulfilledEvent += value; }
			remove { MProductFulfilledEvent -= value; }
		}
		private PurchaseService()
		{
		}
		
		public static IPurchaseService Instance
		{
			get { return MInstance; }
		}

		/// <summary>
		/// Hand-off slot from the store callback to the waiting coroutine: HandlePurchaseSuccess
		/// fills it when the product id equals SkuInProgress, and the polling loop in
		/// PurchaseThroughStoreControllerRoutine reads it and sets it back to null.
		/// </summary>
		private UnityEngine.Purchasing.Product _successfulPurchaseThatNeedsToBeValidated;
		/// <summary>
		/// KeyValuePair is a struct, so an empty slot is a default pair whose Key is null; the
		/// polling loop tests Key and resets the field to a default pair once it has taken the
		/// value.
		/// </summary>
		private KeyValuePair<UnityEngine.Purchasing.Product, UnityEngine.Purchasing.PurchaseFailureReason> _failedPurchaseThatNeedsToBeProcessed;
        /// <summary>
        /// One budget shared by the store wait and the validation wait, because both compare
        /// Time.time with PurchaseStartTime plus this value. Example: if the store answers 80 s
        /// after the purchase started, validation has about 10 s left.
        /// </summary>
        public const float TimeoutSeconds = 90f;
		
		/// <summary>
		/// productIds is read for its Length before any check, so it must not be null. The store
		/// result arrives later through the StoreListener events, which pass it to
		/// initResultCallback through DispatchInitializationCallback.
		/// </summary>
		public void InitService(string[] productIds, string androidPublicKey, IReceiptValidator validator, bool enableDebugLogging, Action<bool> initResultCallback, BasePurchaseServiceInitializer dontDestroyCoroutineRunner)
		{
			Debug.Log("**** InitService on purchase service.  ProductIds.Length = " + productIds.Length);

			// A non-empty value means this instance still has a purchase marked in progress when
			// InitService runs; that is only reported as an analytics event and does not stop
			// initialization.
			string untrackedSkuInProgress = SkuInProgress;
			if (!string.IsNullOrEmpty(untrackedSkuInProgress))
			{
				Sony.Analytics.Basic_Event("Iap");
			}
			
			// The runner is expected to survive scene changes because every purchase and
			// validation coroutine is started on it; PurchaseProduct uses it without a null check.
			CoroutineRunner = dontDestroyCoroutineRunner;
			if (CoroutineRunner == null)
			{
				LogIt.Error(this, "Need a CoroutineRunner that does not get destroyed!");
			}
			
			if (productIds.Length > 0)
			{
				for (int i = 0; i < productIds.Length; i++)
				{
					Debug.Log("**** Product - " + productIds[i]);
				}
			}

			if (initResultCallback == null)
			{
				LogIt.Error(this, "null initResultCallback");
			}
			// StoreController is set only in HandleInitializationSuccess, so this rejects a call
			// made after a completed initialization but not one made while initialization is still
			// pending.
			if (StoreController != null)
			{
				LogIt.Error(this, "Double Initialization");
				if (initResultCallback != null)
				{
					initResultCallback(false);
				}
				return;
			}
			// Only the first stored callback is kept; a later caller's callback is neither stored
			// nor invoked.
			if (InitializationCallback != null)
			{
				LogIt.Error(this, "Double InitializationCallbacks not supported");
			}
			else if (initResultCallback != null)
			{
				InitializationCallback = initResultCallback;
			}

			// A null validator is accepted here, but ValidatePurchaseRoutine then fails every
			// purchase with MissingVaildator.
			ReceiptValidator = validator;
			if (ReceiptValidator == null)
			{
				Debug.LogWarning("PurchaseService: Null ReceiptValidator. Payments won't be verified!");
			}

			
			// Must run before UnityPurchasing.Initialize below so the listener already forwards
			// the initialization result to this instance.
			BindToStoreListener();

			if (PurchasingModule == null)
			{
				// Debug: The ConfigurationBuilder needs a PurchasingModule, which provides the activated IStore instances and factory method for Products.
				// Debug: To create the ConfigurationBuilder we need a PurchasingModule 
				// Debug: Use the PurchasingModule to initialize the singleton ConfigurationBuilder instance.
				
				// This works before the ConfigurationBuilder is created
				PurchasingModule = UnityEngine.Purchasing.StandardPurchasingModule.Instance();
			}
			// Selects DeveloperUser fake-store UI mode when enableDebugLogging is true and
			// StandardUser otherwise; a module that is not a StandardPurchasingModule is logged
			// and left as it is.
			SetDebugUiMode(PurchasingModule, enableDebugLogging);

			if (ConfigurationBuilder == null)
			{
				// Debug: We can choose our store by providing IPurchasingModules to the ConfigurationBuilder
				ConfigurationBuilder = UnityEngine.Purchasing.ConfigurationBuilder.Instance(PurchasingModule);
			}
			// The public key is applied only when Configure returns a configuration; a null result
			// is logged and initialization carries on without it.
			GooglePlayConfiguration = ConfigurationBuilder.Configure<UnityEngine.Purchasing.IGooglePlayConfiguration>();
			if (GooglePlayConfiguration == null)
			{
				LogIt.Error(this, "Received null GooglePlayConfiguration");
			}
			else
			{
				GooglePlayConfiguration.SetPublicKey(androidPublicKey);
			}

			// Debug: Add each of our products to the builder
			AddProductIds(ConfigurationBuilder, productIds);

			// Marks the start so GetProductData can report how long initialization has been
			// pending while StoreController is still null.
			InitializationTimeStart = Time.time;
			// Debug: And finally
			UnityEngine.Purchasing.UnityPurchasing.Initialize(StoreListener, ConfigurationBuilder);
		}

		/// <summary>
		/// Fetches extra consumable products after initialization; StoreController is dereferenced
		/// without a check, so this needs a completed initialization. Null or empty entries are
		/// logged and skipped, and each remaining sku becomes a Consumable definition.
		/// </summary>
		public void AddSKUs(List<String> skus)
		{
			if (skus == null || skus.Count <= 0)
			{
				LogIt.Error(this, "No skus to add.");
				return;
			}
			HashSet<UnityEngine.Purchasing.ProductDefinition> productDefinitionsToAdd = new HashSet<UnityEngine.Purchasing.ProductDefinition>();
			for (int i = 0; i < skus.Count; i++)
			{
				var skuToAdd = skus[i];
				if (string.IsNullOrEmpty(skuToAdd))
				{
					LogIt.Error(this, "AddSkus encountered a null or empty sku.");
					continue;
				}

				UnityEngine.Purchasing.ProductDefinition productDefinitionToAdd = new UnityEngine.Purchasing.ProductDefinition(skuToAdd, UnityEngine.Purchasing.ProductType.Consumable);
				productDefinitionsToAdd.Add(productDefinitionToAdd);
			}
			// The outcome reaches only the two log handlers below; the caller of AddSKUs is not
			// told whether the fetch worked.
			StoreController.FetchAdditionalProducts(productDefinitionsToAdd, OnProductsFetchedSuccess, OnProductsFetchedFailed);
		}

		private void OnProductsFetchedFailed(UnityEngine.Purchasing.InitializationFailureReason errorReason)
		{
			LogIt.Error(this, "Unable to fetch new skus. Received " + errorReason);
		}

		private void OnProductsFetchedSuccess()
		{
			Debug.Log("PurchaseService: Successfully ran AddSKUs");
		}

		/// <summary>
		/// Each handler is removed before it is added, so repeated calls still leave exactly one
		/// subscription per event.
		/// </summary>
		private void BindToStoreListener()
		{
			StoreListener.InitializationFailed -= HandleInitializationFailed;
			StoreListener.InitializationFailed += HandleInitializationFailed;
			StoreListener.InitializationSucceeded -= HandleInitializationSuccess;
			StoreListener.InitializationSucceeded += HandleInitializationSuccess;
			StoreListener.PurchaseSuccess -= HandlePurchaseSuccess;
			StoreListener.PurchaseSuccess += HandlePurchaseSuccess;
			StoreListener.PurchaseFailed -= HandlePurchaseFailure;
			StoreListener.PurchaseFailed += HandlePurchaseFailure;
		}

		/// <summary>
		/// Records a failure only when it belongs to the sku now in progress. With no sku in
		/// progress, or a different id, it is logged and dropped, and the polling loop is not
		/// released by it.
		/// </summary>
		private void HandlePurchaseFailure(UnityEngine.Purchasing.Product failed, UnityEngine.Purchasing.PurchaseFailureReason reason)
		{
			if (failed == null || failed.definition == null || string.IsNullOrEmpty(failed.definition.id))
			{
				LogIt.Error(this, "HandlePurchaseFailure is missing product data");
				return;
			}
			if (string.IsNullOrEmpty(SkuInProgress))
			{
				LogIt.Error(this, "Unexpected missing SkuInProgress");
				return;
			}
			if (failed.definition.id != SkuInProgress)
			{
				LogIt.Error(this, "Unexpected failed purchase and SkuInProgress mismatch");
				return;
			}
			var failedInfo = new KeyValuePair<UnityEngine.Purchasing.Product, UnityEngine.Purchasing.PurchaseFailureReason>(failed, reason);
			
			// The polling loop in PurchaseThroughStoreControllerRoutine picks this up on its next
			// frame and resets it.
			_failedPurchaseThatNeedsToBeProcessed = failedInfo;
		}

		/// <summary>
		/// A success for the sku in progress goes to the polling loop; a success for any other
		/// product goes through separate validation and ends up in UnfulfilledConsumables.
		/// </summary>
		private void HandlePurchaseSuccess(UnityEngine.Purchasing.Product p)
        {
            if (p == null || p.definition == null || string.IsNullOrEmpty(p.definition.id))
            {
                LogIt.Error(this, "HandlePurchaseSuccess received a null p");
                return;
            }
            Debug.Log("Product Success for " + p.definition.id + " transaction " + p.transactionID + " . Still need to fulfill!");
            if (!string.IsNullOrEmpty(SkuInProgress) && SkuInProgress == p.definition.id)
            {
                _successfulPurchaseThatNeedsToBeValidated = p;
                return;
            }
            // Wild Successful Purchase, neither app, nor store with started
            // Verify this fulfillment and report out
            // This is likely the result of a badly terminated IAP Transaction. It should be complete and fulfilled.
            Debug.Log("Candidate for an interrupted IAP. Sku: " + p.definition.id);

            // Without a runner an untracked purchase cannot be validated, so it is only logged and
            // never parked.
            if (CoroutineRunner == null)
            {
                LogIt.Error(this, "No CoroutineRunner to validate interrupted IAP for sku " + p.definition.id);
                return;
            }
            CoroutineRunner.StartCoroutine(ValidateInterruptedPurchaseRoutine(p));
        }

        /// <summary>
        /// Validates a purchase that no local attempt is waiting for and, if it passes, parks it
        /// with a fulfillment action that has no attempt id. When no purchase is in progress it
        /// resets PurchaseStartTime so the shared timeout counts from now; otherwise the deadline
        /// of the running purchase applies.
        /// </summary>
        private IEnumerator ValidateInterruptedPurchaseRoutine(UnityEngine.Purchasing.Product p)
        {
            if (string.IsNullOrEmpty(SkuInProgress))
            {
                PurchaseStartTime = Time.time;
            }
            bool validationWasSuccessful = false;
            // Waits for the nested coroutine to finish; only the success flag from its callback is
            // kept.
            yield return CoroutineRunner.StartCoroutine(ValidatePurchaseRoutine(p, (succ, prod, err) => { validationWasSuccessful = succ; }));
            if (!validationWasSuccessful)
            {
                LogIt.Error(this, "Interrupted IAP failed validation. Sku: " + p.definition.id);
                yield break;
            }
            // Keyed by the Product instance; the game finds it through GetUnfulfilledProducts and
            // completes it with FulfillUnfulfilled.
            UnfulfilledConsumables[p] = CreateFulfillmentAction(p, null);
        }

		/// <summary>
		/// Builds the closure the game runs after granting the item. It captures p and
		/// purchaseAttemptId and reads SkuInProgress only when it runs, then records analytics,
		/// drops p from UnfulfilledConsumables, confirms the pending purchase, notifies
		/// subscribers, records analytics again and clears the attempt state.
		/// </summary>
		private Action CreateFulfillmentAction(UnityEngine.Purchasing.Product p, string purchaseAttemptId)
		{
			Action fulfillmentAction = () => {
				// For a parked purchase run while no purchase is in progress, SkuInProgress is
				// empty, so this branch runs and both analytics steps report "UnknownAttemptId".
				if (p.definition.id != SkuInProgress)
				{
					LogIt.Error(this, "How are we fulfilling sku " + p.definition.id + " which does not match SkuInProgress " + SkuInProgress);
					purchaseAttemptId = "UnknownAttemptId";
				}
				Sony.Analytics.IAP_STEP(purchaseAttemptId, p.definition.id, IapStep.GameHasFulfilled);
				if (UnfulfilledConsumables.ContainsKey(p))
				{
					UnfulfilledConsumables.Remove(p);
				}
				Debug.Log("Confirming fulfillment of sku: " + p.definition.id);
				// Confirmation happens before subscribers are notified, so an exception from a
				// subscriber, which is caught below, does not undo it.
				StoreController.ConfirmPendingPurchase(p);
				if (MProductFulfilledEvent == null)
				{
					if (!Application.isEditor)
					{
						LogIt.Error(this, "Nothing is listening to ProductFulfilled from PurchaseService " + GetHashCode() + " . We should report purchases!");
					}
				}
				else
				{
					try
					{
						MProductFulfilledEvent(p);
					}
					catch (Exception e)
					{
						LogIt.Error(this, "Received fulfilledEventException " + e + ": " + e.Message);
					}
				}
				Sony.Analytics.IAP_STEP(purchaseAttemptId, p.definition.id, IapStep.FulfillmentReportedToUnityIap);
				// Deleting the persisted attempt id marks the attempt finished, so the next
				// PurchaseProductRoutine does not find a leftover key.
				SecurePlayerPrefs.DeleteKey(PlayerPrefsPurchaseAttemptIdKey);
				// Clearing releases the one-purchase-at-a-time guard in PurchaseProductRoutine. If
				// SkuInProgress is already empty, the setter logs an error but still stores null.
				SkuInProgress = null;
			};
			return fulfillmentAction;
		}

        /// <summary>
        /// Runs the receipt validator and, after the null check on validationCallback, reports
        /// exactly once on every path. The validator answers through validationResultCallback,
        /// which sets the two flags this coroutine polls once per frame.
        /// </summary>
        private IEnumerator ValidatePurchaseRoutine(UnityEngine.Purchasing.Product p, Action<bool, UnityEngine.Purchasing.Product, IapError?> validationCallback)
        {
			if (validationCallback == null)
			{
				LogIt.Error(this, "null validationCallback");
				yield break;
			}
			if (p == null || p.definition == null || string.IsNullOrEmpty(p.definition.id))
			{
				LogIt.Error(this, "Missing product information for validation");
				validationCallback(false, p, IapError.InvalidSku);
				yield break;
			}
            Debug.Log("PurchaseService: Starting to validate " + p.definition.id);
            bool success = false;
            if (ReceiptValidator == null)
            {
                LogIt.Error(this, "null ReceiptValidator. Failing validation!");
				validationCallback(false, p, IapError.MissingVaildator);
				yield break;
			}
            bool validationFinished = false;
            Action<bool, UnityEngine.Purchasing.Product> validationResultCallback =
                (bool succ, UnityEngine.Purchasing.Product prod) =>
                {
                    success = succ;
                    // A mismatched product is only logged; success is still reported for p.
                    if (!prod.Equals(p))
                    {
                        LogIt.Error(this, "Validation had a mismatched product error.");
                    }
                    validationFinished = true;
                };
            try
            {
                // A synchronous exception from Validate fails the routine with ValidatorException
                // and skips the wait.
                ReceiptValidator.Validate(p, validationResultCallback);
                Debug.Log("Validated " + p.definition.id + " transaction " + p.transactionID);
            }
            catch (Exception e)
            {
                LogIt.Error(this, "ReceiptValidator gave us " + e + ": " + e.Message);
				validationCallback(false, p, IapError.ValidatorException);
				yield break;
            }

            // The deadline counts from PurchaseStartTime, not from the start of validation.
            // Example: PurchaseStartTime 100 and validation starting at 150 make the loop stop
            // once Time.time passes 190.
            while (!validationFinished && Time.time <= PurchaseStartTime + TimeoutSeconds)
            {
                yield return null;
            }
            // A timeout and a negative answer are both reported as TimeOut; CancelRequest is
            // called only when the validator never answered.
            if (!validationFinished || !success)
            {
                if (!validationFinished)
                {
                    ReceiptValidator.CancelRequest();
				}
                validationCallback(false, p, IapError.TimeOut);
				yield break;
			}
			validationCallback(true, p, null);
		}

        /// <summary>
        /// Returns a copy of the keys, so a caller can call FulfillUnfulfilled, which removes
        /// entries, while looping over the list.
        /// </summary>
        public List<UnityEngine.Purchasing.Product> GetUnfulfilledProducts()
        {
            var localList = new List<UnityEngine.Purchasing.Product>(UnfulfilledConsumables.Keys);
            return localList;
        }

        /// <summary>
        /// Runs the stored action for a parked product and removes the entry. Lookup uses the
        /// Product as a dictionary key, so the caller should pass an instance taken from
        /// GetUnfulfilledProducts. Any exception, including one from the action, is logged and not
        /// rethrown.
        /// </summary>
        public void FulfillUnfulfilled(UnityEngine.Purchasing.Product p)
        {
            string sku = (p != null && p.definition != null) ? p.definition.id : String.Empty;
            Debug.Log("FulfillUnfulfilled(" + sku + ")");
            try
            {
                if (p == null)
                {
                    LogIt.Error(this, "null p");
                    return;
                }
                Action fulfillingAction;
                if (UnfulfilledConsumables.TryGetValue(p, out fulfillingAction))
                {
                    if (fulfillingAction == null)
                    {
                        LogIt.Error(this, "null fulfillingAction");
                    }
                    else
                    {
                        fulfillingAction();
                        Debug.Log("Not an error! Just ran fulfillingAction for " + sku + ". This should complete this IAP!");
                    }
                    // The action already removes its own entry; this Remove also covers an entry
                    // whose action is null.
                    UnfulfilledConsumables.Remove(p);
                }
                else
                {
                    var productId = p.definition != null ? p.definition.id : "null";
                    LogIt.Error(this, "Can't find unfulfilled product for sku " + productId);
                }
            }
            catch (Exception e)
            {
                LogIt.Error(this, "FulfillUnfulfilled received " + e + ": " + e.Message);
            }
        }

        /// <summary>
        /// Products validated outside a tracked purchase, each mapped to the action that confirms
        /// and reports it.
        /// </summary>
        private readonly Dictionary<UnityEngine.Purchasing.Product, Action> UnfulfilledConsumables = new Dictionary<UnityEngine.Purchasing.Product, Action>();

        /// <summary>
        /// Null until HandleInitializationSuccess; store-dependent methods either check it or
        /// require a completed initialization.
        /// </summary>
        private UnityEngine.Purchasing.IStoreController StoreController;
        private UnityEngine.Purchasing.IExtensionProvider ExtensionProvider;
        /// <summary>
        /// Readonly and created with the instance, so BindToStoreListener always binds the same
        /// listener that is passed to UnityPurchasing.Initialize.
        /// </summary>
        private readonly StoreListener StoreListener = new StoreListener();
        private Action<bool> InitializationCallback;
		private UnityEngine.Purchasing.IGooglePlayConfiguration GooglePlayConfiguration;
		private UnityEngine.Purchasing.ConfigurationBuilder ConfigurationBuilder;
		private UnityEngine.Purchasing.Extension.IPurchasingModule PurchasingModule;
        private IReceiptValidator ReceiptValidator;
        private BasePurchaseServiceInitializer CoroutineRunner;
        /// <summary>
        /// Stays -1 until InitService reaches Initialize; GetProductData uses the sign to tell "not
        /// started" from "still pending".
        /// </summary>
        private float InitializationTimeStart = -1;
		
        /// <summary>
        /// Persisted key for the GUID of the current attempt: written when a purchase starts and
        /// deleted when it fails or is fulfilled, so a key found at the start of a purchase means
        /// an earlier attempt never finished.
        /// </summary>
        const string PlayerPrefsPurchaseAttemptIdKey = "PurchaseAttemptId";

		// The purpose here is to allow fulfillment to log error if we somehow lost context from Unity or CoroutineRunner.StartCoroutine
		// We're relying on the fact that Unity only allows one IAP at a time.
		private string m_skuInProgress;
		/// <summary>
		/// The setter never blocks: clearing an empty value and overwriting a non-empty one are
		/// both logged as errors and then applied.
		/// </summary>
		private string SkuInProgress
		{
			get
			{
				return m_skuInProgress;
			}
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					if (string.IsNullOrEmpty(m_skuInProgress))
					{
						LogIt.Error(this, "Why are we attempting to clear SkuInProgress when there is no sku already in progress?");
					}
					m_skuInProgress = value;
				}
				else
				{
					if (!string.IsNullOrEmpty(m_skuInProgress))
					{
						LogIt.Error(this, "Why are we overwriting existing SkuInProgress " + m_skuInProgress + " with " + value + "?");
					}
					m_skuInProgress = value;
				}
			}
		}

		/// <summary>
		/// Start of the shared timeout used by the store polling loop and by validation; set when a
		/// purchase starts and by ValidateInterruptedPurchaseRoutine when no purchase is active.
		/// </summary>
		private float PurchaseStartTime;

        /// <summary>
        /// Keeps the first controller it receives; a repeat call is logged and the existing
        /// controller stays, but the extension provider is replaced and the callback runs again. An
        /// exception, for example from a null extensionProvider, is logged and no callback is
        /// dispatched.
        /// </summary>
        private void HandleInitializationSuccess(UnityEngine.Purchasing.IStoreController storeController, UnityEngine.Purchasing.IExtensionProvider extensionProvider)
        {
            try
            {
                if (StoreController != null)
                {
                    LogIt.Error(this, "Double HandleInitializationSuccess! StoreController is not null yet we received a new storeController " + storeController + ". StoreController.Equals(storeController) returns " + StoreController.Equals(storeController));
                }
                if (StoreController == null || (storeController != null && StoreController == null))
                {
                    StoreController = storeController;
                }
                ExtensionProvider = extensionProvider;
                ExtensionProvider.GetExtension<UnityEngine.Purchasing.IAppleExtensions>();
                if (StoreController == null)
                {
                    LogIt.Error(this, "Received null storeController");
                    DispatchInitializationCallback(false);
                }
                else
                {
                    Debug.Log("PurchaseService.HandleInitializationSuccess");
                    DispatchInitializationCallback(true);
                }
            }
            catch (Exception e)
            {
                LogIt.Error(this, "HandleInitializationSuccess got " + e + ": " + e.Message);
            }
        }

        /// <summary>
        /// Unity IAP gives no failure reason through this handler, so only the bundle id is logged
        /// before false is dispatched.
        /// </summary>
        private void HandleInitializationFailed()
        {
            Debug.LogWarning("PurchaseService: Initialization failed for bundle id " + Application.identifier);
			DispatchInitializationCallback(false);
        }

        /// <summary>
        /// Exceptions from the caller's callback are caught and logged, so they do not propagate
        /// back into the store listener that raised the event.
        /// </summary>
        private void DispatchInitializationCallback(bool success)
        {
            try
            {
                if (InitializationCallback == null)
                {
                    LogIt.Error(this, "Initialized but no one is listening");
                }
                else
                {
                    InitializationCallback(success);
                }
            }
            catch (Exception e)
            {
                LogIt.Error(this, "DispatchInitializationCallback got " + e + ": " + e.Message);
            }
        }

		private void SetDebugUiMode(UnityEngine.Purchasing.Extension.IPurchasingModule purchasingModule, bool enableDebugLogging)
		{
			UnityEngine.Purchasing.StandardPurchasingModule standardPurchasingModule = purchasingModule as UnityEngine.Purchasing.StandardPurchasingModule;
			if (standardPurchasingModule == null)
			{
				LogIt.Error(this, "Did not recieve a StandardPurchasingModule");
				return;
			}
			var fakeStoreMode = enableDebugLogging ? UnityEngine.Purchasing.FakeStoreUIMode.DeveloperUser : UnityEngine.Purchasing.FakeStoreUIMode.StandardUser;
			standardPurchasingModule.useFakeStoreUIMode = fakeStoreMode;
		}

		/// <summary>
		/// Skips null or empty ids and ids already in configurationBuilder.products, scanning that
		/// list once for each id. Example: ["a", "a", "b"] adds a and b as Consumable and logs
		/// "Double adding a".
		/// </summary>
		private void AddProductIds(UnityEngine.Purchasing.ConfigurationBuilder configurationBuilder, string[] productIds)
		{
            try
            {
                if (configurationBuilder == null)
                {
                    LogIt.Error(this, "Cannot add products to a null configurationBuilder");
                    return;
                }
                if (productIds == null || productIds.Length <= 0)
                {
                    LogIt.Error(this, "No products to add to configurationBuilder");
                    return;
                }
                for (int i = 0; i < productIds.Length; ++i)
                {
                    var id = productIds[i];
                    if (string.IsNullOrEmpty(id))
                    {
                        LogIt.Error(this, "Received a null or empty sku");
                        continue;
                    }
                    bool storeAlreadyKnowsAboutThis = false;
                    foreach (var alreadyKnownId in configurationBuilder.products)
                    {
                        if (alreadyKnownId.id == id)
                        {
                            LogIt.Error(this, "Double adding " + id);
                            storeAlreadyKnowsAboutThis = true;
                            break;
                        }
                    }
                    if (!storeAlreadyKnowsAboutThis)
                    {
                        configurationBuilder.AddProduct(id, UnityEngine.Purchasing.ProductType.Consumable);
                    }
                }
            }
            catch (Exception e)
            {
                LogIt.Error(this, "AddProductIds got " + e + ": " + e.Message);
            }
        }
		
		/// <summary>
		/// True only when a controller exists and has at least one product; network reachability
		/// only decides which warning is logged.
		/// </summary>
		public bool PurchaseEnabled()
		{
            if (StoreController == null)
            {
                if (Application.internetReachability != NetworkReachability.NotReachable)
                {
                    LogIt.Warn(this, "PurchaseEnabled is false because of a null StoreController.");
                }
                else
                {
                    Debug.LogWarning("**** PurchaseEnabled() false because null StoreController or internet not reachable.");
                }
                return false;
            }
			UnityEngine.Purchasing.Product[] products = StoreController != null && StoreController.products != null ? StoreController.products.all : null;
			if (products == null || products.Length <= 0)
			{
				LogIt.Error(this, "missing products");
                Debug.LogWarning("**** PurchaseEnabled() false because no products.");
                return false;
			}
			return true;
		}

		/// <summary>
		/// A missing product is logged here as well as in GetProductData, so a failed check
		/// produces two log entries.
		/// </summary>
		public bool HasProductDataFor(string sku)
		{
			UnityEngine.Purchasing.Product productData = GetProductData(sku);
			if (productData == null)
			{
				LogIt.Error(this, "Cannot find product data for " + sku);
			}
			return productData != null;
		}
        
		/// <summary>
		/// Returns the store's localized price string, or null for an empty sku, missing product
		/// data or any exception.
		/// </summary>
		public string GetProductPrice(string sku)
		{
			try
			{
                if (string.IsNullOrEmpty(sku))
				{
					LogIt.Error(this, "Cannot get price of a null or empty sku");
					return null;
				}
				UnityEngine.Purchasing.Product productData = GetProductData(sku);
				if (productData == null || productData.metadata == null)
				{
					LogIt.Error(this, "Cannot find product data for sku " + sku + ". Time.frameCount: " + Time.frameCount);
					return null;
				}
				return productData.metadata.localizedPriceString;
			}
			catch (Exception e)
			{
                LogIt.Error(this, "GetProductPrice received " + e + ": " + e.Message);
                return null;
			}
		}
		
		/// <summary>
		/// Shared lookup that returns null for an empty sku, an uninitialized controller or a
		/// missing product collection, and otherwise returns WithID's result; callers treat null as
		/// an unknown product.
		/// </summary>
		private UnityEngine.Purchasing.Product GetProductData(string sku)
		{
			try
			{
				if (string.IsNullOrEmpty(sku))
				{
					LogIt.Error(this, "null or empty itemId");
					return null;
				}
				if (StoreController == null)
				{
					if (InitializationTimeStart < 0)
					{
						LogIt.Error(this, "No product data because we have not started initialization");
					}
					else
					{
						var timeSinceInitAttempt = Time.time - InitializationTimeStart;
						LogIt.Error(this, "No product data because we have not initialized. Started initialization " + timeSinceInitAttempt + " seconds ago.");
					}
					return null;
				}
				if (StoreController.products == null)
				{
					LogIt.Error(this, "missing product data");
					return null;
				}
				return StoreController.products.WithID(sku);
			}
			catch (Exception e)
			{
                LogIt.Error(this,"GetProductData recieved " + e + ": " + e.Message);
                return null;
			}
		}

        /// <summary>
        /// Returns at once; the outcome reaches resultCallback later with the sku, the product, a
        /// success flag and, on success only, the fulfillment action the game must run.
        /// </summary>
        public void PurchaseProduct(string sku, Action<string, UnityEngine.Purchasing.Product, bool, Action> resultCallback)
        {
            CoroutineRunner.StartCoroutine(PurchaseProductRoutine(sku, resultCallback));
        }

        /// <summary>
        /// Each attempt gets a new GUID that is persisted and used to tag every analytics step.
        /// Every exit before the store is asked deletes the persisted id, and every failure after
        /// SkuInProgress is set clears it too.
        /// </summary>
        private IEnumerator PurchaseProductRoutine(string sku, Action<string, UnityEngine.Purchasing.Product, bool, Action> resultCallback)
        {
            var attemptId = Guid.NewGuid();
            var attemptIdString = attemptId.ToString();
            if (SecurePlayerPrefs.HasKey(PlayerPrefsPurchaseAttemptIdKey))
            {
                LogIt.Error(this, "Already had an incomplete purchase going?");
            }
            SecurePlayerPrefs.SetString(PlayerPrefsPurchaseAttemptIdKey, attemptIdString);

            Sony.Analytics.IAP_STEP(attemptIdString, sku, IapStep.IapRequested);

            if (resultCallback == null)
            {
                LogIt.Error(this, "null resultCallback");
                Sony.Analytics.IAP_FAILED(attemptIdString, sku, IapStep.SendingToUnityIap, IapError.MissingCallback);
                SecurePlayerPrefs.DeleteKey(PlayerPrefsPurchaseAttemptIdKey);
				yield break;
            }
            
            bool purchaseWasSuccessful = false;
			UnityEngine.Purchasing.Product p = null;
			IapError? error = null;
			Action<bool, UnityEngine.Purchasing.Product, IapError?> statusCallback = (succ, prod, err) =>
			{
				purchaseWasSuccessful = succ;
				p = prod;
				error = err;
			};

            // This check only records analytics and does not return; when the cause is a null
            // StoreController, the HasProductDataFor check below ends the attempt.
            if (!PurchaseEnabled())
            {
                LogIt.Error(this, "Purchasing not enabled.");
                Sony.Analytics.IAP_FAILED(attemptIdString, sku, IapStep.SendingToUnityIap, IapError.PurchasingUnavailable);
            }

            // Enforces one purchase at a time: SkuInProgress stays set from here until failure or
            // until the fulfillment action runs.
            if (!string.IsNullOrEmpty(SkuInProgress))
            {
                LogIt.Error(this, "Already attempting to purchase. Cannot start another purchase.");
                resultCallback(sku, null, false, null);
                Sony.Analytics.IAP_FAILED(attemptIdString, sku, IapStep.SendingToUnityIap, IapError.SimultaneousIaps);
                SecurePlayerPrefs.DeleteKey(PlayerPrefsPurchaseAttemptIdKey);
				yield break;
			}

			if (string.IsNullOrEmpty(sku))
			{
				LogIt.Error(this, "null or empty sku");
				resultCallback(sku, null, false, null);
				Sony.Analytics.IAP_FAILED(attemptIdString, sku, IapStep.SendingToUnityIap, IapError.SkuNotProvided);
				SecurePlayerPrefs.DeleteKey(PlayerPrefsPurchaseAttemptIdKey);
                yield break;
			}

			if (!HasProductDataFor(sku))
			{
				LogIt.Error(this, "Product " + sku + " doesn't exist or was not loaded on initialization");
				resultCallback(sku, null, false, null);
				Sony.Analytics.IAP_FAILED(attemptIdString, sku, IapStep.SendingToUnityIap, IapError.MissingProductData);
				SecurePlayerPrefs.DeleteKey(PlayerPrefsPurchaseAttemptIdKey);
                yield break;
			}
            // Set only after every check above has passed, so those early exits never have to
            // clear it; PurchaseStartTime starts the shared TimeoutSeconds budget.
            SkuInProgress = sku;
            PurchaseStartTime = Time.time;
					
			Sony.Analytics.IAP_STEP(attemptIdString, sku, IapStep.SendingToUnityIap);

			// statusCallback writes the captured locals, which are read once this nested coroutine
			// has finished.
			yield return CoroutineRunner.StartCoroutine(PurchaseThroughStoreControllerRoutine(sku, statusCallback));

            // A timeout reaches this branch with error TimeOut and a null product; a store failure
            // carries the converted failure reason.
            if (!purchaseWasSuccessful || p == null || p.definition == null || string.IsNullOrEmpty(p.definition.id))
            {
                if (!error.HasValue)
				{
					LogIt.Error(this, "Failed but we have no error.");
					error = IapError.Unknown;
				}
				Sony.Analytics.IAP_FAILED(attemptIdString, sku, IapStep.UnityIapSuccess, error.Value);
                if ((resultCallback != null))
                {
                    try
                    {
                        resultCallback(sku, p, false, null);
                    }
                    catch (Exception e)
                    {
                        LogIt.Error(this, "resultCallbackException " + e + ": " + e.Message);
                    }
                }
                SkuInProgress = null;
                SecurePlayerPrefs.DeleteKey(PlayerPrefsPurchaseAttemptIdKey);
                yield break;
            }

            #region IAP Succeeded

            try
            {
                Sony.Analytics.Iap_Event(p);
            }
            catch
            {
                LogIt.Error(this, "Iap_Event");
            }

            // Guards against a store result for a different sku than the one this attempt
            // registered.
            if (p.definition.id != SkuInProgress)
            {
                Sony.Analytics.IAP_FAILED(attemptIdString, sku, IapStep.UnityIapSuccess, IapError.SkuMismatch);
                LogIt.Error(this, "Mismatched resultCallback product. Got " + p.definition.id + " but expected " + SkuInProgress);
                try
                {
                    resultCallback(sku, p, false, null);
                }
                catch (Exception e)
                {
                    LogIt.Error(this, "Received skuMismatch " + e + ": " + e.Message);
                }
				SecurePlayerPrefs.DeleteKey(PlayerPrefsPurchaseAttemptIdKey);
				SkuInProgress = null;
				yield break;
            }

            Sony.Analytics.IAP_STEP(attemptIdString, sku, IapStep.UnityIapSuccess);
			bool validationWasSuccessful = false;
			UnityEngine.Purchasing.Product validatedProduct = null;
			IapError? validationError = null;
			Action<bool, UnityEngine.Purchasing.Product, IapError?> validationCallback = (succ, prod, err) =>
			{
				validationWasSuccessful = succ;
				validatedProduct = prod;
				validationError = err;
			};
			Sony.Analytics.IAP_STEP(attemptIdString, sku, IapStep.SendingToValidate);
			// Validation uses whatever is left of the budget that started at PurchaseStartTime.
			yield return CoroutineRunner.StartCoroutine(ValidatePurchaseRoutine(p, validationCallback));
			
			// Besides a positive result, the validated product's id must still equal
			// SkuInProgress.
			if (!validationWasSuccessful || validatedProduct == null || validatedProduct.definition == null || validatedProduct.definition.id != SkuInProgress)
			{
				resultCallback(sku, p, false, null);
				IapError err = IapError.FailedValidation;
				if (validationError.HasValue)
				{
					err = validationError.Value;
				}
				Sony.Analytics.IAP_FAILED(attemptIdString, sku, IapStep.TellGameToFulfill, err);
				SecurePlayerPrefs.DeleteKey(PlayerPrefsPurchaseAttemptIdKey);
				var productId = (validatedProduct != null && validatedProduct.definition != null) ? validatedProduct.definition.id : "null";
				LogIt.Error(this, "failed validation callback. validationWasSuccessful: " + validationWasSuccessful + ", validatedProduct.definition.id: " + productId);
				SkuInProgress = null;
			}
			else
			{
				Sony.Analytics.IAP_STEP(attemptIdString, sku, IapStep.TellGameToFulfill);
				// On success SkuInProgress and the persisted attempt id stay set; only running the
				// returned action confirms the purchase and lets the next purchase start.
				resultCallback(sku, p, true, CreateFulfillmentAction(p, attemptIdString));
			}
            #endregion
        }

        /// <summary>
        /// Starts the store purchase and checks the two hand-off fields once per frame, testing
        /// success before failure. If neither arrives before PurchaseStartTime plus TimeoutSeconds,
        /// it reports failure with a null product and TimeOut.
        /// </summary>
        private IEnumerator PurchaseThroughStoreControllerRoutine(string sku, Action<bool, UnityEngine.Purchasing.Product, IapError?> resultCallback)
        {
            if (resultCallback == null)
            {
                LogIt.Error(this, "null resultCallback");
                yield break;
            }

            Sony.Analytics.Basic_Event("SkuIapAttempt");

            SecurePlayerPrefs.SetString("SkuIapInProgress", sku);
            Debug.Log("Initiating Purchase");
            StoreController.InitiatePurchase(sku);
            while (Time.time < (PurchaseStartTime + TimeoutSeconds))
            {
                if (_successfulPurchaseThatNeedsToBeValidated != null)
                {
                    var productThatNeedsToBeValidated = _successfulPurchaseThatNeedsToBeValidated;
                    // Cleared before the callback so the next purchase does not see this product
                    // again.
                    _successfulPurchaseThatNeedsToBeValidated = null;

                    Sony.Analytics.Basic_Event("SkuIapSuccess");
                    
                    resultCallback(true, productThatNeedsToBeValidated, null);
                    Debug.Log("Got IAP successful result");
                    yield break;
                }
                if (_failedPurchaseThatNeedsToBeProcessed.Key != null)
                {
                    var productThatNeedsToBeValidated = _failedPurchaseThatNeedsToBeProcessed.Key;
                    var returnStatus = _failedPurchaseThatNeedsToBeProcessed.Value;
                    Sony.Analytics.Basic_Event("SkuIapFailure" + returnStatus);
                    // Resetting to a default pair makes Key null, which marks the slot empty for
                    // the next purchase.
                    _failedPurchaseThatNeedsToBeProcessed = new KeyValuePair<UnityEngine.Purchasing.Product, UnityEngine.Purchasing.PurchaseFailureReason>();
                    resultCallback(false, productThatNeedsToBeValidated, returnStatus.ToIapError());
                    Debug.Log("Got IAP failed result");
                    yield break;
                }
                yield return null;
            }
            LogIt.Error(this, "Purchase timed out!");
            Sony.Analytics.Basic_Event("SkuIapTimeout");
            resultCallback(false, null, IapError.TimeOut);
        }
	}
}
