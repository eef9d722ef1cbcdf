/*
 * Drives the on-screen widget for a time-limited seasonal event. It reads the event state from
 * SeasonalEventManager, shows a countdown and a progress meter, and runs a chain of popups:
 * first-time intro, main event, pay-to-win, coin store, reward sequence, completed and failed.
 * Start stores a static instance so Initialize can forward to Init. Init re-reads the state,
 * chooses between hiding, failing and showing, and keeps a done callback that
 * DispatchInitCompleteEvent fires when a popup chain ends. Update polls each frame for the timer
 * text and colours, and swaps to the complete text once the completed flag is set by
 * CheckIfComplete.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using QuameVio.Popups;
using QuameVio.Lannodex;
using QuameVio.Frameworks.Localization;
using QuameVio.BubbleShooter;
using QuameVio.ServerService;

using System;
using System.Collections;

/// <summary>
/// Handles all the data and visuals to do with the seasonal event.
/// </summary>
namespace QuameVio.Lannodex
{
    public class SeasonalEventHUD : MonoBehaviour
    {
        /// <summary>
        /// Gets the pop up service. </summary>
        private IPopupService PopupService
        {
            // Resolved from the singleton on every access, so no reference is cached on this
            // component.
            get { return NewPopupService.Instance; }
        }

        /// <summary>
        /// Gets the save service. </summary>
        private LannodexSaveService SaveService
        {
            get { return LannodexSaveService.Instance; }
        }

        public float popupSpeed = 0.5f;

        [SerializeField]
        private MivilinInventory m_coinInventory;

        [SerializeField]
        private CollectionHudManager m_hudManager;

        [SerializeField]
        private Transform m_visualElements;

        [SerializeField]
        private Transform m_timerBar;

        [SerializeField]
        private Text m_timerText;

        [SerializeField]
        private GradientColor m_timerTextGrade;

        [SerializeField]
        private Outline m_timerTextOutline;

        /// <summary>
        /// Top, bottom and outline colours for the normal timer look; the Alert variants below
        /// replace them in Update once fewer than five hours remain.
        /// </summary>
        [SerializeField]
        private Color m_timerTextTopColor;

        [SerializeField]
        private Color m_timerTextBottomColor;

        [SerializeField]
        private Color m_timerTextOutColor;

        [SerializeField]
        private Color m_timerTextTopAlertColor;

        [SerializeField]
        private Color m_timerTextBottomAlertColor;

        [SerializeField]
        private Color m_timerTextOutAlertColor;

        [SerializeField]
        private Image m_rewardIcon;

        [SerializeField]
        private ImageFillMeter m_progressMeter;

        [SerializeField]
        private GameObject m_completeText;

        [SerializeField]
        private Animator m_GlowAndBurstAnim;

        [SerializeField]
        private Image m_characterIconImage;

        /// <summary>
        /// Set in Start, so the most recently started HUD is the one the static Initialize drives;
        /// if no HUD has started, Initialize just runs its callback.
        /// </summary>
        private static SeasonalEventHUD instance;

        private ActiveSeasonalEvent m_activeSeasonalEvent;

        /// <summary>
        /// Written only by CheckIfComplete and reset to false by Init; while true, Update shows the
        /// complete text and OnClick opens the rewards instead of the main popup.
        /// </summary>
        private bool completed;

        /// <summary>
        /// Routes CloseSeasonalEventPopup: when true it opens the pay-to-win popup and clears the
        /// flag, otherwise it dispatches the done callback.
        /// </summary>
        private bool payingToWin;

        /// <summary>
        /// Cleared each time the coin store opens and set by a successful purchase;
        /// CloseCoinShopPopup checks it to request the closed-without-purchase message.
        /// </summary>
        private bool didMakePurchaseInCoinStore;

        /// <summary>
        /// Guard so that Update calls OnClick only once for a paid win, because completed stays
        /// true every frame until Init resets both flags.
        /// </summary>
        private bool seasonalEventRewardPaid;

        /// <summary>
        /// Kept only in memory, so the intro shows at most once per HUD lifetime even though
        /// playerHasSeen stays false until OnClick sets it.
        /// </summary>
        private bool ftueShown;

        /// <summary>
        /// Caller's callback from PopSeasonalEventRewards; it is run and then cleared when the
        /// completed popup closes, so it fires once per reward sequence.
        /// </summary>
        private Action InitialSeasonalRewardSequenceEventDone;

        /// <summary>
        /// Overwritten on every Init call, and Init() with no argument clears it, so only the
        /// newest caller is notified.
        /// </summary>
        private event Action m_seasonalEventInitCompleteCallback;

        public void Start()
        {
            // When the meter's fill transition ends, completion is re-evaluated; the fill value
            // passed in is ignored.
            m_progressMeter.TransitionDoneEvent += CheckIfComplete;

            // start as tiny to pop in after seasonal event data is loaded
            this.transform.localScale = Vector3.zero;

            instance = this;

            m_activeSeasonalEvent = SeasonalEventManager.GetCurrentSeasonalEventState();

            // start as tiny to pop in after seasonal event data is loaded
            this.transform.localScale = Vector3.zero;

            // The countdown depends on server time, so the widget stays hidden until an event
            // exists and the time has been fetched.
            if (m_activeSeasonalEvent == null || !ServerTime.isServerTimeFetched)
            {
                HideHUD();
            }
        }

        public void Update()
        {
            if (m_activeSeasonalEvent != null)
            {
                if (completed)
                {
                    m_timerBar.gameObject.SetActive(false);
                    m_completeText.SetActive(true);

                    // Paid wins open the rewards without a tap; the flag is set first so that next
                    // frame's Update does not call OnClick again.
                    if (m_activeSeasonalEvent.paidToWin && !seasonalEventRewardPaid)
                    {
                        seasonalEventRewardPaid = true;

                        OnClick();
                    }
                }
                else
                {
                    m_timerText.text = m_activeSeasonalEvent.TimeRemainingText();

                    // Worked example: 4 h 59 min left gives TotalHours of about 4.98, which is
                    // under 5, so the alert colours apply; a null timeRemaining keeps the normal
                    // colours.
                    if (ActiveSeasonalEvent.timeRemaining != null
                        && ActiveSeasonalEvent.timeRemaining.Value.TotalHours < 5)
                    {
                        m_timerText.color = m_timerTextTopAlertColor;
                        m_timerTextGrade.firstColor = m_timerTextTopAlertColor;
                        m_timerTextGrade.secondColor = m_timerTextBottomAlertColor;
                        m_timerTextOutline.effectColor = m_timerTextOutAlertColor;
                    }
                    else
                    {
                        m_timerText.color = m_timerTextTopColor;
                        m_timerTextGrade.firstColor = m_timerTextTopColor;
                        m_timerTextGrade.secondColor = m_timerTextBottomColor;
                        m_timerTextOutline.effectColor = m_timerTextOutColor;
                    }

                    // oof. Must be expired
                    if (m_timerText.text == string.Empty)
                    {
                        // An empty remaining-time string is replaced by the localized "Expired"
                        // text.
                        m_timerText.text = Localization.GetText("Expired", null);
                    }
                }
            }
        }

        /// <summary>
        /// Does not clear the stored callback, so several dispatches before the next Init call the
        /// same callback again.
        /// </summary>
        void DispatchInitCompleteEvent()
        {
            if (this.m_seasonalEventInitCompleteCallback != null)
            {
                this.m_seasonalEventInitCompleteCallback();
            }
        }

        /// <summary>
        /// Only the visual child is deactivated; this component and its Update keep running.
        /// </summary>
        private void HideHUD()
        {
            LogIt.Mukul("Hiding Seasonal event HUD");

            m_visualElements.gameObject.SetActive(false);
        }

        /// <summary>
        /// Init must run before CheckIfComplete, because Init resets completed to false; in the
        /// reverse order the reset would erase the freshly computed result.
        /// </summary>
        public static void Initialize(Action doneCallback = null)
        {
            if (instance != null)
            {
                instance.Init(doneCallback);
                instance.CheckIfComplete(0);
            }
            else if (doneCallback != null)
                doneCallback();
        }

        public void Init(Action doneCallback = null)
        {
            this.m_seasonalEventInitCompleteCallback = doneCallback;

            m_activeSeasonalEvent = SeasonalEventManager.GetCurrentSeasonalEventState();

            // start as tiny to pop in after seasonal event data is loaded
            this.transform.localScale = Vector3.zero;

            // The event, its data and server time are all required; when any is missing the widget
            // hides and still dispatches, so the caller is never left waiting.
            if (m_activeSeasonalEvent == null || ActiveSeasonalEvent.seasonalEventData == null || !ServerTime.isServerTimeFetched)
            {
                HideHUD();
                DispatchInitCompleteEvent();
                return;
            }
            else
            {
                // The character image arrives later through SecondarySpriteLoaded, and Init
                // carries on without it.
                ContentDownloadManager.GetSprite(ActiveSeasonalEvent.seasonalEventData.secondaryChallengePopupImageId, SecondarySpriteLoaded);
            }

            // lock input if the player is paying to win before they open the popup
            if (m_activeSeasonalEvent.paidToWin)
            {
                // This lock is lifted by InputLocker.Reset in PopSeasonalEventRewards, which is
                // reached through Update and OnClick once the paid event counts as complete.
                InputLocker.allowedInputs = InputLocker.Inputs.NONE;
            }

            // Worked example: the player last saw 0.4 and current progress is 0.6, so the HUD
            // shakes and the meter goes from 0.4 to 0.6. UpdateUserViewedProgress runs after both
            // reads, so it cannot change this comparison.
            m_progressMeter.SetInitialValue(SeasonalEventManager.GetUserViewedProgress());

            // start vibrating
            if (SeasonalEventManager.GetUserViewedProgress() != m_activeSeasonalEvent.GetProgressRatio())
            {
                StartCoroutine(StartHUDShake());
            }

            m_progressMeter.fillAmount = m_activeSeasonalEvent.GetProgressRatio();

            SeasonalEventManager.UpdateUserViewedProgress();

            // Failure applies only to an unfinished event whose timer has elapsed while no other
            // popup is open; the return skips the state reset and reveal below.
            if (ActiveSeasonalEvent.timeRemaining != null && m_activeSeasonalEvent.GetProgressRatio() < 1)
            {
                if (ActiveSeasonalEvent.timeRemaining.Value.TotalSeconds <= 0 && PopupService.activePopup == null)
                {
                    PopSeasonalEventFailedPopup();
                    return;
                }
            }

            // Puts the widget back into its running look; the real completion state comes later
            // from CheckIfComplete.
            seasonalEventRewardPaid = false;
            completed = false;
            m_timerBar.gameObject.SetActive(true);
            m_completeText.SetActive(false);
            m_visualElements.gameObject.SetActive(true);
            
            // When the icon id is empty, the sprite already on the image stays.
            if(ActiveSeasonalEvent.seasonalEventData != null && !string.IsNullOrEmpty(ActiveSeasonalEvent.seasonalEventData.rewardIcon))
            {
                m_rewardIcon.sprite = PapaQuestService.instance.GetIcon(ActiveSeasonalEvent.seasonalEventData.rewardIcon);
            }

            // A seen event appears at full size and dispatches at once. An unseen one grows in
            // with a glow and leaves the dispatch to the end of the popup chain: intro close, then
            // OnClick, then main popup close.
            if (m_activeSeasonalEvent.playerHasSeen)
            {
                this.transform.localScale = Vector3.one;
                m_GlowAndBurstAnim.SetTrigger("Idle");

                DispatchInitCompleteEvent();
            }
            else
            {
                if (!ftueShown)
                {
                    ftueShown = true;
                    // PopFTUE hides the visual child, so the growth below stays invisible until
                    // CloseFtuePopup calls Init again and reactivates it.
                    PopFTUE();
                }

                GrowToExist();
                m_GlowAndBurstAnim.SetTrigger("Glow");
            }
        }

        private IEnumerator StartHUDShake()
        {
            yield return new WaitForEndOfFrame();

            // A one-second shake with strength 20, vibrato 15 and randomness 60, much stronger
            // than StartVibrating's strength of 1.
            this.transform.DOShakePosition(1, 20, 15, 60.0f, false);
        }

        private void SecondarySpriteLoaded(Sprite sprite)
        {
            // A null sprite keeps the current character image.
            if(sprite!=null)
            {
                m_characterIconImage.sprite = sprite;
            }
        }

        /// <summary>
        /// Call this to do the pop up effect to draw attention before popping up contents.
        /// </summary>
        public void StartVibrating()
        {
            this.transform.DOShakePosition(1, 1, 10, 90f, false);
        }

        //- FTUE --------------------------------------->
        public void PopFTUE()
        {
            HideHUD();

            SeasonalEventFTUEPopup Popup = PopupService.GetPopup<SeasonalEventFTUEPopup>("SeasonalEventFTUEPopup");
            // Removing the handler before adding it stops repeated opens from stacking handlers on
            // the shared popup; the other popup methods follow the same pattern.
            Popup.CloseEvent -= CloseFtuePopup;
            Popup.CloseEvent += CloseFtuePopup;

            PopupService.OpenAndCloseOthers(Popup);
        }

        public void CloseFtuePopup()
        {
            SeasonalEventFTUEPopup Popup = PopupService.GetPopup<SeasonalEventFTUEPopup>("SeasonalEventFTUEPopup");
            Popup.CloseEvent -= CloseFtuePopup;

            PopupService.ClosePopup(Popup);

            m_GlowAndBurstAnim.SetBool("Idle", false);
            m_GlowAndBurstAnim.SetTrigger("PopIn");
            m_GlowAndBurstAnim.SetTrigger("Glow");

            // Init runs again with the same callback to reveal the widget, now that ftueShown
            // blocks a second intro; OnClick then opens the main popup and marks the event as
            // seen.
            Init(this.m_seasonalEventInitCompleteCallback);

            OnClick();
        }

        //- Seasonal Event Complete stuff -------------->
        public void PopSeasonalEventRewards(Action closeCallback = null)
        {
            // Releases the input lock that Init set for paid wins.
            InputLocker.Reset();

            InitialSeasonalRewardSequenceEventDone = closeCallback;

            RewardData reward = SeasonalEventManager.GetReward();
            // With no reward, the caller's callback still runs, so the flow that waits on it
            // continues.
            if (reward == null)
            {
                LogIt.Error("SeasonalEventHUD", "There are no rewards. Something went wrong");
                if (closeCallback != null)
                    closeCallback();
                return;
            }


            // Closing the reward sequence leads to HandleCloseRewards, which saves, resets the
            // event data and opens the completed popup.
            m_hudManager.rewardSequenceHud.PopRewards(SeasonalEventManager.GetReward(), RewardSequenceType.SEASONAL, string.Empty, false, HandleCloseRewards);

            Sony.Analytics.LevelsChallenge_Event(QuestEffector.REWARDED, m_activeSeasonalEvent, SeasonalEventManager.GetReward().id);
        }

        private void HandleCloseRewards()
        {
            // Saves before ResetSeasonalEventData runs, then opens the completed popup.
            SaveService.Save(true);
            SeasonalEventManager.ResetSeasonalEventData();

            // Open Seasonal Event complete popup
            OpenSeasonalEventCompletePopup();
        }

        //- Completed Popup ---------------------------->
        private void OpenSeasonalEventCompletePopup()
        {
            SeasonalEventCompletedPopup Popup = PopupService.GetPopup<SeasonalEventCompletedPopup>("SeasonalEventCompletedPopup");
            Popup.CloseEvent -= HandleCloseSeasonalEventCompletePopup;
            Popup.CloseEvent += HandleCloseSeasonalEventCompletePopup;

            PopupService.OpenAndCloseOthers(Popup);
        }

        private void HandleCloseSeasonalEventCompletePopup()
        {
            SeasonalEventCompletedPopup Popup = PopupService.GetPopup<SeasonalEventCompletedPopup>("SeasonalEventCompletedPopup");
            Popup.CloseEvent -= HandleCloseSeasonalEventCompletePopup;

            PopupService.ClosePopup(Popup);

            if (InitialSeasonalRewardSequenceEventDone != null)
            {
                InitialSeasonalRewardSequenceEventDone();
                InitialSeasonalRewardSequenceEventDone = null;
            }

            // The done callback is dispatched before Init(), because that call replaces the stored
            // callback with null.
            DispatchInitCompleteEvent();

            // restart
            Init();
        }

        //- Normal Seasonal pop up -------------------->
        public void OnClick()
        {
            // Reward the player
            if (completed)
            {
                PopSeasonalEventRewards();

                return;
            }

            // Timer has expired. Show failure popup
            if (ActiveSeasonalEvent.timeRemaining != null && ActiveSeasonalEvent.timeRemaining.Value.TotalSeconds <= 0)
            {
                PopSeasonalEventFailedPopup();

                return;
            }

            // pop main popup
            m_GlowAndBurstAnim.SetBool("Glow", false);
            m_GlowAndBurstAnim.SetTrigger("Idle");
            // The event is flagged as seen only after the popup opens; the flag is then written
            // back through the manager.
            PopSeasonalEventPopup();

            // the user has seen this seasonal event data. Flag it!
            m_activeSeasonalEvent.playerHasSeen = true;
            SeasonalEventManager.SetNewSeasonalEventData(m_activeSeasonalEvent, false);
        }


        //- Main Seasonal pop up ------------------->
        public void PopSeasonalEventPopup()
        {
            SeasonalEventPopup Popup = PopupService.GetPopup<SeasonalEventPopup>("SeasonalEventPopup");
            Popup.CloseEvent -= CloseSeasonalEventPopup;
            Popup.CloseEvent += CloseSeasonalEventPopup;
            Popup.PayToWin -= OpenPayToWinPopup;
            Popup.PayToWin += OpenPayToWinPopup;

            // The popup starts at the widget's position at near-zero scale.
            Popup.movementTarget.position = transform.position;
            Popup.movementTarget.localScale = new Vector3(0.0001f, 0.0001f, 0.0001f);

            // graphics need to be set after movement set because of sorting order
            Popup.Init();

            PopupService.OpenAndCloseOthers(Popup);
        }

        private void CloseSeasonalEventPopup()
        {
            SeasonalEventPopup Popup = PopupService.GetPopup<SeasonalEventPopup>("SeasonalEventPopup");
            Popup.CloseEvent -= CloseSeasonalEventPopup;
            Popup.PayToWin -= OpenPayToWinPopup;

            PopupService.ClosePopup(Popup);

            // The flag is cleared once the pay-to-win popup has been opened, so a later plain
            // close dispatches normally.
            if (payingToWin)
            {
                PopPayToWinPopup();
                payingToWin = false;
            }
            else
            {
                DispatchInitCompleteEvent();
            }
        }

        public void OpenPayToWinPopup()
        {
            // The flag is set before closing so the close handler routes to the pay-to-win popup
            // instead of dispatching.
            payingToWin = true;
            CloseSeasonalEventPopup();
        }

        //- Seasonal Pay to win ------------------->
        public void PopPayToWinPopup()
        {
            SeasonalEventPayToWinPopup Popup = PopupService.GetPopup<SeasonalEventPayToWinPopup>("SeasonalEventPayToWinPopup");
            Popup.CloseEvent -= QuitPayToWinPopup;
            Popup.CloseEvent += QuitPayToWinPopup;
            Popup.WinFill -= OnPayToWinClicked;
            Popup.WinFill += OnPayToWinClicked;

            Popup.Init();

            PopupService.OpenAndCloseOthers(Popup);
        }

        public bool SpendCoins(int count, CoinEffector cause)
        {
            // Balance is read from the serialized inventory while removal goes through the static
            // RemoveCoins. Worked example: 100 coins against a cost of 120 returns false and
            // removes nothing; an exact match passes.
            if (m_coinInventory.coinCount >= count)
            {
                MivilinInventory.RemoveCoins(count, cause, null);

                return true;
            }
            else
            {
                return false;
            }
        }

        public void OnPayToWinClicked()
        {
            // User has paid to win
            if (SpendCoins(m_activeSeasonalEvent.PayToWinCost(), CoinEffector.BUYSEASONALCOMPLETION))
            {
                Sony.Analytics.LevelsChallenge_Event(QuestEffector.PAYWIN, m_activeSeasonalEvent, string.Empty);

                // Progress is set to the target amount so the ratio reaches 1, and paidToWin makes
                // Update open the rewards on its own.
                m_activeSeasonalEvent.progress = ActiveSeasonalEvent.seasonalEventData.amount;
                m_activeSeasonalEvent.paidToWin = true;

                SeasonalEventManager.SetNewSeasonalEventData(m_activeSeasonalEvent, true);

                ClosePayToWinPopup();
                // Init re-runs with the current callback: it locks input for the paid win and
                // fills the meter, and the meter's transition callback then marks the event
                // complete.
                Init(this.m_seasonalEventInitCompleteCallback);
            }
            // do not allow interaction and put coin store in front
            else
            {
                // The pay-to-win popup stays open behind the coin store, which is pushed to the
                // front of the queue.
                Sony.IAM.Request("iam.shop.noCoinsPopup", null, null, null);
                OpenAndSendToFrontCoinShopPopup();
            }
        }

        public void QuitPayToWinPopup()
        {
            ClosePayToWinPopup();

            // Leaving pay-to-win returns to the main event popup rather than finishing the chain.
            PopSeasonalEventPopup();
        }

        public void ClosePayToWinPopup()
        {
            SeasonalEventPayToWinPopup Popup = PopupService.GetPopup<SeasonalEventPayToWinPopup>("SeasonalEventPayToWinPopup");
            Popup.CloseEvent -= QuitPayToWinPopup;
            Popup.WinFill -= OnPayToWinClicked;

            PopupService.ClosePopup(Popup);
        }

        //- Failed Popup ----------------------->
        private void PopSeasonalEventFailedPopup()
        {
            SeasonalEventFailedPopup Popup = PopupService.GetPopup<SeasonalEventFailedPopup>("SeasonalEventFailedPopup");
            Popup.CloseEvent -= ClosedSeasonalEventFailedPopup;
            Popup.CloseEvent += ClosedSeasonalEventFailedPopup;

            // The popup is given the saved progress before ResetSeasonalEventData runs.
            Popup.Init(SaveService.playerData.activeSeasonalEventProgress);
            PopupService.OpenAndCloseOthers(Popup);

            SeasonalEventManager.ResetSeasonalEventData();

            Sony.Analytics.LevelsChallenge_Event(QuestEffector.FAIL, m_activeSeasonalEvent, string.Empty);
        }

        private void ClosedSeasonalEventFailedPopup()
        {
            SeasonalEventFailedPopup Popup = PopupService.GetPopup<SeasonalEventFailedPopup>("SeasonalEventFailedPopup");
            Popup.CloseEvent -= ClosedSeasonalEventFailedPopup;

            PopupService.ClosePopup(Popup);

            // show new one if active
            DispatchInitCompleteEvent();
            // Init re-reads the state and shows the next event if there is one, or hides the
            // widget.
            Init();
        }

        //- Seasonal Pay to win coin popup ---->
        private void OpenAndSendToFrontCoinShopPopup()
        {
            CoinStorePopup Popup = PopupService.GetPopup<CoinStorePopup>("CoinStorePopup");
            Popup.CloseEvent -= HandleCoinCloseEvent;
            Popup.CloseEvent += HandleCoinCloseEvent;

            Popup.PurchaseSuccessful -= HandleCoinPurchaseSuccessfulEvent;
            Popup.PurchaseSuccessful += HandleCoinPurchaseSuccessfulEvent;

            // The inventory is looked up in the scene rather than taken from the serialized field;
            // a null result is logged but still assigned.
            MivilinInventory inventory = GameObject.FindObjectOfType<MivilinInventory>();

            if (inventory == null)
            {
                LogIt.Error(this, "null inventory");
            }

            Popup.inventory = inventory;

            // movement is done in popup script to enable positioning via artist.
            PopupService.OpenAndGoToFrontOfQueue(Popup);

            // Cleared after opening; a successful purchase sets it again before the store closes.
            didMakePurchaseInCoinStore = false;
        }

        void HandleCoinPurchaseSuccessfulEvent(string thingPurchased)
        {
            didMakePurchaseInCoinStore = true;

            CloseCoinShopPopup();
        }

        void HandleCoinCloseEvent()
        {
            CloseCoinShopPopup();
        }

        void CloseCoinShopPopup()
        {
            CoinStorePopup Popup = PopupService.GetPopup<CoinStorePopup>("CoinStorePopup");
            Popup.CloseEvent -= HandleCoinCloseEvent;
            Popup.PurchaseSuccessful -= HandleCoinPurchaseSuccessfulEvent;

            PopupService.ClosePopup(Popup);

            // Purchase was not successful. Send IAM
            if (!didMakePurchaseInCoinStore)
            {
                Sony.IAM.Request("iam.shop.closedWithoutPurchase", null, null, null);
            }
        }

        //- Functions -------------------------->
        public void CheckIfComplete(float fill)
        {
            // The fill argument is ignored; completion is decided only by the manager.
            completed = SeasonalEventManager.ShouldRewardPlayerIfSeasonalEventComplete();
        }

        /// <summary>
        /// The context menu entry lets this growth run from the Inspector; it scales from zero to
        /// full size over one second with a bounce ease.
        /// </summary>
        [ContextMenu("Grow HUD into existance")]
        public void GrowToExist()
        {
            this.transform.localScale = Vector3.zero;
            this.transform.DOScale(Vector3.one, 1.0f).SetEase(Ease.OutBounce);
        }
    }
}
