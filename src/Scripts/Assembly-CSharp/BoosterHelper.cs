/*
 * Connects the pre-level booster bar of the level info popup to the player's saved booster
 * inventory, to the level configuration's set of starting boosters, and to a chain of store
 * popups. BindTo empties the starting set, hooks the three toggle events and copies inventory
 * counts into the HUD. A toggle either flips its booster in that set or, when the booster is off
 * and none are owned, opens the buy popup for it. In that popup, confirming with enough coins adds
 * one booster and charges coins, and too few coins opens the coin store instead. Watching the
 * offered rewarded video grants the booster and locks it on. Both success paths close the buy
 * popup and show a purchase-success popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuameVio.UI;
using QuameVio.Popups;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{

    /// <summary>
    /// One instance keeps state across a bind to a level info popup; BindTo must run first, because
    /// the toggle and purchase handlers use the popupService, boosterHud, inventory and
    /// iconDatabase it stores.
    /// </summary>
    public class BoosterHelper
    {
        private IPopupService popupService;
        private LevelInfoBoosterHud boosterHud;
        private BoosterDatabase m_boosterDatabase;
        private IconDatabase m_iconDatabase;
        /// <summary>
        /// Key used to fetch the bound level info popup back from popupService in the toggle and
        /// award handlers.
        /// </summary>
        private string m_levelInfoPopupName = "LevelInfoPopup";
        /// <summary>
        /// Reset to false when the coin store opens and set to true on a coin purchase;
        /// CloseCoinShopPopup reads it to decide whether to send the closed-without-purchase
        /// request.
        /// </summary>
        private bool didMakePurchaseInCoinStore = false;
        /// <summary>
        /// Captured in BindTo so the award handler can hide the bound popup's close button without
        /// keeping the popup; it stays null until BindTo runs.
        /// </summary>
        private Action doDisableCloseButton = null;
        private RewardedVideoAttachment m_rewardedVideoAttachment;

        // Reset in BindTo: the bubble shooter can be connected to
        // the scene multiple times, so these need their default values again.
        private bool isForcingStarShower = false;
        /// <summary>
        /// Set when a booster is granted through the rewarded video; while it is set, the matching
        /// toggle handler returns at once, so the granted booster cannot be switched off.
        /// </summary>
        private bool isForcingSuperFill = false;
        private bool isForcingMoreBubbles = false;
        /// <summary>
        /// Looks the attachment up with FindObjectOfType on first use; a null result is not kept,
        /// so each later access searches the scene again until one is found.
        /// </summary>
        private RewardedVideoAttachment rewardedVideoAttachment
        {
            get
            {
                if (m_rewardedVideoAttachment == null)
                {
                    m_rewardedVideoAttachment = GameObject.FindObjectOfType<RewardedVideoAttachment>();
                }
                return m_rewardedVideoAttachment;
            }
        }

        /// <summary>
        /// Rebinds the helper to a popup: it resets the forcing flags, stores the services, rehooks
        /// the HUD events, empties the starting boosters and pushes current inventory counts to the
        /// HUD.
        /// </summary>
        internal void BindTo(MivilinLevelInfoPopup mivilinLevelInfoPopup, IPopupService popupService, MivilinInventory inventory, BoosterDatabase boosterDatabase, IconDatabase iconDatabase)
        {
            isForcingStarShower = false;
            isForcingSuperFill = false;
            isForcingMoreBubbles = false;
            // The award path may have hidden the close button during an earlier bind, so it is
            // shown again here.
            mivilinLevelInfoPopup.ToggleCloseButton(true);
            doDisableCloseButton = () => mivilinLevelInfoPopup.ToggleCloseButton(false);

            m_iconDatabase = iconDatabase;
            this.popupService = popupService;
            this.inventory = inventory;
            m_boosterDatabase = boosterDatabase;
            boosterHud = mivilinLevelInfoPopup.boosters;
            // Removing before adding leaves exactly one subscription per handler, even when BindTo
            // runs again on the same HUD.
            boosterHud.SuperFillToggleRequested -= ToggleSuperFillBooster;
            boosterHud.SuperFillToggleRequested += ToggleSuperFillBooster;
            boosterHud.MoreBubblesRequested -= ToggleMoreBubblesBooster;
            boosterHud.MoreBubblesRequested += ToggleMoreBubblesBooster;
            boosterHud.StarShowerToggleRequested -= ToggleStarShowerBooster;
            boosterHud.StarShowerToggleRequested += ToggleStarShowerBooster;
            // The starting set is emptied here, so the two reads below return false and the HUD
            // opens with super fill and more bubbles off.
            ClearPrelevelBoosters();

            boosterHud.superFillIsOn = startWithSuperFill;
            boosterHud.moreBubblesIsOn = startWithMoreBubbles;

            LogIt.Warn("No inventory for boosters yet! Making only implemented ones available.");

            // Counts come straight from the saved booster inventory, so they match what the toggle
            // handlers compare against.
            boosterHud.starShowerInvCount = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.StarShower);
            boosterHud.superFillInvCount = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.SuperFill);
            boosterHud.moreBubblesInvCount = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.MoreBubbles);

            boosterHud.starShowerInvCount = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.StarShower);
            boosterHud.playerData = SaveService.playerData;
            // Runs after the counts and playerData are assigned, so the refresh uses the values
            // just set.
            boosterHud.UpdateInventoryCount();
        }
        // go automatically to the popup to buy just the boost needed.
        private void OpenAndSendToFrontBoosterStorePopup(BoosterType boost)
        {
            // Stored before any early return; the confirm and award handlers act on whichever
            // booster was last offered here.
            m_boosterForSale = boost;
            if (popupService == null)
            {
                LogIt.Error(this, "null popupService");
                return;
            }
            m_currentBuyBoosterPopup = popupService.GetPopup<BuyBoosterPopup>("BuyBoosterPopup");
            if (m_currentBuyBoosterPopup == null)
            {
                LogIt.Error(this, "null m_currentBuyBoosterPopup");
                return;
            }

            // Remove-then-add keeps one handler per event when the same popup is reopened for
            // another booster.
            m_currentBuyBoosterPopup.CancelEvent -= HandleCancelBuyBooster;
            m_currentBuyBoosterPopup.CancelEvent += HandleCancelBuyBooster;

            m_currentBuyBoosterPopup.ConfirmEvent -= HandleConfirmBuyBooster;
            m_currentBuyBoosterPopup.ConfirmEvent += HandleConfirmBuyBooster;

            m_currentBuyBoosterPopup.DisplayBooster(boost, inventory);
            popupService.OpenAndGoToFrontOfQueue(m_currentBuyBoosterPopup);


            // The video offer is attached only when an ad is ready for this placement; its label
            // is the booster name in capitals, so SuperFill becomes "SUPERFILL".
            if (Sony.Advertising.IsVideoReadyAndAvailable(Sony.AdLocation.PRELEVELBOOSTER))
            {
                if (rewardedVideoAttachment == null)
                {
                    LogIt.Error(this, "null rewardedVideoAttachment");
                    return;
                }
                // Remove-then-add again prevents a second award when the store is opened more than
                // once.
                rewardedVideoAttachment.onVideoWatched -= HandleConfirmBoosterAwarded;
                rewardedVideoAttachment.onVideoWatched += HandleConfirmBoosterAwarded;
                rewardedVideoAttachment.placement = Sony.AdLocation.PRELEVELBOOSTER;
                rewardedVideoAttachment.Attach(m_currentBuyBoosterPopup.attachPoint, boost.ToString().ToUpper());
            }

        }
        /// <summary>
        /// Handles the buy popup's confirm: it checks coins against the database price, then grants
        /// the booster, charges coins, saves and shows the success popup, or otherwise opens the
        /// coin store.
        /// </summary>
        private void HandleConfirmBuyBooster() {
            try
            {
                if (m_boosterDatabase == null || SaveService == null || SaveService.playerData == null)
                {
                    LogIt.Error(this, "Cannot buy boosters without a booster database and player data.");
                    return;
                }

                var data = SaveService.playerData;
                int moneyCost = m_boosterDatabase.GetCoinCost(m_boosterForSale);
                int userMoney = data.GetCoins();
                // Example: a cost of 300 with 250 coins opens the coin store, while 300 coins buys
                // the booster; with 0 coins the first test fails, so even a free booster sends the
                // player to the coin store.
                if (userMoney > 0 && userMoney >= moneyCost)
                {
                    // Adds BOOSTER_QTY, which is 1, to the inventory before the coins are taken.
                    SaveService.playerData.boosterInventory.Add(m_boosterForSale, BOOSTER_QTY);
                    // The booster type picks the coin-removal reason and the stat to record; more
                    // bubbles and star shower set a flag, while the other types increase a
                    // counter.
                    switch (m_boosterForSale)
                    {
                        case BoosterType.MoreBubbles:
                            UserLevelStats.boostersPurchased_extraBubbles = true;
                            MivilinInventory.RemoveCoins(moneyCost, CoinEffector.BUYEXTRABUBBLES);
                            break;
                        case BoosterType.QueueExtend:
                            MivilinInventory.RemoveCoins(moneyCost, CoinEffector.BUYEXTRASWAP);
                            break;
                        case BoosterType.VerticalZap:
                            UserLevelStats.boostersPurchased_verticalZap++;
                            MivilinInventory.RemoveCoins(moneyCost, CoinEffector.BUYVERTICALZAP);
                            break;
                        case BoosterType.HorizontalZap:
                            UserLevelStats.boostersPurchased_horizontalZap++;
                            MivilinInventory.RemoveCoins(moneyCost, CoinEffector.BUYHORIZONTALZAP);
                            break;
                        case BoosterType.RainbowBubble:
                            UserLevelStats.boostersPurchased_rainbowBubble++;
                            MivilinInventory.RemoveCoins(moneyCost, CoinEffector.BUYRAINBOWBUBBLE);
                            break;
                        case BoosterType.SuperFill:
                            UserLevelStats.boostersPurchased_superfill++;
                            MivilinInventory.RemoveCoins(moneyCost, CoinEffector.BUYSUPERFILL);
                            break;
                        case BoosterType.ColorClear:
                            UserLevelStats.boostersPurchased_colorClear++;
                            MivilinInventory.RemoveCoins(moneyCost, CoinEffector.BUYCOLORCLEAR);
                            break;
                        case BoosterType.StarShower:
                            UserLevelStats.boostersPurchased_starShower = true;
                            MivilinInventory.RemoveCoins(moneyCost, CoinEffector.BUYSTARSHOWER);
                            break;
                    }
                    // Saves only after both the inventory and the coin balance have changed, so
                    // the two are written together.
                    SaveService.Save(true);
                    CloseBoosterStorePopup();
                    OpenAndSendToFrontPurchaseSuccessfulPopup(m_boosterForSale);
                    Sony.Analytics.VirtualPurchase_Event(m_boosterForSale.ToString(), moneyCost);
                }
                else
                {
                    OpenAndSendToFrontCoinShopPopup();
                }
            }
            catch (Exception e)
            {
                LogIt.Error(this, "Received " + e + ": " + e.Message);
            }
        }

        /// <summary>
        /// Grants a booster chosen elsewhere through the same path as a watched video, so it is
        /// also locked on, added to the inventory and shown in the success popup.
        /// </summary>
        public void HandleRandomBoosterAwarded(BoosterType type)
        {
            m_boosterForSale = type;
            HandleConfirmBoosterAwarded();
        }
        /// <summary>
        /// Runs when the rewarded video is watched, or from HandleRandomBoosterAwarded. For the
        /// three HUD boosters it turns the booster on in the starting set and the HUD, sets the
        /// forcing flag and calls SetBlockincrement. Any other type skips the switch but is still
        /// added to the inventory.
        /// </summary>
        private void HandleConfirmBoosterAwarded()
        {
            switch (m_boosterForSale)
            {
                case BoosterType.StarShower:
                    startWithStarShower = true;
                    boosterHud.starShowerIsOn = true;
                    isForcingStarShower = true;
                    RewardedBoosterHelper.SetBlockincrement(BoosterType.StarShower);
                    break;
                case BoosterType.SuperFill:
                    startWithSuperFill = true;
                    boosterHud.superFillIsOn = true;
                    isForcingSuperFill = true;
                    RewardedBoosterHelper.SetBlockincrement(BoosterType.SuperFill);
                    break;
                case BoosterType.MoreBubbles:
                    startWithMoreBubbles = true;
                    boosterHud.moreBubblesIsOn = true;
                    isForcingMoreBubbles = true;
                    RewardedBoosterHelper.SetBlockincrement(BoosterType.MoreBubbles);
                    break;
            }

            var mivilinLevelInfoPopup = popupService.GetPopup<MivilinLevelInfoPopup>(m_levelInfoPopupName);
            // Toggles are remembered after being forced on, so the HUD keeps the granted booster's
            // state.
            mivilinLevelInfoPopup.boosters.RememberToggles();
            doDisableCloseButton();

            
            // The awarded booster is added to the inventory as well as being switched on for the
            // level start.
            SaveService.playerData.boosterInventory.Add(m_boosterForSale, BOOSTER_QTY);

            // On the random-award path no buy popup may have been opened yet, and then this only
            // logs an error and returns.
            CloseBoosterStorePopup();
            OpenAndSendToFrontPurchaseSuccessfulPopup(m_boosterForSale);
        }
        /// <summary>
        /// Each purchase or award adds this many boosters, and the success popup shows the same
        /// number.
        /// </summary>
        const int BOOSTER_QTY = 1;

        private void OpenAndSendToFrontPurchaseSuccessfulPopup(BoosterType soldBooster)
        {
            // The popup is fetched by name, given the booster's icon and quantity, and moved to
            // the front of the queue.
            var openPopup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
            if (openPopup == null)
            {
                LogIt.Error(this, "Unable to get PurchaseSuccessPopup");
                return;
            }
            openPopup.productIcon = m_iconDatabase.GetIcon(soldBooster);
            openPopup.quantity = BOOSTER_QTY;
            openPopup.CloseEvent -= HandlePurchaseSuccessfulPopupCloseEvent;
            openPopup.CloseEvent += HandlePurchaseSuccessfulPopupCloseEvent;
            popupService.OpenAndGoToFrontOfQueue(openPopup);
        }

        /// <summary>
        /// Unsubscribes itself before closing, so the next time the shared popup opens its close
        /// calls this handler once.
        /// </summary>
        private void HandlePurchaseSuccessfulPopupCloseEvent()
        {
            var closePopup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
            closePopup.CloseEvent -= HandlePurchaseSuccessfulPopupCloseEvent;
            popupService.ClosePopup(closePopup);
        }

        /// <summary>
        /// Opened when the player cannot afford a booster. It resets the purchase flag so that only
        /// a purchase made in this visit counts, and it passes the inventory to the store.
        /// </summary>
        private void OpenAndSendToFrontCoinShopPopup()
        {
            var coinModal = popupService.GetPopup<CoinStorePopup>("CoinStorePopup");
            coinModal.CloseEvent -= HandleCoinCloseEvent;
            coinModal.CloseEvent += HandleCoinCloseEvent;
            coinModal.PurchaseSuccessful -= HandleCoinPurchaseSuccessfulEvent;
            coinModal.PurchaseSuccessful += HandleCoinPurchaseSuccessfulEvent;
            coinModal.inventory = inventory;
            didMakePurchaseInCoinStore = false;

            popupService.OpenAndGoToFrontOfQueue(coinModal);
        }

        /// <summary>
        /// The flag is set before closing so that CloseCoinShopPopup skips the
        /// closed-without-purchase request.
        /// </summary>
        private void HandleCoinPurchaseSuccessfulEvent(string thingPurchased)
        {
            didMakePurchaseInCoinStore = true;
            CloseCoinShopPopup();
        }

        /// <summary>
        /// Reached from both the purchase and the close events, so it removes both handlers before
        /// closing the shared popup.
        /// </summary>
        private void CloseCoinShopPopup()
        {
            var coinModal = popupService.GetPopup<CoinStorePopup>("CoinStorePopup");
            coinModal.CloseEvent -= HandleCoinCloseEvent;
            coinModal.PurchaseSuccessful -= HandleCoinPurchaseSuccessfulEvent;
            popupService.ClosePopup(coinModal);

            if (!didMakePurchaseInCoinStore)
            {
                // User closed coin store without buying anything
                Sony.IAM.Request(@"iam.shop.closedWithoutPurchase");
            }
        }

        private void HandleCoinCloseEvent()
        {
            CloseCoinShopPopup();
        }

        private void HandleCancelBuyBooster() {
            CloseBoosterStorePopup();
        }

        /// <summary>
        /// Used by cancel, purchase and award. It unhooks the buy popup's events and detaches the
        /// video offer, so a later watched video cannot award this booster again.
        /// </summary>
        private void CloseBoosterStorePopup()
        {
            if (m_currentBuyBoosterPopup == null)
            {
                LogIt.Error("BoosterHelper", "Cannot close a null booster popup.");
                return;
            }

            m_currentBuyBoosterPopup.CancelEvent -= HandleCancelBuyBooster;
            m_currentBuyBoosterPopup.ConfirmEvent -= HandleConfirmBuyBooster;
            if (rewardedVideoAttachment != null)
            {
                rewardedVideoAttachment.onVideoWatched -= HandleConfirmBoosterAwarded;
                rewardedVideoAttachment.Detach();
            }
            popupService.ClosePopup(m_currentBuyBoosterPopup);
        }

        /// <summary>
        /// The booster currently being sold or awarded, shared by the confirm, award and
        /// success-popup steps.
        /// </summary>
        private BoosterType m_boosterForSale;
        private BuyBoosterPopup m_currentBuyBoosterPopup;

        private MivilinInventory inventory;
        /// <summary>
        /// When more bubbles is off and none are owned, this opens the store for it; otherwise it
        /// flips the starting flag. Example: off with 0 owned opens the store, off with 2 owned
        /// turns it on, and on turns it off whatever the count. Toggling never changes the
        /// inventory.
        /// </summary>
        private void ToggleMoreBubblesBooster() {
            if (isForcingMoreBubbles)
            {
                return;
            }

            if (!startWithMoreBubbles && moreBubblesQuantity < 1)
            {
                var boosterBar = popupService.GetPopup<MivilinLevelInfoPopup>(m_levelInfoPopupName);
                // Toggle states are remembered before the store popup covers the level info popup.
                boosterBar.boosters.RememberToggles();

                OpenAndSendToFrontBoosterStorePopup(BoosterType.MoreBubbles);
            }
            else
            {
                startWithMoreBubbles = !startWithMoreBubbles;

                var levelInfoPopup = popupService.GetPopup<MivilinLevelInfoPopup>(m_levelInfoPopupName);
                levelInfoPopup.boosters.moreBubblesIsOn = startWithMoreBubbles;
                // The count is reread from the inventory so the HUD reflects any purchase made
                // since BindTo.
                levelInfoPopup.boosters.moreBubblesInvCount = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.MoreBubbles);
            }
        }

        /// <summary>
        /// Star shower works the same way: the store opens only when it is off and none are owned;
        /// otherwise the starting flag flips.
        /// </summary>
        private void ToggleStarShowerBooster()
        {
            if (isForcingStarShower)
            {
                return;
            }
            if (!startWithStarShower && starShowerQuantity < 1)
            {
                var boosterBar = popupService.GetPopup<MivilinLevelInfoPopup>(m_levelInfoPopupName);
                boosterBar.boosters.RememberToggles();

                OpenAndSendToFrontBoosterStorePopup(BoosterType.StarShower);
            }
            else
            {
                startWithStarShower = !startWithStarShower;

                var levelInfoPopup = popupService.GetPopup<MivilinLevelInfoPopup>(m_levelInfoPopupName);
                levelInfoPopup.boosters.starShowerIsOn = startWithStarShower;
                levelInfoPopup.boosters.starShowerInvCount = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.StarShower);
            }
        }

        /// <summary>
        /// Super fill follows the same rule; a booster locked on by a video returns before either
        /// branch runs.
        /// </summary>
        private void ToggleSuperFillBooster()
        {
            if (isForcingSuperFill)
            {
                return;
            }

            if (!startWithSuperFill && superFillQuantity < 1)
            {
                var boosterBar = popupService.GetPopup<MivilinLevelInfoPopup>(m_levelInfoPopupName);
                boosterBar.boosters.RememberToggles();

                OpenAndSendToFrontBoosterStorePopup(BoosterType.SuperFill);
            }
            else
            {
                startWithSuperFill = !startWithSuperFill;

                var levelInfoPopup = popupService.GetPopup<MivilinLevelInfoPopup>(m_levelInfoPopupName);
                levelInfoPopup.boosters.superFillIsOn = startWithSuperFill;
                levelInfoPopup.boosters.superFillInvCount = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.SuperFill);
            }
        }

        /// <summary>
        /// Only detaches the three toggle handlers; the stored services, popups and starting
        /// boosters stay as they are.
        /// </summary>
        internal void UnbindFrom(MivilinLevelInfoPopup mivilinLevelInfoPopup)
        {
            mivilinLevelInfoPopup.boosters.SuperFillToggleRequested -= ToggleSuperFillBooster;
            mivilinLevelInfoPopup.boosters.MoreBubblesRequested -= ToggleMoreBubblesBooster;
            mivilinLevelInfoPopup.boosters.StarShowerToggleRequested -= ToggleStarShowerBooster;
        }
        /// <summary>
        /// Resolves the singleton on every access rather than caching it.
        /// </summary>
        private LannodexSaveService SaveService
        {
            get
            {
                return LannodexSaveService.Instance;
            }
        }

        /// <summary>
        /// this is intercepting calls from the BOOSTERBAR
        /// and using the level config to determine when to use
        /// the boosters.
        /// </summary>
        private bool startWithSuperFill
        {
            get
            {
                return LevelConfigHasStartingBooster(BoosterType.SuperFill);
            }
            set
            {
                LevelConfigSetStartingBoosterUse(BoosterType.SuperFill, value);
            }
        }
        /// <summary>
        /// Stored in the same starting set as the others; ClearPrelevelBoosters empties it, but
        /// Finish leaves it unchanged.
        /// </summary>
        public bool startWithQueueExtend
        {
            get
            {
                return LevelConfigHasStartingBooster(BoosterType.QueueExtend);
            }
            set
            {
                LevelConfigSetStartingBoosterUse(BoosterType.QueueExtend, value);
            }
        }

        /// <summary>
        /// Removes star shower, super fill and more bubbles from the starting set; any other entry,
        /// such as queue extend, is kept.
        /// </summary>
        internal void Finish()
        {
            startWithStarShower = false;
            startWithSuperFill = false;
            startWithMoreBubbles = false;
        }

        public bool startWithMoreBubbles
        {
            get
            {
                return LevelConfigHasStartingBooster(BoosterType.MoreBubbles);
            }
            set
            {
                LevelConfigSetStartingBoosterUse(BoosterType.MoreBubbles, value);
            }
        }

        public bool startWithStarShower
        {
            get
            {
                return LevelConfigHasStartingBooster(BoosterType.StarShower);
            }
            set
            {
                LevelConfigSetStartingBoosterUse(BoosterType.StarShower, value);
            }
        }
        /// <summary>
        /// The quantities are read live from the save, so a booster bought in the store counts on
        /// the very next toggle.
        /// </summary>
        public int moreBubblesQuantity
        {
            get
            {
                return SaveService.playerData.boosterInventory.GetQuantity(BoosterType.MoreBubbles);
            }
        }
        public int starShowerQuantity
        {
            get
            {
                return SaveService.playerData.boosterInventory.GetQuantity(BoosterType.StarShower);
            }
        }
        public int superFillQuantity
        {
            get
            {
                return SaveService.playerData.boosterInventory.GetQuantity(BoosterType.SuperFill);
            }
        }




        /// <summary>
        /// A level configuration with no starting set counts as no starting boosters, so every
        /// booster reads as off.
        /// </summary>
        private bool LevelConfigHasStartingBooster(BoosterType boosterType)
        {
            string StartingBoostersKey = "startBoosters"; ;
            var startingBoosters = BaseGameInitializer.GetLevelConfiguration<HashSet<BoosterType>>(StartingBoostersKey);
            if (startingBoosters == null)
            {
                return false;
            }
            return startingBoosters.Contains(boosterType);
        }

        /// <summary>
        /// Reads the set, creates it when it is missing, adds or removes the one type and always
        /// writes the set back. Example: {SuperFill} with (MoreBubbles, true) becomes {SuperFill,
        /// MoreBubbles}, and then (SuperFill, false) leaves {MoreBubbles}.
        /// </summary>
        private void LevelConfigSetStartingBoosterUse(BoosterType boosterType, bool useOnLevelStart = true)
        {
            string StartingBoostersKey = "startBoosters";
            var startingBoosters = BaseGameInitializer.GetLevelConfiguration<HashSet<BoosterType>>(StartingBoostersKey);
            if (startingBoosters == null)
            {
                startingBoosters = new HashSet<BoosterType>();
            }

            if (useOnLevelStart && !startingBoosters.Contains(boosterType))
            {
                startingBoosters.Add(boosterType);
            }
            else if (!useOnLevelStart && startingBoosters.Contains(boosterType))
            {
                startingBoosters.Remove(boosterType);
            }

            BaseGameInitializer.SetLevelConfiguration(StartingBoostersKey, startingBoosters);
        }

        /// <summary>
        /// Replaces the starting set with a new empty one, so every startWith property reads false
        /// until a toggle or an award adds a booster.
        /// </summary>
        private void ClearPrelevelBoosters()
        {
            string StartingBoostersKey = "startBoosters";
            BaseGameInitializer.SetLevelConfiguration(StartingBoostersKey, new HashSet<BoosterType>());
        }

    }
}
