/*
 * Runs the in-level HUD for a bubble shooter: it wires the super meter, the in-game booster
 * buttons, the boss HUD and the item and bubble objective panels to events from the bubble
 * shooter, and answers button presses by spending a booster from saved inventory or by opening a
 * purchase flow. Bind and UnBind subscribe and unsubscribe the shooter, super meter and booster
 * events, while Setup configures the child HUDs for the current level. Purchases go through a
 * shared popup chain: the buy popup, the coin store when the wallet is short, and a success popup.
 * Which booster is on sale, the current buy popup, and whether a rewarded video or coin purchase
 * happened are kept in fields that this chain reads across its callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Implementation of the gameplay HUD
    /// that is composed of the following items:
    /// - super meter
    /// - in-game boosters
    /// </summary>
    public class LannodexGameplayHud : BaseGameplayHUD
    {
        [Obsolete("Use GameplayItemObjectiveHud")]
        [SerializeField]
        Text m_rescueCountText;

        [Obsolete("Use GameplayItemObjectiveHud")]
        [SerializeField]
        RectTransform m_rescueCountParent;

        [SerializeField]
        SuperMeterHud m_superMeter;

        [SerializeField]
        InGameBoosterHud m_inGameBoosterHud;

        [SerializeField]
        BossHud m_bossHud;

        [SerializeField]
        BoosterDatabase m_boosterDatabase;

        [SerializeField]
        IconDatabase m_iconDatabase;

        [SerializeField]
        GameplayItemObjectiveHud m_itemObjectiveHud;

        [SerializeField]
        GameplayBubbleObjectiveHud m_bubbleObjectiveHud;

        [SerializeField]
        AudioClip m_superActivatedSFX;

        [SerializeField]
        AudioClip m_superChargingSFX;

        [SerializeField]
        GameObject m_pauseButtonBgObject;

        /// <summary>
        /// Found on first use by the rewardedVideoAttachment property and kept for later calls.
        /// </summary>
        RewardedVideoAttachment m_rewardedVideoAttachment;
        /// <summary>
        /// Cleared each time the coin store opens and set by a successful coin purchase, so
        /// CloseCoinShopPopup can tell whether the store was closed without buying.
        /// </summary>
        bool didMakePurchaseInCoinStore = false;

        /// <summary>
        /// Set when a booster is granted by a rewarded video, so that closing the success popup can
        /// use the booster at once; it is cleared again on that close.
        /// </summary>
        bool m_boosterAwardedFromVideo = false;

        private IPopupService m_popupService;

        /// <summary>
        /// Booster offered by the open buy popup, set in OpenBoosterStorePopup and read later by
        /// the confirm, video award and success-popup close handlers, which get no booster argument
        /// of their own.
        /// </summary>
        private BoosterType m_boosterForSale;
        /// <summary>
        /// Shared by the booster store flow and the super fill flow; each flow sets it when it
        /// opens and clears its own handlers from it when it closes.
        /// </summary>
        private BuyBoosterPopup m_currentBuyBoosterPopup;

        public InGameBoosterHud BoosterHud { get { return this.m_inGameBoosterHud; } }
        public BossHud BossHud { get { return this.m_bossHud; } }

        public GameplayItemObjectiveHud itemObjectiveHud { get { return this.m_itemObjectiveHud; } }
        public GameplayBubbleObjectiveHud bubbleObjectiveHud { get { return this.m_bubbleObjectiveHud; } }
        
        /// <summary>
        /// Looks up the scene's attachment only while the cached reference compares equal to null,
        /// so a destroyed attachment is looked up again on the next access.
        /// </summary>
        private RewardedVideoAttachment rewardedVideoAttachment
        {
            get
            {
                if (this.m_rewardedVideoAttachment == null)
                {
                    this.m_rewardedVideoAttachment = FindObjectOfType<RewardedVideoAttachment>();
                }
                return this.m_rewardedVideoAttachment;
            }
        }

        /// <summary>
        /// Inventory handed in through Init and passed to the buy and coin store popups.
        /// </summary>
        private MivilinInventory inventory
        {
            get;
            set;
        }

        /// <summary>
        /// Runs the base bindings first, then subscribes to the shooter, the super meter button and
        /// the four booster buttons; UnBind below removes the same groups in the same order.
        /// </summary>
        protected override void Bind()
        {
            base.Bind();
            BindToLannodexBubbleShooter();
            BindToSuperMeterHudButton();
            BindToBoosterHud();
        }

        protected override void UnBind()
        {
            base.UnBind();
            UnbindFromLannodexBubbleShooter();
            UnbindFromSuperMeterHudButton();
            UnbindFromBoosterHud();
        }

        /// <summary>
        /// Stores the inventory and copies the shooter's current input state into interactable
        /// before base initialisation, so the HUD starts enabled or disabled to match the shooter.
        /// </summary>
        public virtual void Init(BubbleShooter.BubbleShooter bubbleShooter, MivilinInventory inventory)
        {
            this.inventory = inventory;
            interactable = bubbleShooter.InputEnabled;
            base.Init(bubbleShooter);
        }

        /// <summary>
        /// Each booster button maps to one handler. The handlers all follow the same order: guard,
        /// dispatch the action event, then spend a booster or open the store.
        /// </summary>
        void BindToBoosterHud()
        {
            m_inGameBoosterHud.RainbowBubbleRequested += HandleRainbowBubbleRequested;
            m_inGameBoosterHud.VerticalZapRequested += HandleVerticalZapRequested;
            m_inGameBoosterHud.HorizontalZapRequested += HandleHorizontalZapRequested;
            m_inGameBoosterHud.ColorClearRequested += HandleColorClearRequested;
        }

        void UnbindFromBoosterHud()
        {
            m_inGameBoosterHud.RainbowBubbleRequested -= HandleRainbowBubbleRequested;
            m_inGameBoosterHud.VerticalZapRequested -= HandleVerticalZapRequested;
            m_inGameBoosterHud.HorizontalZapRequested -= HandleHorizontalZapRequested;
            m_inGameBoosterHud.ColorClearRequested -= HandleColorClearRequested;
        }

        /// <summary>
        /// Leaves at once when the shooter is not the expected type (the cast gives null), when a
        /// booster or super already sits in the launcher, or when the active bubble is already a
        /// vertical zap, so a second press cannot replace or stack it.
        /// </summary>
        void HandleVerticalZapRequested()
        {
            if (this.mivilinBubbleShooter == null)
            {
                LogIt.Error(this, "Lannodex bubble shooter reference is null");
                return;
            }

            if (this.mivilinBubbleShooter.BoosterOrSuperIsActiveInLauncher)
            {
                return;
            }

            if (this.mivilinBubbleShooter.BubbleQueue != null && this.mivilinBubbleShooter.BubbleQueue.activeBubble != null && this.mivilinBubbleShooter.BubbleQueue.activeBubble is VerticalZapBubble)
            {
                LogIt.Warn(this, "VerticalZapBubble bubble already exists in the first index of the queue. We should not replace the existing VerticalZapBubble bubble");
                return;
            }

            // The action event is dispatched before the inventory check, so it fires on both the
            // use path and the buy path.
            this.mivilinBubbleShooter.DispatchActionEvent();

            // Spends one booster from saved inventory when any is held; with zero held it opens
            // the buy popup for this type instead.
            if (SaveService.playerData.boosterInventory.GetQuantity(BoosterType.VerticalZap) >= 1)
            {
                // booster available
                SaveService.playerData.boosterInventory.Remove(BoosterType.VerticalZap);
				this.mivilinBubbleShooter.IncrementUsedBooster(BoosterType.VerticalZap);
                this.mivilinBubbleShooter.ActivateVerticalZap();
                // GetTotalBoosters is read after Remove, so it counts what remains. For example, a
                // player holding a single booster drops to 0 here and sends boosterUsedLast with
                // the coin balance, while a player holding 3 still has 2 and sends boosterUsed.
                if (SaveService.playerData.GetTotalBoosters() > 0)
                {
                    Sony.IAM.Request("iam.game.boosterUsed", new Dictionary<string, string> { { "amount", SaveService.playerData.totalBoostersUsed.ToString() } });
                }
                else
                {
                    Sony.IAM.Request("iam.game.boosterUsedLast", new Dictionary<string, string> { { "amount", SaveService.playerData.totalBoostersUsed.ToString() }, { "coins", SaveService.playerData.GetCoins().ToString() } });
                }
            }
            else
            {
                // buy, etc.
                OpenBoosterStorePopup(BoosterType.VerticalZap);
            }
        }

        /// <summary>
        /// Follows the vertical zap handler step for step, with the horizontal zap bubble type,
        /// booster type and activation call.
        /// </summary>
        void HandleHorizontalZapRequested()
        {
            if (this.mivilinBubbleShooter == null)
            {
                LogIt.Error(this, "Lannodex bubble shooter reference is null");
                return;
            }

            if (this.mivilinBubbleShooter.BoosterOrSuperIsActiveInLauncher)
            {
                return;
            }

            if (this.mivilinBubbleShooter.BubbleQueue != null && this.mivilinBubbleShooter.BubbleQueue.activeBubble != null && this.mivilinBubbleShooter.BubbleQueue.activeBubble is HorizontalZapBubble)
            {
                LogIt.Warn(this, "HorizontalZapBubble bubble already exists in the first index of the queue. We should not replace the existing HorizontalZapBubble bubble");
                return;
            }

            this.mivilinBubbleShooter.DispatchActionEvent();

            if (SaveService.playerData.boosterInventory.GetQuantity(BoosterType.HorizontalZap) >= 1)
            {
                // booster available
                SaveService.playerData.boosterInventory.Remove(BoosterType.HorizontalZap);
				this.mivilinBubbleShooter.IncrementUsedBooster(BoosterType.HorizontalZap);
                this.mivilinBubbleShooter.ActivateHorizontalZap();
                if (SaveService.playerData.GetTotalBoosters() > 0)
                {
                    Sony.IAM.Request("iam.game.boosterUsed", new Dictionary<string, string> { { "amount", SaveService.playerData.totalBoostersUsed.ToString() } });
                }
                else
                {
                    Sony.IAM.Request("iam.game.boosterUsedLast", new Dictionary<string, string> { { "amount", SaveService.playerData.totalBoostersUsed.ToString() }, { "coins", SaveService.playerData.GetCoins().ToString() } });
                }
            }
            else
            {
                // buy, etc.
                OpenBoosterStorePopup(BoosterType.HorizontalZap);
            }
        }

        /// <summary>
        /// Follows the same order as the zap handlers. Closing the success popup after a video
        /// reward also calls this handler directly, so that a freshly awarded rainbow bubble is
        /// spent through this path.
        /// </summary>
        void HandleRainbowBubbleRequested()
        {
            if (this.mivilinBubbleShooter == null)
            {
                LogIt.Error(this, "Lannodex bubble shooter reference is null");
                return;
            }

            if (this.mivilinBubbleShooter.BoosterOrSuperIsActiveInLauncher)
            {
                return;
            }

            if (this.mivilinBubbleShooter.BubbleQueue != null && this.mivilinBubbleShooter.BubbleQueue.activeBubble != null && this.mivilinBubbleShooter.BubbleQueue.activeBubble is RainbowBubble)
            {
                LogIt.Warn(this, "Rainbow bubble already exists in the first index of the queue. We should not replace the existing rainbow bubble");
                return;
            }

            this.mivilinBubbleShooter.DispatchActionEvent();

            if (SaveService.playerData.boosterInventory.GetQuantity(BoosterType.RainbowBubble) >= 1)
            {
                // booster available
                SaveService.playerData.boosterInventory.Remove(BoosterType.RainbowBubble);
				this.mivilinBubbleShooter.IncrementUsedBooster(BoosterType.RainbowBubble);
                this.mivilinBubbleShooter.ActivateRainbowBubble();
                if (SaveService.playerData.GetTotalBoosters() > 0)
                {
                    Sony.IAM.Request("iam.game.boosterUsed", new Dictionary<string, string> { { "amount", SaveService.playerData.totalBoostersUsed.ToString() } });
                }
                else
                {
                    Sony.IAM.Request("iam.game.boosterUsedLast", new Dictionary<string, string> { { "amount", SaveService.playerData.totalBoostersUsed.ToString() }, { "coins", SaveService.playerData.GetCoins().ToString() } });
                }
            }
            else
            {
                // buy, etc.
                OpenBoosterStorePopup(BoosterType.RainbowBubble);
            }
        }

        /// <summary>
        /// Instead of checking the active bubble type, this handler refuses while the bubble queue
        /// is animating. The queue is read without a null check, unlike the other three handlers.
        /// </summary>
        void HandleColorClearRequested()
        {
            if (this.mivilinBubbleShooter == null)
            {
                LogIt.Error(this, "Lannodex bubble shooter reference is null");
                return;
            }

            if (this.mivilinBubbleShooter.BoosterOrSuperIsActiveInLauncher)
            {
                return;
            }

            if (this.mivilinBubbleShooter.BubbleQueue.isAnimating)
            {
                return;
            }

            this.mivilinBubbleShooter.DispatchActionEvent();

            if (SaveService.playerData.boosterInventory.GetQuantity(BoosterType.ColorClear) >= 1)
            {
                // booster available
                SaveService.playerData.boosterInventory.Remove(BoosterType.ColorClear);
				this.mivilinBubbleShooter.IncrementUsedBooster(BoosterType.ColorClear);
                this.mivilinBubbleShooter.ActivateColorClearBoosterBubble();
                if (SaveService.playerData.GetTotalBoosters() > 0)
                {
                    Sony.IAM.Request("iam.game.boosterUsed", new Dictionary<string, string> { { "amount", SaveService.playerData.totalBoostersUsed.ToString() } });
                }
                else
                {
                    Sony.IAM.Request("iam.game.boosterUsedLast", new Dictionary<string, string> { { "amount", SaveService.playerData.totalBoostersUsed.ToString() }, { "coins", SaveService.playerData.GetCoins().ToString() } });
                }
            }
            else
            {
                // buy, etc.
                OpenBoosterStorePopup(BoosterType.ColorClear);
            }
        }

        /// <summary>
        /// Does nothing while the popup service is mid-transition, so a tap during a popup
        /// animation opens nothing and leaves the booster for sale unchanged.
        /// </summary>
        void OpenBoosterStorePopup(BoosterType boost)
        {
            if (popupService.isTransitioning)
                return;

            m_boosterForSale = boost;

            // The popup object is fetched by name and may be the same instance each time. Removing
            // each handler before adding it keeps one subscription per event, so a confirm cannot
            // fire the purchase twice.
            m_currentBuyBoosterPopup = popupService.GetPopup<BuyBoosterPopup>("BuyBoosterPopup");
            
            m_currentBuyBoosterPopup.CancelEvent -= HandleCancelBuyBooster;
            m_currentBuyBoosterPopup.CancelEvent += HandleCancelBuyBooster;

            m_currentBuyBoosterPopup.ConfirmEvent -= HandleConfirmBuyBooster;
            m_currentBuyBoosterPopup.ConfirmEvent += HandleConfirmBuyBooster;

            // Closes any other popups while opening this one. The booster is shown only after the
            // open call.
            popupService.OpenAndCloseOthers(m_currentBuyBoosterPopup);

            m_currentBuyBoosterPopup.DisplayBooster(boost, inventory);

            // The rewarded video offer is attached only when an ad for this placement is ready,
            // and it is labelled with the booster name in upper case; the watched handler is
            // removed first so that it is not added twice.
            if (Sony.Advertising.IsVideoReadyAndAvailable(Sony.AdLocation.INGAMEBOOSTER))
            {
                rewardedVideoAttachment.onVideoWatched -= HandleRewardedVideoWatched;
                rewardedVideoAttachment.onVideoWatched += HandleRewardedVideoWatched;

                rewardedVideoAttachment.placement = Sony.AdLocation.INGAMEBOOSTER;
                rewardedVideoAttachment.Attach(m_currentBuyBoosterPopup.attachPoint, boost.ToString().ToUpper());
            }
        }

        void HandleCancelBuyBooster()
        {
            CloseBoosterStorePopup();
        }

        /// <summary>
        /// Compares the coin wallet with the database price. Equal amounts are enough: with a price
        /// of 100 and a wallet of 100 the purchase goes through.
        /// </summary>
        void HandleConfirmBuyBooster()
        {
            // complete store flow -- detach video, close everything up
            int price = m_boosterDatabase.GetCoinCost(m_boosterForSale);
            int wallet = SaveService.playerData.GetCoins();

            if (wallet >= price)
            {
                // we have enough! purchase it and award to the user.

                Sony.Analytics.VirtualPurchase_Event(m_boosterForSale.ToString(), price); // We don't have iap_id here

                // Each case records its own level statistic (a flag for some types, a counter for
                // others) and deducts the price with its own coin effector tag, so the coin
                // deduction happens inside the switch.
                switch (m_boosterForSale)
                {
                    case BoosterType.MoreBubbles:
                        {
                            UserLevelStats.boostersPurchased_extraBubbles = true;
                            MivilinInventory.RemoveCoins(price, CoinEffector.BUYEXTRABUBBLES);
                        }
                        break;
                    case BoosterType.QueueExtend:
                        {
                            MivilinInventory.RemoveCoins(price, CoinEffector.BUYEXTRASWAP);
                        }
                        break;
                    case BoosterType.RainbowBubble:
                        {
                            UserLevelStats.boostersPurchased_rainbowBubble++;
                            MivilinInventory.RemoveCoins(price, CoinEffector.BUYRAINBOWBUBBLE);
                        }
                        break;
                    case BoosterType.SuperFillInLevel:
                        {
                            UserLevelStats.boostersPurchased_superfill++;
                            MivilinInventory.RemoveCoins(price, CoinEffector.BUYSUPERFILLINLEVEL);
                        }
                        break;
                    case BoosterType.ColorClear:
                        {
                            UserLevelStats.boostersPurchased_colorClear++;
                            MivilinInventory.RemoveCoins(price, CoinEffector.BUYCOLORCLEAR);
                        }
                        break;
                    case BoosterType.StarShower:
                        {
                            UserLevelStats.boostersPurchased_starShower = true;
                            MivilinInventory.RemoveCoins(price, CoinEffector.BUYSTARSHOWER);
                        }
                        break;
                    case BoosterType.VerticalZap:
                        {
                            UserLevelStats.boostersPurchased_verticalZap++;
                            MivilinInventory.RemoveCoins(price, CoinEffector.BUYVERTICALZAP);
                        }
                        break;
                    case BoosterType.HorizontalZap:
                        {
                            UserLevelStats.boostersPurchased_horizontalZap++;
                            MivilinInventory.RemoveCoins(price, CoinEffector.BUYHORIZONTALZAP);
                        }
                        break;
                }

                // The booster is added and the save is written before the popup closes. The
                // success popup opens after the close, and it still reads m_boosterForSale because
                // nothing clears that field.
                SaveService.playerData.boosterInventory.Add(m_boosterForSale, 1);
                SaveService.Save();
                CloseBoosterStorePopup();

                OpenAndSendToFrontPurchaseSuccessfulPopup(m_boosterForSale);
            }
            else
            {
                // open coin store popup!
                Sony.IAM.Request("iam.shop.noCoinsPopup", null);
                // When coins are short, the buy popup is left open and the coin store is pushed in
                // front of it, so the player returns to the same offer after the store closes.
                OpenAndSendToFrontCoinShopPopup();
            }
        }

        /// <summary>
        /// Grants one booster of the type on sale without spending coins and without calling Save.
        /// It then sets the video flag so the success popup's close handler can act on the award.
        /// </summary>
        void HandleConfirmBoosterAwarded()
        {
            // not complete store flow -- just detach video, close things up and award booster
            SaveService.playerData.boosterInventory.Add(m_boosterForSale, 1);
            CloseBoosterStorePopup();

            m_boosterAwardedFromVideo = true;
            OpenAndSendToFrontPurchaseSuccessfulPopup(m_boosterForSale);
        }

        /// <summary>
        /// Defers the award through a coroutine rather than granting it inside the video callback.
        /// </summary>
        void HandleRewardedVideoWatched()
        { 
            StartCoroutine(WaitBeforeOpeningConfirmBooster());
        }

        /// <summary>
        /// Waits for the end of two frames before granting, so the award and the popup changes
        /// happen after the video callback has returned.
        /// </summary>
        IEnumerator WaitBeforeOpeningConfirmBooster()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            HandleConfirmBoosterAwarded();
        }   

        /// <summary>
        /// Subscribes the close and purchase handlers with the same remove-then-add pattern, gives
        /// the store the current inventory, and puts it at the front of the popup queue without
        /// closing the others.
        /// </summary>
        void OpenAndSendToFrontCoinShopPopup()
        { 
            CoinStorePopup popup = popupService.GetPopup<CoinStorePopup>("CoinStorePopup");

            popup.CloseEvent -= HandleCoinCloseEvent;
            popup.CloseEvent += HandleCoinCloseEvent;
            popup.PurchaseSuccessful -= HandleCoinPurchaseSuccessfulEvent;
            popup.PurchaseSuccessful += HandleCoinPurchaseSuccessfulEvent;

            popup.inventory = inventory;

            popupService.OpenAndGoToFrontOfQueue(popup);

            Sony.Analytics.Store_Event(StoreEffectorEnum.OPEN);

            // Cleared after opening, so each visit to the store starts out as "no purchase yet".
            didMakePurchaseInCoinStore = false;
        }

        /// <summary>
        /// Sets the flag before CloseCoinShopPopup runs, so that close sends no "closed without
        /// purchase" request; the close analytics event is sent here instead, together with the
        /// purchased item.
        /// </summary>
        void HandleCoinPurchaseSuccessfulEvent(string thingPurchased)
        {
            didMakePurchaseInCoinStore = true;

            Sony.Analytics.Store_Event(StoreEffectorEnum.PURCHASE, thingPurchased, GameConstants.GetCoinQuantityForIap(thingPurchased, false)); // We don't have store_id here

            Sony.Analytics.Store_Event(StoreEffectorEnum.CLOSE, thingPurchased);

            CloseCoinShopPopup();
        }

        /// <summary>
        /// Reports a failed coin purchase with the product id and the coin quantity looked up for
        /// it; no popup state is changed.
        /// </summary>
        void HandleCoinPurchaseFailedEvent(string iapId, string failReason)
        {
            Sony.Analytics.Store_Event(StoreEffectorEnum.FAIL, iapId, GameConstants.GetCoinQuantityForIap(iapId, false)); // We don't have store_id here
        }

        void HandleCoinCloseEvent()
        {
            CloseCoinShopPopup();
        }

        /// <summary>
        /// Reached both from the close button and after a successful purchase. It unsubscribes both
        /// handlers before closing, so a store reopened later starts with fresh subscriptions.
        /// </summary>
        void CloseCoinShopPopup()
        {
            CoinStorePopup popup = popupService.GetPopup<CoinStorePopup>("CoinStorePopup");

            popup.CloseEvent -= HandleCoinCloseEvent;
            popup.PurchaseSuccessful -= HandleCoinPurchaseSuccessfulEvent;

            popupService.ClosePopup(popup);

            if (!didMakePurchaseInCoinStore)
            { 
                Sony.IAM.Request("iam.shop.closedWithoutPurchase");
                Sony.Analytics.Store_Event(StoreEffectorEnum.CLOSE); // We don't have store_id and thing_purchased here
            }
        }

        /// <summary>
        /// Shows the icon for the sold booster with a quantity of 1, and hooks the close event once
        /// by removing the handler before adding it.
        /// </summary>
        public void OpenAndSendToFrontPurchaseSuccessfulPopup(BoosterType soldBooster)
        {
            PurchaseSuccessPopup popup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");

            popup.productIcon = m_iconDatabase.GetIcon(soldBooster);
            popup.quantity = 1;

            popup.CloseEvent -= HandlePurchaseSuccessfulPopupCloseEvent;
            popup.CloseEvent += HandlePurchaseSuccessfulPopupCloseEvent;

            popupService.OpenAndGoToFrontOfQueue(popup);
        }

        /// <summary>
        /// Fetches the popup by name again instead of keeping a reference, unhooks it, and closes
        /// it.
        /// </summary>
        void HandlePurchaseSuccessfulPopupCloseEvent()
        {
            PurchaseSuccessPopup popup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
            
            popup.CloseEvent -= HandlePurchaseSuccessfulPopupCloseEvent;

            popupService.ClosePopup(popup);

            // After a video reward, only a rainbow bubble is spent at once, by calling its request
            // handler, which takes it back out of inventory; other booster types stay in
            // inventory. The flag is cleared for every type.
            if (m_boosterAwardedFromVideo)
            {
                switch (m_boosterForSale)
                {
                case BoosterType.RainbowBubble:
                {
                    HandleRainbowBubbleRequested();
                    RewardedBoosterHelper.SetBlockincrement(BoosterType.RainbowBubble);
                    break;
                }
                }

                m_boosterAwardedFromVideo = false;
            }
        }

        /// <summary>
        /// Logs and returns when no buy popup has been opened yet. Otherwise it removes both store
        /// handlers and detaches the video offer before closing, so a later offer does not also
        /// trigger this popup's handlers.
        /// </summary>
        void CloseBoosterStorePopup()
        {
            if (m_currentBuyBoosterPopup == null)
            {
                LogIt.Error("BoosterHelper", "Cannot close a null booster popup.");
                return;
            }

            m_currentBuyBoosterPopup.CancelEvent -= HandleCancelBuyBooster;
            m_currentBuyBoosterPopup.ConfirmEvent -= HandleConfirmBuyBooster;

            // Reading the property may search the scene; the video detach is skipped when no
            // attachment exists.
            if (rewardedVideoAttachment != null)
            {
                rewardedVideoAttachment.onVideoWatched -= HandleRewardedVideoWatched;
                rewardedVideoAttachment.Detach();
            }

            popupService.ClosePopup(m_currentBuyBoosterPopup);
        }

        /// <summary>
        /// Counts a completed fill only on the step up to exactly 1. Going from 0.8 to 1.0 adds
        /// one, while a repeated 1.0 update or a drop from 1.0 to 0.5 adds nothing, because the old
        /// value is compared before it is overwritten.
        /// </summary>
        void HandleSuperValueUpdated(float superFillValue)
        {
            if (this.m_superMeter.superValue < 1f && superFillValue == 1f)
            {
                UserLevelStats.superFillAmount++;
            }

            this.m_superMeter.superValue = superFillValue;

            // The charging sound plays only for values strictly between 0 and 1, so an empty or
            // full meter is silent; the audio call limits it to once per second.
            if (this.m_superMeter.superValue > 0.0f && this.m_superMeter.superValue < 1.0f)
            {
                if (m_superChargingSFX != null)
                {
                    AudioManager.instance.PlaySFXOnceWithinOneSecond(m_superChargingSFX);
                }
            }
        }

        /// <summary>
        /// Sets up both objective HUDs first. The super meter setup is skipped entirely when no
        /// meter is assigned.
        /// </summary>
        protected override void Setup() {
			m_itemObjectiveHud.Setup(this.bubbleShooter);
			m_bubbleObjectiveHud.Setup(this.bubbleShooter);

            ISuperBubbleShooter superBubbleShooter = this.bubbleShooter as ISuperBubbleShooter;
            if (m_superMeter != null)
            {
                if (superBubbleShooter != null)
                {
                    // The colour comes from the shooter's super only when the shooter supports
                    // supers; otherwise the meter keeps its current colour and is hidden further
                    // down.
                    m_superMeter.color = superBubbleShooter.super.superColor;
                }
                m_superMeter.requiredLevelToBeatToUnlock = m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.SuperFillInLevel);
                // The lock check uses the next level after the highest completed one. For example,
                // with level index 4 completed, level 5 is the one tested against the super fill
                // unlock level.
                m_superMeter.isLocked = m_boosterDatabase.BoosterIsLocked(BoosterType.SuperFillInLevel, SaveService.playerData.highestLevelCompletedIndex + 1);

                // The meter is shown only when the shooter supports supers and its supers are
                // enabled.
                m_superMeter.gameObject.SetActive(superBubbleShooter != null && superBubbleShooter.super.supersAreEnabled);
            }

            m_bossHud.SetUp(this.bubbleShooter);
            m_inGameBoosterHud.Setup();
            base.Setup();
            //hide the back button for the tutorial level
            if (mivilinBubbleShooter.levelIndex == -1)
            {
                // Level index -1 hides the pause button and, when one is assigned, its background
                // object. This happens after base.Setup has run.
                pauseButton.gameObject.SetActive(false);
                if (m_pauseButtonBgObject)
                {
                    m_pauseButtonBgObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Forwards each collection progress update to the item objective HUD.
        /// </summary>
        void HandleRescueCountUpdated(ItemProgress itemProgress)
        { 
            m_itemObjectiveHud.UpdateProgress(itemProgress);
        }

        /// <summary>
        /// Ignored while shooter input is disabled. Below a full meter, a tap offers to buy a fill:
        /// for example, a meter at 0.99 opens the purchase popup.
        /// </summary>
        void HandleSuperButtonClicked()
        {
            if (!this.bubbleShooter.InputEnabled)
            {
                return;
            }

            if (this.m_superMeter.superValue < 1)
            { 
                OpenBuySuperFillPopup();
            }
            else if (!(this.mivilinBubbleShooter.IsRainbowBoosterActive) && !this.mivilinBubbleShooter.IsSuperActive && this.bubbleShooter.BubbleQueue.bubbleCount > 0)
            {
                if (m_superActivatedSFX != null)
                {
                    AudioManager.instance.PlaySoundEffect(m_superActivatedSFX);
                }

                LannodexBubbleShooter lannodexBubbleShooter = this.bubbleShooter as LannodexBubbleShooter;

                if (lannodexBubbleShooter != null)
                {
                    lannodexBubbleShooter.ActivateSuper();
                }
            }
        }

        /// <summary>
        /// Reuses the shared buy-popup field and puts the popup at the front without closing
        /// others. The inventory passed in comes from a scene search, not from the field set by
        /// Init.
        /// </summary>
        void OpenBuySuperFillPopup()
        {
            m_currentBuyBoosterPopup = popupService.GetPopup<BuyBoosterPopup>("BuyBoosterPopup");
            m_currentBuyBoosterPopup.ConfirmEvent += BuySuperFillPopupConfirmClicked;
            m_currentBuyBoosterPopup.CancelEvent += BuySuperFillPopupCancelClicked;
            m_currentBuyBoosterPopup.DisplayBooster(BoosterType.SuperFillInLevel, GameObject.FindObjectOfType<MivilinInventory>());
            popupService.OpenAndGoToFrontOfQueue(m_currentBuyBoosterPopup);
        }

        /// <summary>
        /// Spends coins when the wallet covers the price, counts it as an in-game super fill, fills
        /// the shooter's super at once, and saves through Save(false). When coins are short it
        /// opens the coin store and leaves this popup open.
        /// </summary>
        void BuySuperFillPopupConfirmClicked()
        {
            int price = m_boosterDatabase.GetCoinCost(BoosterType.SuperFillInLevel);
            int wallet = SaveService.playerData.GetCoins();

            if (wallet >= price)
            {
                // we have enough! purchase it and award to the user.
                Sony.Analytics.VirtualPurchase_Event(BoosterType.SuperFillInLevel.ToString(), price); // We don't have iap_id here

				UserLevelStats.boostersPurchased_superfill_ingame++;

				MivilinInventory.RemoveCoins(price, CoinEffector.BUYSUPERFILLINLEVEL);

                var superBubbleShooter = this.bubbleShooter as ISuperBubbleShooter;
                if (superBubbleShooter != null)
                {
                    superBubbleShooter.super.Fill();
                }
                SaveService.Save(false);
                CloseBuySuperFillPopup();
            }
            else
            {
                // open coin store popup!
                OpenAndSendToFrontCoinShopPopup();
            }
        }

        void BuySuperFillPopupCancelClicked()
        {
            CloseBuySuperFillPopup();
        }

        /// <summary>
        /// Removes the two super fill handlers from the shared popup field and closes it, so this
        /// must run before the field is taken over by the booster store flow.
        /// </summary>
        void CloseBuySuperFillPopup()
        {
            m_currentBuyBoosterPopup.ConfirmEvent -= BuySuperFillPopupConfirmClicked;
            m_currentBuyBoosterPopup.CancelEvent -= BuySuperFillPopupCancelClicked;
            popupService.ClosePopup(m_currentBuyBoosterPopup);
        }

        /// <summary>
        /// Logs a warning and skips the subscription when no meter is assigned.
        /// </summary>
        void BindToSuperMeterHudButton()
        {
            if (m_superMeter == null)
            {
                LogIt.Warn("LannodexGameplayHud expected to have a SuperMeterHud assigned to m_superMeter in the inspector!");
                return;
            }
            m_superMeter.Clicked += this.HandleSuperButtonClicked;
        }

        void UnbindFromSuperMeterHudButton()
        {
            if (m_superMeter != null)
            {
                m_superMeter.Clicked -= this.HandleSuperButtonClicked;
            }
        }

        /// <summary>
        /// The collection and super subscriptions each depend on the shooter implementing the
        /// matching interface. When it lacks the collection interface, an error is logged naming
        /// its type, or "null". The input, win and board events are subscribed only for a non-null
        /// shooter.
        /// </summary>
        void BindToLannodexBubbleShooter()
        {
            ICollectionBubbleShooter collectionBubbleShooter = this.bubbleShooter as ICollectionBubbleShooter;
            if (collectionBubbleShooter == null)
            {
                var bubbleShooterObjectType = (this.bubbleShooter == null ? "null" : this.bubbleShooter.GetType().ToString());
                LogIt.Error(this, "LannodexGameplayHud expected to receive am ICollectionBubbleShooter but instead we got a bubble shooter of type " + bubbleShooterObjectType);
            }
            else
            {
                collectionBubbleShooter.CollectionCountUpdated += HandleRescueCountUpdated;
            }

            ISuperBubbleShooter superBubbleShooter = this.bubbleShooter as ISuperBubbleShooter;
            if (superBubbleShooter != null)
            {
                superBubbleShooter.super.SuperValueUpdated += HandleSuperValueUpdated;
            }

            if (this.bubbleShooter != null)
            {
				this.bubbleShooter.InputEnabledChangeEvent += this.HandleInputChangedEvent;
				this.bubbleShooter.WinEventStart += this.HandleWinEventStart;
				this.bubbleShooter.Board.BubbleAddedEvent += this.HandleBubbleAddedEvent;
				this.bubbleShooter.Board.BubbleRemovedEvent += this.HandleBubbleRemovedEvent;
			}
        }

        /// <summary>
        /// Turns the HUD off and passes Finish on to the boss, booster and super meter HUDs; Begin
        /// below mirrors it.
        /// </summary>
        public void Finish()
        {
            isOn = false;
            m_bossHud.Finish();
            m_inGameBoosterHud.Finish();
            m_superMeter.Finish();

        }
        
        public void Begin()
        {
            isOn = true;
            m_bossHud.Begin();
            m_inGameBoosterHud.Begin();
            m_superMeter.Begin();
        }

        void HandleInputChangedEvent(bool inputIsOn)
        {
            this.interactable = inputIsOn;
        }

        /// <summary>
        /// Disables interaction and copies the first two objective HUD entries onto the popup
        /// canvas at their current screen positions with unit scale. The list must hold at least
        /// two entries for these index reads.
        /// </summary>
        void HandleWinEventStart()
        {
            interactable = false;
            var canvas = GameObject.Find("/PopupCamera/Canvas").transform;
            var rescue1 = Instantiate(m_itemObjectiveHud.m_objectiveHuds[0].transform);
            rescue1.SetParent(canvas);
            rescue1.position = m_itemObjectiveHud.m_objectiveHuds[0].transform.position;
            rescue1.localScale = Vector3.one;

            var rescue2 = Instantiate(m_itemObjectiveHud.m_objectiveHuds[1].transform);
            rescue2.SetParent(canvas);
            rescue2.position = m_itemObjectiveHud.m_objectiveHuds[1].transform.position;
            rescue2.localScale = Vector3.one;
        }

        /// <summary>
        /// Any bubble added to or removed from the board makes the bubble objective HUD recount.
        /// </summary>
        void HandleBubbleAddedEvent(IBubble bubble)
        {
            m_bubbleObjectiveHud.RefreshBubbleQuantity();
        }

        void HandleBubbleRemovedEvent(IBubble bubble)
        {
            m_bubbleObjectiveHud.RefreshBubbleQuantity();
        }

        /// <summary>
        /// The collection, super, win and input handlers are removed only when the shooter casts to
        /// the concrete shooter type. The board handlers are removed separately, and only when both
        /// the shooter and its board exist.
        /// </summary>
        void UnbindFromLannodexBubbleShooter()
        {
            LannodexBubbleShooter lannodexBubbleShooter = this.bubbleShooter as LannodexBubbleShooter;
            if (lannodexBubbleShooter != null)
            {
                lannodexBubbleShooter.CollectionCountUpdated -= HandleRescueCountUpdated;
                lannodexBubbleShooter.super.SuperValueUpdated -= HandleSuperValueUpdated;
				lannodexBubbleShooter.WinEventStart -= this.HandleWinEventStart;
				this.bubbleShooter.InputEnabledChangeEvent -= this.HandleInputChangedEvent;
            }

			if (this.bubbleShooter != null && this.bubbleShooter.Board != null)
			{
				this.bubbleShooter.Board.BubbleAddedEvent -= this.HandleBubbleAddedEvent;
				this.bubbleShooter.Board.BubbleRemovedEvent -= this.HandleBubbleRemovedEvent;
			}
        }

        /// <summary>
        /// Returns null for a shooter of any other type, which the booster handlers check before
        /// doing anything else.
        /// </summary>
        LannodexBubbleShooter mivilinBubbleShooter
        {
            get
            {
                return this.bubbleShooter as LannodexBubbleShooter;
            }
        }

        /// <summary>
        /// Fetches the save service singleton on each access.
        /// </summary>
        LannodexSaveService SaveService
        {
            get
            {
                return LannodexSaveService.Instance;
            }
        }

        /// <summary>
        /// Caches the popup service instance on first use.
        /// </summary>
        IPopupService popupService
        {
            get
            {
                if (this.m_popupService == null)
                {
                    this.m_popupService = NewPopupService.Instance;
                }
                return this.m_popupService;
            }
        }
    }
}
