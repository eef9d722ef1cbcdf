/*
 * Shows a coin store that picks one of several button layouts from a remote cohort constant,
 * assigns product SKUs to six purchase buttons and allows one in-app purchase at a time. A click
 * sets isInTransaction, which shows the loading indicator and disables the buttons, then starts a
 * three-minute timeout coroutine and asks PurchaseService to buy. The service's callback only
 * records the purchase and queues the result; Update dequeues one result per frame to grant coins,
 * save and raise PurchaseSuccessful or PurchaseFailed. The click handler, the coroutine and the
 * queue processor share isInTransaction and currentlyPurchasingSku. Start must fill m_buttons
 * before the intro, because the intro methods use every slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.ConcreteMonoBehaviours;
using QuameVio.Purchasing;
using UnityEngine;
using UnityEngine.Purchasing;
using QuameVio.Popups;

namespace QuameVio.Lannodex
{
   public class CoinStorePopup : ClosePopup
   {
      /// <summary>
      /// Holds one purchase callback so it can be handled later in Update. RunAfterFulfilling runs
      /// only after coins are granted and the game is saved.
      /// </summary>
      public struct PurchaseResultContainer
      {
         public string Sku;

         public UnityEngine.Purchasing.Product Product;

         public bool WasSuccessful;

         public System.Action RunAfterFulfilling;
      }

      [SerializeField]
      private Transform m_header;
      
      [SerializeField]
      private Transform m_background;
      
      [SerializeField]
      private Transform[] m_buttonGrids;

      // Setup
      private MivilinPurchasingButton[] m_buttons = new MivilinPurchasingButton[6];

      private bool m_isInTransaction = false;

      /// <summary>
      /// Created on first use in HandlePurchaseResult and drained one entry per frame by Update.
      /// </summary>
      public Queue<PurchaseResultContainer> purchaseResultQueue;

      // Handling
      public MivilinInventory inventory { get; set; }

      // Event Dispatching
      public event Action<string> PurchaseSuccessful
      {
         add
         {
            if (m_purchaseSuccessful != null)
            {
               LogIt.Error(this, "Adding another listener to PurchaseSuccessful");
            }
            m_purchaseSuccessful += value;
         }
         remove
         {
            m_purchaseSuccessful -= value;
         }
      }

      event Action<string> m_purchaseSuccessful;

      public event Action<string, string> PurchaseFailed
      {
         add
         {
            if (m_purchaseFailed != null)
            {
               LogIt.Error(this, "Adding another listener to PurchaseFailed");
            }
            m_purchaseFailed += value;
         }
         remove
         {
            m_purchaseFailed -= value;
         }
      }

      event Action<string, string> m_purchaseFailed;
      //In Transaction
      public bool isInTransaction
      {
         get { return m_isInTransaction; }
         private set
         {
            try
            {
               m_isInTransaction = value;
               if (m_isInTransaction)
               {
                  NewPopupService.Instance.LoadingIndicatorVisible = true;
                  DisableAllButtons();
               }
               else
               {
                  NewPopupService.Instance.LoadingIndicatorVisible = false;
                  EnableAllButtons();
               }
            }
            catch (Exception ex)
            {
               LogIt.Error(this, "set isInTransaction received " + ex + ": " + ex.Message);
            }
         }
      }

      /// <summary>
      /// SKU of the purchase in flight. It is set on click, used by the timeout to find a matching
      /// unfulfilled product, and cleared once a result is processed.
      /// </summary>
      private string currentlyPurchasingSku;

      public override void ClearListeners()
      {
         if (m_purchaseFailed != null || m_purchaseSuccessful != null)
         {
            LogIt.Warn(this, "Listeners still exist on ClearListeners");
         }
         m_purchaseFailed = null;
         m_purchaseSuccessful = null;
         base.ClearListeners();
      }

      private void Start()
      {
         // The layout must be built before SKUs are assigned, because
         // SetSegmentedProductIdsForButtons writes to the slots the layout fills.
         UpdateStoreLayout();
         try
         {
            SetSegmentedProductIdsForButtons();
            Handheld.SetActivityIndicatorStyle (AndroidActivityIndicatorStyle.Large);
         }
         catch(Exception ex)
         {
            LogIt.Error(this, "Start received " + ex + ": " + ex.Message);
         }

      }

      private void UpdateStoreLayout(){
         // Removing itself first lets this method serve as a ConstantsLoadedEvent handler without
         // running again on later loads. Removing a handler that was never added does nothing.
         GameConstants.ConstantsLoadedEvent -= UpdateStoreLayout;
         string cohort = GameConstants.GetString("COINSTORE_LAYOUT_COHORT");
         Transform displayedButtonGrid;
         for(int i = 0; i < m_buttonGrids.Length; i++){
            m_buttonGrids[i].gameObject.SetActive(false);
         }

         // Cohort "A" selects grid 1, header y 750 and background y-scale 1.0875, and "B" selects
         // grid 2 with 700 and 1.05. Any other value, including an empty one, uses grid 0 with 665
         // and scale 1, so the A and B paths need at least three grids.
         if(cohort == "A"){
            displayedButtonGrid = m_buttonGrids[1];
            m_header.localPosition = new Vector2(0, 750);

            m_background.localScale = new Vector2(1, 1.0875f);
         }
         else if(cohort == "B"){
            displayedButtonGrid = m_buttonGrids[2];
            m_header.localPosition = new Vector2(0, 700);
            m_background.localScale = new Vector2(1, 1.05f);
         }
         else{
            displayedButtonGrid = m_buttonGrids[0];
            m_header.localPosition = new Vector2(0, 665);
            m_background.localScale = new Vector2(1, 1);
         }

         displayedButtonGrid.gameObject.SetActive(true);

         int count = 0;
         // Children without a MivilinPurchasingButton are skipped, so count advances only for real
         // buttons, in hierarchy order.
         for(int i = 0; i < displayedButtonGrid.childCount; i++){
            MivilinPurchasingButton buttonScript = displayedButtonGrid.GetChild(i).GetComponent<MivilinPurchasingButton>();

            if(buttonScript != null){
               m_buttons[count] = buttonScript;
               count++;
            }
         }

         // For cohort A the first three slots rotate from [b0, b1, b2] to [b1, b2, b0]. The first
         // child therefore receives slot 2's SKU.
         if(cohort == "A"){
            MivilinPurchasingButton temp = m_buttons[0];
            m_buttons[0] = m_buttons[1];
            m_buttons[1] = m_buttons[2];
            m_buttons[2] = temp;
         }
      }

      protected override void OnIntroStart()
      {
         base.OnIntroStart();
         // Buttons are refreshed but hidden during the intro animation, and OnIntroEnd shows them
         // again.
         for (int i = 0; i < m_buttons.Length; ++i)
         {
            m_buttons[i].UpdateDisplay();
            m_buttons[i].gameObject.SetActive(false);

         }
      }

      protected override void OnIntroEnd()
      {
         try
         {
            for (int i = 0; i < m_buttons.Length; ++i)
            {
               m_buttons[i].UpdateDisplay();
               m_buttons[i].gameObject.SetActive(true);
               // Removing the handler before adding it keeps exactly one HandleButtonClick
               // subscription per button, even if OnIntroEnd runs more than once.
               m_buttons[i].Clicked -= HandleButtonClick;
               m_buttons[i].Clicked += HandleButtonClick;
            }

            // Only logs when purchasing is unavailable. The buttons stay clickable, and
            // HandleButtonClick checks again before buying.
            CheckAndReportIfIapNotReady();
            base.OnIntroEnd();
         }
         catch(Exception ex)
         {
            LogIt.Error(this, "OnIntroEnd received " + ex + ": " + ex.Message);
         }
      }

      private void CheckAndReportIfIapNotReady()
      {
         try
         {
            if (!PurchaseService.Instance.PurchaseEnabled())
            {
               LogIt.Error(this, "Purchasing not ready.");
            }
         }
         catch (Exception ex)
         {
            LogIt.Error(this, "CheckAndReportIfIapNotReady received " + ex + ": " + ex.Message);
         }
      }

      protected override void OnOutroStart()
      {
         try
         {
            if (isInTransaction)
            {
               LogIt.Warn(this, "OnOutroStart while isInTransaction");
            }
            // Forcing the flag off hides the loading indicator when the popup leaves. A purchase
            // result that arrives later is still queued by HandlePurchaseResult.
            isInTransaction = false;
            for (int i = 0; i < m_buttons.Length; ++i)
            {
               m_buttons[i].Clicked -= HandleButtonClick;
               m_buttons[i].gameObject.SetActive(false);
            }

            base.OnOutroStart();
         }
         catch (Exception ex)
         {
            LogIt.Error(this, "OnOutroStart received " + ex + ": "+ex.Message);
         }
      }

      protected override void OnCloseClicked()
      {
         // Closing is refused while a purchase is pending, so the loading indicator and timeout
         // coroutine belong to a popup that is still open.
         if (isInTransaction)
         {
            LogIt.Warn(typeof(CoinStorePopup).Name, "Trying to close before transaction has finished");
            return;
         }

         base.OnCloseClicked();
      }

      private void SetSegmentedProductIdsForButtons()
      {
         try
         {
            // The constant value 1 means slot i uses coin pack i. Any other value reverses the
            // order, so slot 0 uses pack 5 and slot 5 uses pack 0, which requires at least six
            // entries in CoinpackInfos.
            bool ascending = (GameConstants.GetInt("STORE_PRICES_ASCENDING") == 1);
            for( int i = 0; i < m_buttons.Length; i++){
              int pos = i;
              if(!ascending){
                  pos = 5 - i;
              }
              m_buttons[i].Sku = "com.telbetra.smurfslostvillage." + GameConstants.CoinpackInfos[pos].skuSuffix;
            }
         }
         catch (Exception ex)
         {
            LogIt.Error(this, "SetSegmentedProductIdsForButtons received " + ex + ": " + ex.Message);
         }
      }

      private void EnableAllButtons()
      {
         try
         {
            for (int i = 0; i < m_buttons.Length; ++i)
            {
               m_buttons[i].Interactable = true;
            }
         }
         catch (Exception ex)
         {
            LogIt.Error(this, "EnableAllButtons received " + ex + ": " + ex.Message);
         }
      }

      private void DisableAllButtons()
      {
         try
         {
            for (int i = 0; i < m_buttons.Length; ++i)
            {
               m_buttons[i].Interactable = false;
            }
         }
         catch (Exception ex)
         {
            LogIt.Error(this, "DisableAllButtons received " + ex + ": " + ex.Message);
         }
      }

      /// <summary>
      /// Ignores clicks while a transaction is pending. Otherwise it checks that purchasing is
      /// enabled and that product data exists for the SKU; if not, it only logs and no transaction
      /// starts.
      /// </summary>
      private void HandleButtonClick(string sku)
      {
         try
         {
            if (!isInTransaction)
            {
               var purchaseService = PurchaseService.Instance;
               if (!purchaseService.PurchaseEnabled())
               {
                  LogIt.Error(this, "Purchase attempted when not enabled. Need to handle this error. Should display an error here.");
                  return;
               }
               if (purchaseService.HasProductDataFor(sku))
               {
                  Sony.Analytics.Store_Event(StoreEffectorEnum.ATTEMPT, sku, GameConstants.GetCoinQuantityForIap(sku, false));
                  // The flag must be set before StartCoroutine, because the coroutine checks
                  // isInTransaction right away and would exit immediately if it were still false.
                  isInTransaction = true;
                  StartCoroutine(WaitForPurchaseResult());
                  if (!string.IsNullOrEmpty(currentlyPurchasingSku))
                  {
                     LogIt.Error(this, "previously existing currentlyPurchasingSku");
                  }

                  currentlyPurchasingSku = sku;

                  // The callback only queues the result, so coins are granted later in Update.
                  purchaseService.PurchaseProduct(sku, HandlePurchaseResult);
               }
               else
               {
                  LogIt.Error(this, "Cannot find product data for " + sku);
               }
            }
            else
            {
               LogIt.Error(this, "Why are we trying to double purchase?");
            }
         }
         catch(Exception ex)
         {
            LogIt.Error(this, "HandleButtonClick received " + ex + ": " + ex.Message);
         }

      }

      /// <summary>
      /// Polls once per frame, adding Time.deltaTime, and ends quietly once anything else clears
      /// isInTransaction. After more than 180 seconds it clears the flag itself and follows the
      /// IAP_TIMEOUT_OKAY constant.
      /// </summary>
      private IEnumerator WaitForPurchaseResult()
      {
        float elapsedTime = 0f;
         while (isInTransaction)
         {
            yield return null;
            elapsedTime += Time.deltaTime;
            if (elapsedTime > 180f) //three minutes
            {
               LogIt.Error(this, "ERROR: WaitForPurchaseResult timeout!");
               isInTransaction = false;
               // A non-zero value treats the timeout as success. Success is dispatched, then the
               // matching unfulfilled product is queued as a successful result whose follow-up
               // fulfils it, and Update later handles that entry like any other success.
               var iapTimeoutOkay = GameConstants.GetInt("IAP_TIMEOUT_OKAY") != 0;
               if(iapTimeoutOkay){
                  DispatchPurchaseSuccessful(currentlyPurchasingSku);
                  List<UnityEngine.Purchasing.Product> unfulfilled = PurchaseService.Instance.GetUnfulfilledProducts();
                  if(unfulfilled == null){
                    LogIt.Error(this, "null unfulfilled");
                  }else{
                    for(int i = 0; i < unfulfilled.Count; i++){
                      if(unfulfilled[i].definition.id == currentlyPurchasingSku){
                        Sony.Analytics.Basic_Event("iap_verification_ignored");
                        // The lambda captures the loop variable i, but yield break follows at
                        // once, so i still points at the matched product when the lambda runs.
                        System.Action runAfterFulfilling = () => {
                           PurchaseService.Instance.FulfillUnfulfilled(unfulfilled[i]);
                        };
                        HandlePurchaseResult(currentlyPurchasingSku, unfulfilled[i], true, runAfterFulfilling);
                        currentlyPurchasingSku = null;
                        yield break;
                      }
                    }
                  }
                  // No matching unfulfilled product was found. The loop then ends because
                  // isInTransaction is already false.
                  LogIt.Error(this, "Cannot find product and timed out");
               }else{
                  // With the constant at zero, the timeout is reported as a failure with error
                  // "Timeout".
                  DispatchPurchaseFailed(currentlyPurchasingSku, "Timeout");
                  Sony.Analytics.Basic_Event("iap_verification_timeout");
                  currentlyPurchasingSku = null;
                  yield break;
               }
            }
         }
      }

      /// <summary>
      /// Receives each PurchaseService result and queues it for Update. A success is also recorded
      /// at once in the save data's purchase history, with UTC time, product id, localized price
      /// and coins from the reward data, and saved immediately.
      /// </summary>
      private void HandlePurchaseResult(string sku, Product p, bool wasSuccessful, System.Action runAfterFulfilling)
      {
         if(purchaseResultQueue == null){
            purchaseResultQueue = new Queue<PurchaseResultContainer>();
         }
         purchaseResultQueue.Enqueue(new PurchaseResultContainer {
            Sku = sku,
            Product = p,
            WasSuccessful = wasSuccessful,
            RunAfterFulfilling = runAfterFulfilling
         });

         if (wasSuccessful)
         {
            int eduEarned = 0;
            RewardData rewardForSku = Sony.Analytics.GetRewardDataForIAP(p.definition.id);
            // eduEarned ends up as the quantity of the last CoinsSingle booster in the reward, or
            // 0 if there is none.
            if(rewardForSku.boosters.Count > 0) {
               for (int i = 0; i < rewardForSku.boosters.Count; i++) {
                  if (rewardForSku.boosters[i].booster == BoosterType.CoinsSingle) {
                     eduEarned = rewardForSku.boosters[i].quantity;
                  }
               }
            }
            LannodexSaveService.Instance.playerData.iapPurchaseHistory.Add(new IapPurchaseInfo(DateTime.UtcNow, p.definition.id, (float) p.metadata.localizedPrice, eduEarned));
            LannodexSaveService.Instance.Save(true);
         }
      }

      /// <summary>
      /// Handles at most one queued result per call. An empty or missing queue returns without
      /// touching transaction state.
      /// </summary>
      private void  ProcessPurchaseResultQueue(){
         if(purchaseResultQueue == null || purchaseResultQueue.Count < 1){
            return;
         }
         PurchaseResultContainer purchaseResult = purchaseResultQueue.Dequeue();
         Product p = purchaseResult.Product;
         string sku = purchaseResult.Sku;
         bool wasSuccessful = purchaseResult.WasSuccessful;
         System.Action runAfterFulfilling = purchaseResult.RunAfterFulfilling;
         try
         {
            // A result without a product cannot be matched to an id, so it is reported as
            // "nullProduct" and the transaction is ended.
            if (p == null)
            {
               LogIt.Error(this, "null product. Expected " + currentlyPurchasingSku);
               DispatchPurchaseFailed(sku, "nullProduct");
               isInTransaction = false;
               currentlyPurchasingSku = null;
               return;
            }
            if (wasSuccessful)
            {
               // A success that arrives after the timeout is still honoured: coins are granted and
               // the event is raised.
               if (!isInTransaction)
               {
                  LogIt.Error(this, "Received success response after timeout");
               }
               isInTransaction = false;
               if(inventory == null)
               {
                  LogIt.Error(this, "null Inventory");
                  DispatchPurchaseFailed(p.definition.id, "null inventory");
               }
               else
               {
                  int coinQuantity = GameConstants.GetCoinQuantityForIap(sku, false);
                  // A non-positive coin quantity is logged but still passed to AddCoins.
                  if (coinQuantity <= 0)
                  {
                     LogIt.Error(this, "Received coinQuantity " + coinQuantity + " for sku " + sku);
                  }
                  MivilinInventory.AddCoins( coinQuantity, CoinEffector.BUYCOINS);
                  LannodexSaveService saveService = LannodexSaveService.Instance;
                  if (saveService == null)
                  {
                     LogIt.Error(this, "Unable to get SaveService");
                  }
                  else
                  {
                     // The success event and the follow-up action run only after the save, and
                     // only if the save service exists.
                     saveService.Save(true);

                     DispatchPurchaseSuccessful(p.definition.id);
                     runAfterFulfilling();
                  }
               }
            }
            else if (isInTransaction)
            {
               // Wasn't actually successful and didn't time out. Transaction was cancelled for some reason
               isInTransaction = false;
               DispatchPurchaseFailed(p.definition.id, "Error");
            }
            else if (!string.IsNullOrEmpty(currentlyPurchasingSku))
            {
               LogIt.Error(this, "isInTransation is null so currentlyPurchasingSku is expected to be null");
            }
            // Every non-throwing path past the null-product check ends here, with no purchase in
            // flight and the buttons enabled again.
            currentlyPurchasingSku = null;
            isInTransaction = false;
         }
         catch(Exception ex)
         {
            LogIt.Error(this, "HandlePurchaseResult received " + ex + ": " + ex.Message);
         }
      }

      protected override void Update()
      {
         base.Update();
         // Results are handled on the popup's own frame loop, one per frame, rather than inside
         // the purchase callback.
         ProcessPurchaseResultQueue();
      }

      /// <summary>
      /// With no subscriber, the success is only logged and dropped. DispatchPurchaseFailed behaves
      /// the same for failures.
      /// </summary>
      private void DispatchPurchaseSuccessful(string sku)
      {
         if (m_purchaseSuccessful == null)
         {
            LogIt.Error(this, "No one listening to successful purchase");
            return;
         }
         m_purchaseSuccessful(sku);
      }

      private void DispatchPurchaseFailed(string sku, string error)
      {
         if (m_purchaseFailed == null)
         {
            LogIt.Error(this, "No one is listening to failed purchase");
            return;
         }
         m_purchaseFailed(sku, error);
      }
   }
}
