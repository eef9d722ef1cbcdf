/*
 * Runs the HUD at the top of the collection map screen. It wires the coin counter, heart counter,
 * play button, mission widgets and mail button to handlers here, and runs every popup flow they
 * start: coin store and purchase results, no-hearts and heart-refill offers, mailbox, send lives,
 * leaderboard, settings with its About and debug popups, and the exit prompt. Most flows follow
 * one pattern: fetch the popup by string key from the shared popup service, remove then add its
 * event handlers, open it, and on close remove them before closing. Play requests pass a chain of
 * guards before writing level configuration, saving and loading the gameplay scene. The inbox
 * lives in a static field that Start creates, and the badge and mailbox read it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UDebug = UnityEngine.Debug;
using Debug = System.Diagnostics.Debug;

//------------------------------------------------------------------------
// A component to control the HUD elements at the top of the Map Screen.
//------------------------------------------------------------------------

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Unity calls Awake, then OnEnable, then Start, and the class depends on that order: Awake
    /// creates m_coinCountHud before OnEnable subscribes to its shop event, and Start gives it the
    /// inventory afterwards.
    /// </summary>
    public class CollectionHudManager : MonoBehaviour
    {
        //-------------------------------------------------------
        // Statics
        //-------------------------------------------------------
        private static Inbox s_inbox;

        //-------------------------------------------------------
        // Fields
        //-------------------------------------------------------

        [SerializeField]
        private MivilinInventory m_inventory;
        /// <summary>
        /// Supplies heart counts, the maximum, the next-heart timer and the unlimited-hearts flags;
        /// every play request, refill, rewarded video and accepted mail gift goes through it.
        /// </summary>
        [SerializeField]
        private HeartService m_heartService;

        /// <summary>
        /// Only a prefab; Awake instantiates it under m_coinCountParent, and that runtime copy,
        /// kept in m_coinCountHud, is what receives the inventory and raises the shop request.
        /// </summary>
        [SerializeField]
        private CoinCountHud m_coinCountPrefab;
        [SerializeField]
        private Transform m_coinCountParent;

        [SerializeField]
        //I don't like where the HeartCounter is, buuuuuuut I have no access to it via code
        //and adding that support is super message-y because it needs to be added to a lot of things.
        private HeartCounter m_heartCounter;

        /// <summary>
        /// Its level field holds the one-based number of the next level. Start sets it to
        /// highestLevelCompletedIndex + 2, and HandleGameplayRequested subtracts one to get the
        /// level index it passes to the game.
        /// </summary>
        [SerializeField]
        private PlayButtonHud m_playButtonHud;

        [SerializeField]
        private Button m_mailButton;
        /// <summary>
        /// Active only while the inbox reports at least one unread message; UpdateMailboxBadge sets
        /// this object and the count text beside it together.
        /// </summary>
        [SerializeField]
        private GameObject m_mailboxBadgeObject;
        [SerializeField]
        private Text m_mailboxBadgeText;

        [SerializeField]
        private PapaQuestHUD m_papapQuestHud;

        /// <summary>
        /// Hidden in Start and shown by UpdateMissionGoalHud only for a current mission other than
        /// the first one; a click on it opens the mission goal popup.
        /// </summary>
        [SerializeField]
        private MissionGoalHud m_missionGoalHud;
        /// <summary>
        /// Kept hidden by Start; ShowMissionCompleteHud turns it on with the icon of the mission
        /// reward not yet awarded and hooks the caller's callback to its click.
        /// </summary>
        [SerializeField]
        private MissionCompleteHud m_missionCompleteHud;
        [SerializeField]
        private MissionService m_missionService;

        [SerializeField]
        private SeasonalEventHUD m_seasonalEventHud;

        [SerializeField]
        private ChallengeModeHUD m_challengeModeHud;

        [SerializeField]
        private LannodexMinimapEventHUD m_minimapHud;

        [SerializeField]
        private RewardsSequenceHud m_rewardSequenceHud;

        [SerializeField]
        private IconDatabase m_iconDatabase;

        [SerializeField]
        private MivilinDatabase m_mivilinDatabase;

        /// <summary>
        /// FormerlySerializedAs lets Unity load values saved under the field name given in the
        /// attribute, so scene and prefab assignments survive the rename; removing the attribute
        /// drops those stored references.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("m_lannodexPlacematGrid")]
        private PlacematViewModel m_placematViewModel;

        /// <summary>
        /// Its enabled flag also gates play: HandleGameplayRequested returns early while the
        /// ScrollRect is disabled, and ModifyScrollInput is what toggles it.
        /// </summary>
        [SerializeField]
        private ScrollRect m_placematScrollView;

        /// <summary>
        /// The back button closes an open pane first; the exit popup is considered only when no
        /// pane is open.
        /// </summary>
        [SerializeField]
        private CollectionPanesController m_panesController;

        /// <summary>
        /// Scene loaded when the player opens a friend's collection from the leaderboard user info
        /// popup.
        /// </summary>
        [SerializeField]
        private string collectionFriendsSceneName = "CollectionFriend";

        /// <summary>
        /// Created in Start and shared by every Facebook login button in these popups; each flow
        /// attaches its own FinishEvent handler before calling StartFlow.
        /// </summary>
        private FacebookLoginFlowController m_facebookLoginFlowController;

        /// <summary>
        /// Backing cache for the rewardedVideoAttachment property, which fills it on first use.
        /// </summary>
        private RewardedVideoAttachment m_rewardedVideoAttachment;

        /// <summary>
        /// Turns true only when HandleGameplayRequested commits to loading a regular level; the
        /// infinity launch does not set it, and nothing in this class clears it.
        /// </summary>
        private bool m_isGameLaunching;

        #region World Discovery Fields
        /// <summary>
        /// Looked up in Start; the support button uses it to show the help center when the
        /// support-client constant is 1.
        /// </summary>
        private ZDKUI zdkUI;
        #endregion

        /// <summary>
        /// Enabled and disabled through isInteractable; while it is off, this canvas receives no UI
        /// clicks.
        /// </summary>
        [SerializeField]
        private GraphicRaycaster m_graphicRaycaster;

        private bool m_isInteractable;
        /// <summary>
        /// Reset to false each time the main coin store opens and set by HandlePurchaseSuccessful;
        /// CloseCoinStorePopup sends the closed-without-purchase message and close event only while
        /// it is false.
        /// </summary>
        private bool didMakePurchaseInCoinStore;

        /// <summary>
        /// Stays true while a ProcessBackButton coroutine is waiting, so extra Escape presses in
        /// that window start no second coroutine.
        /// </summary>
        private bool backButtonProcessing;

        /// <summary>
        /// Set when a rewarded video is watched; while true, HandleNoHeartsConfirmHeartSale adds
        /// one heart instead of charging coins and skips the coin check.
        /// </summary>
        private bool isRewardingFreeHeart;

        #region Popup Fields

        /// <summary>
        /// Kept so the confirm and cancel handlers remove their handlers from the same instance
        /// they were added to.
        /// </summary>
        private ExitPopup m_exitPopup;
        /// <summary>
        /// The runtime copy of the coin counter prefab made in Awake; OnEnable and OnDisable
        /// subscribe to it and PlayCoinCollectAnim forwards to it.
        /// </summary>
        private CoinCountHud m_coinCountHud;
        /// <summary>
        /// Held so HandleCloseComingSoonEvent can detach from and close the instance
        /// HandleGameplayRequested opened.
        /// </summary>
        private LannodexComingSoonPopup m_comingSoonPopup;
        /// <summary>
        /// Remembered so later play requests can remove HandleGameplayRequested from this popup's
        /// ConfirmEvent.
        /// </summary>
        private ConfirmPopup m_ftuePlayPopup;

        #endregion Popup Fields

        #region Scene Fields

        /// <summary>
        /// Scene passed to BaseGameInitializer.PlayLevel by both the regular and the infinity
        /// launch.
        /// </summary>
        private const string gameplaySceneName = "LannodexGameplay";

        #endregion

        //-------------------------------------------------------
        // Services
        //-------------------------------------------------------

        private LannodexSaveService saveService
        {
            get
            {
                // Read through the singleton on every access instead of being cached, so each null
                // check below tests the current instance.
                return LannodexSaveService.Instance;
            }
        }

        private IPopupService m_popupService
        {
            get
            {
                // Every popup here is fetched, opened and closed through this service;
                // HandleCoinShopRequested and the store openers return with an error log when it
                // is null.
                return NewPopupService.Instance;
            }
        }

        //-------------------------------------------------------
        // Config Values
        //-------------------------------------------------------

        private int m_refillHeartCoinPrice
        {
            get
            {
                // Read from the constants table on every access, under the same HEART_COST key
                // AttemptBuyHearts and OpenBuyHeartRefillPopup use, so all three agree on the
                // price.
                return GameConstants.GetInt("HEART_COST");
            }
        }

        //-------------------------------------------------------
        // Properties
        //-------------------------------------------------------

        public event Action GoingToGameplayStarted = delegate { };

        public PapaQuestHUD papaQuestHud
        {
            get
            {
                return m_papapQuestHud;
            }
        }

        public MissionGoalHud MissionGoalRef
        {
            get
            {
                return m_missionGoalHud;
            }
        }

        public MissionService MissionServiceRef
        {
            get
            {
                return m_missionService;
            }
        }


        public SeasonalEventHUD seasonalEventHud
        {
            get
            {
                return m_seasonalEventHud;
            }
        }

        public ChallengeModeHUD challengeModeHud
        {
            get
            {
                return m_challengeModeHud;
            }
        }


        public LannodexMinimapEventHUD minimapHud
        {
            get
            {
                return m_minimapHud;
            }
        }

        public RewardsSequenceHud rewardSequenceHud
        {
            get
            {
                return m_rewardSequenceHud;
            }
        }

        public IconDatabase IconDB
        {
            get
            {
                return m_iconDatabase;
            }
        }

        public MivilinDatabase MivilinDB
        {
            get
            {
                return m_mivilinDatabase;
            }
        }


        public PlacematViewModel PlacematViewModel
        {
            get { return m_placematViewModel; }
        }

        private RewardedVideoAttachment rewardedVideoAttachment
        {
            get
            {
                // FindObjectOfType searches the scene only while the cache is null; Unity's
                // overloaded null check also counts a destroyed attachment as null, so a destroyed
                // one is searched for again.
                if (m_rewardedVideoAttachment == null)
                {
                    m_rewardedVideoAttachment = FindObjectOfType<RewardedVideoAttachment>();
                }

                return m_rewardedVideoAttachment;
            }
        }

        public bool IsScrollEnabled
        {
            // Reports the ScrollRect's enabled flag, which ModifyScrollInput sets;
            // HandleGameplayRequested refuses to start play while it is false.
            get { return m_placematScrollView.enabled; }
        }

        public bool isInteractable
        {
            get
            {
                return m_isInteractable;
            }
            set
            {
                m_isInteractable = value;
                // Setting the raycaster with the flag keeps the stored value and actual click
                // handling from drifting apart.
                m_graphicRaycaster.enabled = value;
            }
        }

        public bool IsGameLaunching
        {
            get
            {
                return m_isGameLaunching;
            }
        }

        //-------------------------------------------------------
        // Methods
        //-------------------------------------------------------

        void Awake()
        {
            // Goes through the setter, so the raycaster is enabled as well as the flag.
            isInteractable = true;
            // Must happen here, before OnEnable subscribes to CoinShopRequested on this instance;
            // passing false keeps the prefab's local position, rotation and scale relative to the
            // parent.
            m_coinCountHud = Instantiate(m_coinCountPrefab, m_coinCountParent, false) as CoinCountHud;
        }

        // Use this for initialization
        void Start()
        {

            // A pref set before a scene change asks this screen to reopen the leaderboard;
            // clearing it before starting the coroutine makes the request fire only once.
            if (LeaderboardUserInfoData.PrefSetForSceneChange())
            {
                LeaderboardUserInfoData.ClearPrefForSceneChange();
                StartCoroutine(WaitThenOpenLeaderboard());
            }

            m_coinCountHud.inventory = m_inventory;
            // Example: highestLevelCompletedIndex 4 gives play button level 6, which
            // HandleGameplayRequested turns back into level index 5.
            m_playButtonHud.level = saveService.playerData.highestLevelCompletedIndex + 2;
            zdkUI = FindObjectOfType<ZDKUI>();

            m_facebookLoginFlowController = new FacebookLoginFlowController();

            // Unity's object truthiness skips this when the widget is unassigned or destroyed;
            // UpdateMissionGoalHud decides later whether to show it.
            if (m_missionGoalHud)
            {
                m_missionGoalHud.gameObject.SetActive(false);
            }

            HideMissionCompleteHud();

            // Creates the shared inbox if needed; CloseMailboxPopup and UpdateMailboxBadge read
            // s_inbox, so this has to run before they do.
            InitializeInbox();

            // A session already logged in at startup gets the same new-friends request that a
            // later login triggers through LoginSuccessEvent.
            if (FbService.instance.IsLoggedIn)
            {
                HandleLoginSuccess();
            }
        }


        private void Update()
        {
            // Keyboard O calls the same daily gift handler that the About popup's
            // NewDailyGiftRequested event uses.
            if (Input.GetKeyDown(KeyCode.O))
            {
                HandleNewDailyGiftRequested();
            }

            // GetKeyUp reacts on release; in Unity the Android back button also reports as Escape.
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                OnBackButton();
            }

        }

        /// <summary>
        /// Resolves the goal icon in three steps, mission reward id to bubble icon name to sprite,
        /// and passes it with the unlock level number to the widget.
        /// </summary>
        public void UpdateMissionGoalHud()
        {
            MissionInfo missionInfo = m_missionService.GetCurrentMissionInfo();

            bool doShowMission = (missionInfo != null) ? true : false;

            // The first mission is excluded by an exact id match, so the widget stays hidden then
            // even though mission info exists.
            if (missionInfo != null && missionInfo.missionId == "FindSmurfette")
            {
                // we don't show the mission goal during the first mission
                doShowMission = false;
            }

            if (doShowMission)
            {
                string goalMivilinId = missionInfo.unlocksMivilinId;
                string bubbleIconName = m_mivilinDatabase.GetBubbleIconName(goalMivilinId);
                Sprite goalMivilinSprite = m_iconDatabase.GetIcon(bubbleIconName);
                int goalMivilinLevel = missionInfo.mivilinUnlockLevelNumber;

                m_missionGoalHud.gameObject.SetActive(true);
                m_missionGoalHud.SetUI(goalMivilinSprite, goalMivilinLevel);
            }
            else
            {
                m_missionGoalHud.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Does nothing at all when the widget is missing, so in that case the callback is never
        /// attached and will not run.
        /// </summary>
        public void ShowMissionCompleteHud(Action Callback)
        {
            if (m_missionCompleteHud)
            {
                m_missionCompleteHud.gameObject.SetActive(true);

                // look up the mivilin associated with this completed mission.
                string mivilinId = saveService.playerData.missionNpcNotYetAwarded;
                string bubbleIconName = m_mivilinDatabase.GetBubbleIconName(mivilinId);
                Sprite mivilinSprite = m_iconDatabase.GetIcon(bubbleIconName);

                // set that mivilin's icon
                if (mivilinSprite)
                {
                    // Init runs only when a sprite was found for the unawarded reward; without one
                    // the widget is shown without a new icon being set.
                    m_missionCompleteHud.Init(mivilinSprite);
                }
                
                // Removing before adding means calling this twice with the same callback leaves a
                // single subscription.
                m_missionCompleteHud.ClickEvent -= Callback;
                m_missionCompleteHud.ClickEvent += Callback;
            }
        }

        public void HideMissionCompleteHud()
        {
            if (m_missionCompleteHud)
            {
                m_missionCompleteHud.gameObject.SetActive(false);
            }
        }

        private void OnEnable()
        {
            // The remove-then-add pairs leave exactly one subscription even if this handler is
            // already attached when OnEnable runs.
            m_coinCountHud.CoinShopRequested -= HandleCoinShopRequested;
            m_coinCountHud.CoinShopRequested += HandleCoinShopRequested;

            m_heartCounter.PlusClickEvent += OnHeartCounterPlusClicked;

            m_playButtonHud.PlayGameplayRequested -= HandleGameplayRequested;
            m_playButtonHud.PlayGameplayRequested += HandleGameplayRequested;

            m_missionGoalHud.ClickEvent += OnMissionGoalHudClicked;

            m_mailButton.onClick.AddListener(OnMailButtonClicked);

            // Every login success during this component's lifetime, not only the one found in
            // Start, triggers the new-friends notification request.
            FbService.instance.LoginSuccessEvent += HandleLoginSuccess;
        }

        private void OnDisable()
        {
            m_coinCountHud.CoinShopRequested -= HandleCoinShopRequested;

            m_heartCounter.PlusClickEvent -= OnHeartCounterPlusClicked;

            m_playButtonHud.PlayGameplayRequested -= HandleGameplayRequested;

            m_missionGoalHud.ClickEvent -= OnMissionGoalHudClicked;

            FbService.instance.LoginSuccessEvent -= HandleLoginSuccess;

            // Unity's null check also covers a button already destroyed during scene teardown,
            // when OnDisable runs too.
            if (m_mailButton)
            {
                m_mailButton.onClick.RemoveListener(OnMailButtonClicked);
            }
        }

        private void HandleLoginSuccess()
        {
            // Contact T&T for them to evaluate if a user has new Facebook friends playing the game
            // so that we can send a card named new_friends_playing
            // This message is contacting T&T instead of re-reading reminder data as we should only remind a user
            // about other people playing one time when the user log in AND the last time the user saw the card.
            TransactionalManager.instance.SendNotifications(TransactionalManager.NotificationType.NewFriendPlaying, null, null);
        }

        private void OnMissionGoalHudClicked()
        {
            OpenMissionGoalPopup();
        }

        /// <summary>
        /// Builds the popup from the current mission the same way UpdateMissionGoalHud does but
        /// without a null check, relying on the widget being visible, which UpdateMissionGoalHud
        /// allows only for non-null mission info.
        /// </summary>
        private void OpenMissionGoalPopup()
        {
            MissionGoalPopup popup = m_popupService.GetPopup<MissionGoalPopup>("MissionGoalPopup");

            MissionInfo missionInfo = m_missionService.GetCurrentMissionInfo();

            string goalMivilinId = missionInfo.unlocksMivilinId;
            string bubbleIconName = m_mivilinDatabase.GetBubbleIconName(goalMivilinId);
            Sprite goalMivilinSprite = m_iconDatabase.GetIcon(bubbleIconName);
            int goalMivilinLevel = missionInfo.mivilinUnlockLevelNumber;

            popup.SetGoalLevel(goalMivilinLevel);

            popup.SetRewardSprite(goalMivilinSprite);

            popup.ConfirmEvent += OnMissionGoalPopupConfirmClicked;
            popup.CancelEvent += CloseMissionGoalPopup;

            m_popupService.OpenAndGoToFrontOfQueue(popup);
        }

        private void OnMissionGoalPopupConfirmClicked()
        {
            // Play is attempted before the popup closes; if a guard in HandleGameplayRequested
            // blocks play, the popup still closes.
            HandleGameplayRequested();
            CloseMissionGoalPopup();
        }

        private void CloseMissionGoalPopup()
        {
            MissionGoalPopup popup = m_popupService.GetPopup<MissionGoalPopup>("MissionGoalPopup");
            popup.ConfirmEvent -= OnMissionGoalPopupConfirmClicked;

            m_popupService.ClosePopup(popup);
        }

        public void PlayCoinCollectAnim()
        {
            m_coinCountHud.PlayCoinCollectAnim();
        }

        /// <summary>
        /// The confirm button starts play through HandleGameplayRequested, which removes itself
        /// from this popup once the level and message guards pass.
        /// </summary>
        public void OpenFTUEPlayButtonPopup()
        {
            m_ftuePlayPopup = m_popupService.GetPopup<ConfirmPopup>("PressPlayFTUE");
            m_ftuePlayPopup.ConfirmEvent += HandleGameplayRequested;
            m_popupService.OpenAndCloseOthers(m_ftuePlayPopup);

        }


        /// <summary>
        /// Opens the general coin store from the coin counter. Guards run in order: input lock,
        /// popup service, popup instance, and each failure logs and returns with no store opened.
        /// The whole body is in a try so an exception is logged instead of escaping into the
        /// widget's event.
        /// </summary>
        public void HandleCoinShopRequested()
        {
            try
            {
                if (InputLocker.IsLocked(InputLocker.Inputs.OTHER))
                {
                    LogIt.Log(this, "Blocked coin shop because InputLocker.allowedInputs: " + InputLocker.allowedInputs);
                    return;
                }

                if (m_popupService == null)
                {
                    LogIt.Error(this, "null m_popupService");
                    return;
                }

                CoinStorePopup popup = m_popupService.GetPopup<CoinStorePopup>("CoinStorePopup");

                if (popup == null)
                {
                    LogIt.Error(this, "Received a null CoinStorePopup from the m_popupService.");
                    return;
                }

                // The no-hearts and heart-refill flows attach different handlers to this same
                // popup instance; ClearListeners is called before this flow attaches its three.
                popup.ClearListeners();
                popup.inventory = m_inventory;

                popup.CloseEvent -= CloseCoinStorePopup;
                popup.CloseEvent += CloseCoinStorePopup;

                popup.PurchaseSuccessful -= HandlePurchaseSuccessful;
                popup.PurchaseSuccessful += HandlePurchaseSuccessful;

                popup.PurchaseFailed -= HandlePurchaseFailed;
                popup.PurchaseFailed += HandlePurchaseFailed;

                // Starts false for each store visit; HandlePurchaseSuccessful sets it and
                // CloseCoinStorePopup reads it.
                didMakePurchaseInCoinStore = false;

                m_popupService.OpenAndCloseOthers(popup);

                Sony.Analytics.Store_Event(StoreEffectorEnum.OPEN);

                // The coins attribute is added only when player data exists; otherwise the message
                // is requested with an empty attribute set.
                var iamAttributes = new Dictionary<string, string>();
                if (saveService != null && saveService.playerData != null)
                {
                    iamAttributes["coins"] = saveService.playerData.GetCoins().ToString();
                }
                Sony.IAM.Request("iam.shop.opened", iamAttributes);
            }
            catch (Exception e)
            {
                LogIt.Error(this, "Received " + e + ": " + e.Message);
            }
        }

        /// <summary>
        /// The flag is set before CloseCoinStorePopup runs, so the close path skips its no-purchase
        /// message and plain close event; this method sends the purchase and close events with the
        /// product id itself.
        /// </summary>
        private void HandlePurchaseSuccessful(string iapId)
        {
            didMakePurchaseInCoinStore = true;

			// Records the purchase with the coin amount configured for the product id.
			Sony.Analytics.Store_Event(StoreEffectorEnum.PURCHASE, iapId, GameConstants.GetCoinQuantityForIap(iapId));
			
            Sony.Analytics.Store_Event(StoreEffectorEnum.CLOSE, iapId);

            CloseCoinStorePopup();

            OpenPurchaseSuccessPopup(iapId);
        }

        /// <summary>
        /// Shows the coin amount configured for the product; a zero or negative amount is only
        /// logged, and the popup still opens with that amount.
        /// </summary>
        private void OpenPurchaseSuccessPopup(string iapId)
        {
            PurchaseSuccessPopup popup = m_popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");

            popup.CloseEvent -= CloseCoinPurchaseSuccessPopup;
            popup.CloseEvent += CloseCoinPurchaseSuccessPopup;

            int coinQuantity = GameConstants.GetCoinQuantityForIap(iapId);
            
            if(coinQuantity <= 0)
            {
                //This shouldn't happen. 
                LogIt.Error(this, "coinQuantity is "+coinQuantity+" for iapId " + iapId);
            }

            popup.quantity = coinQuantity;
            // The coin icon is used whatever the product, since these products grant coins.
            popup.productIcon = m_iconDatabase.GetIcon(BoosterType.CoinsSingle);

            m_popupService.OpenAndCloseOthers(popup);
        }

        /// <summary>
        /// Overload for callers that already know how many coins were granted, so no configuration
        /// lookup is done.
        /// </summary>
        public void OpenPurchaseSuccessPopup(int quantityRewarded)
        {
            PurchaseSuccessPopup popup = m_popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");

            popup.CloseEvent -= CloseCoinPurchaseSuccessPopup;
            popup.CloseEvent += CloseCoinPurchaseSuccessPopup;

            popup.quantity = quantityRewarded;
            popup.productIcon = m_iconDatabase.GetIcon(BoosterType.CoinsSingle);

            m_popupService.OpenAndCloseOthers(popup);
        }

        /// <summary>
        /// Also serves the heart success popup; after closing, InputLocker.Reset runs, which
        /// CloseBoosterGrantedPopup does not do.
        /// </summary>
        private void CloseCoinPurchaseSuccessPopup()
        {

            PurchaseSuccessPopup popup = m_popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");

            popup.CloseEvent -= CloseCoinPurchaseSuccessPopup;

            m_popupService.ClosePopup(popup);

            InputLocker.Reset();
        }

        /// <summary>
        /// Reuses the purchase-success popup with the booster's own icon and amount, then adds the
        /// reward to the saved booster inventory right after opening it.
        /// </summary>
        public void OpenBoosterGrantedPopup(BoosterType rewardType, int rewardAmount)
        {
            PurchaseSuccessPopup popup = m_popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");

            popup.CloseEvent -= CloseBoosterGrantedPopup;
            popup.CloseEvent += CloseBoosterGrantedPopup;

            popup.quantity = rewardAmount;
            popup.productIcon = m_iconDatabase.GetIcon(rewardType);

            m_popupService.OpenAndCloseOthers(popup);

            //Direct hit on the player data at this point since we always rate to coin rewards.
            //This keeps us from fiddling with the codepaths that might actually spend the current
            //booster count in gameplay.
            saveService.playerData.boosterInventory.Add(rewardType, rewardAmount);
        }

        private void CloseBoosterGrantedPopup()
        {
            PurchaseSuccessPopup popup = m_popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");

            popup.CloseEvent -= CloseBoosterGrantedPopup;

            m_popupService.ClosePopup(popup);
        }


        /// <summary>
        /// Logs and records the failure, then closes the store and shows the failure popup; if the
        /// store still reports isInTransaction, CloseCoinStorePopup logs and returns, and the store
        /// stays open with its handlers attached.
        /// </summary>
        private void HandlePurchaseFailed(string iapId, string failReason)
        {
            LogIt.Log("CollectionHudManager was told that purchasing iapId " + iapId + " failed because " + failReason);
            // didMakePurchaseInCoinStore stays false here, so the store close also sends the
            // no-purchase message and the plain close event.
            Sony.Analytics.Store_Event(StoreEffectorEnum.FAIL, iapId, GameConstants.GetCoinQuantityForIap(iapId));
            
            CloseCoinStorePopup();
            OpenPurchaseFailedPopup();
        }

        /// <summary>
        /// Public so other components can show the same failure popup; its close handler resets the
        /// InputLocker.
        /// </summary>
        public void OpenPurchaseFailedPopup()
        {
            ExtraClosePopup popup = m_popupService.GetPopup<ExtraClosePopup>("PurchaseFailPopup");

            popup.CloseEvent -= ClosePurchaseFailedPopup;
            popup.CloseEvent += ClosePurchaseFailedPopup;

            m_popupService.OpenAndCloseOthers(popup);
        }

        private void ClosePurchaseFailedPopup()
        {
            ExtraClosePopup popup = m_popupService.GetPopup<ExtraClosePopup>("PurchaseFailPopup");

            popup.CloseEvent -= ClosePurchaseFailedPopup;

            m_popupService.ClosePopup(popup);

            InputLocker.Reset();
        }

        /// <summary>
        /// Shared by all three coin store flows. While the store reports a transaction in progress
        /// it logs and returns, detaching and closing nothing; otherwise it removes the main flow's
        /// handlers and closes.
        /// </summary>
        private void CloseCoinStorePopup()
        {
            CoinStorePopup popup = m_popupService.GetPopup<CoinStorePopup>("CoinStorePopup");
            if (popup.isInTransaction)
            {
                LogIt.Error(this, "Should not be able to request closing the CoinStorePopup while a transaction is occuring.");
                return;
            }

            popup.CloseEvent -= CloseCoinStorePopup;
            popup.PurchaseSuccessful -= HandlePurchaseSuccessful;
            popup.PurchaseFailed -= HandlePurchaseFailed;

            m_popupService.ClosePopup(popup);
            
            // Cleared on every close, whichever flow opened the store.
            Sony.Deeplinks.deeplinkPopupOpen = false;

            if (!didMakePurchaseInCoinStore)
            {
                Sony.IAM.Request("iam.shop.closedWithoutPurchase");

                Sony.Analytics.Store_Event(StoreEffectorEnum.CLOSE);
            }
        }

        public void DisableMissionsPlayButton()
        {
            m_playButtonHud.DisableButton();
        }

        /// <summary>
        /// Guards run in a fixed order: input lock, scroll enabled, level cap, in-app message idle,
        /// and finally hearts. Each returns silently except the level cap, which opens the
        /// coming-soon popup, and the heart check, which opens the no-hearts popup. Example: with
        /// MaxLevelNumber 50 and play button level 51, the coming-soon popup opens and hearts are
        /// never checked.
        /// </summary>
        public void HandleGameplayRequested()
        {
            if (InputLocker.IsLocked(InputLocker.Inputs.PLAY_LEVEL))
            {
                return;
            }

            if (!IsScrollEnabled)
            {
                return;
            }

            if (m_playButtonHud.level > MaxPlayableLevel.MaxLevelNumber)
            {
                m_comingSoonPopup = m_popupService.GetPopup<LannodexComingSoonPopup>("ComingSoonPopup");
                m_comingSoonPopup.CloseEvent -= this.HandleCloseComingSoonEvent;
                m_comingSoonPopup.CloseEvent += this.HandleCloseComingSoonEvent;
                m_popupService.OpenAndCloseOthers(m_comingSoonPopup);
                return;
            }

            if(Sony.IAM.InAppMessageStatus != Sony.IAMState.IDLE)
            {
                return;
            }

            // The removal happens after the level and message guards, so a request blocked by them
            // leaves the tutorial popup's confirm still wired to this method.
            if(m_ftuePlayPopup != null)
            {
                m_ftuePlayPopup.ConfirmEvent -= HandleGameplayRequested;
            }

            if (m_heartService.HasHearts)
            {
                // Subscribers hear about the launch before the level configuration is written and
                // the scene load starts.
                GoingToGameplayStarted();

                m_isGameLaunching = true;

                // Turns the one-based level number into a zero-based index: play button level 6
                // gives levelIndex 5.
                BaseGameInitializer.SetLevelConfiguration("levelIndex", m_playButtonHud.level - 1);
                BaseGameInitializer.SetLevelConfiguration("isInfinity", false);
                BaseGameInitializer.SetLevelConfiguration("isMiniMapLevel", false);
                if (saveService != null)
                {
                    // Progress is saved before PlayLevel starts the scene change.
                    saveService.Save(true);
                }
                BaseGameInitializer.PlayLevel(gameplaySceneName, false);
                Sony.Analytics.Basic_Event("collection_play");
                // Starts load-time tracking for the collection-to-gameplay load; the infinity path
                // does not.
                Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.COLLECTION_GAME);
            }
            else
            {
                OpenNoHeartsPopup();
                Sony.Analytics.Basic_Event("collection_play_noHearts");
            }
        }


        /// <summary>
        /// Launches infinity play. It skips the scroll, level cap and in-app message guards, and it
        /// resolves and saves the infinity level before checking hearts, so a request without
        /// hearts still updates currentInfinityLevelInfo and saves.
        /// </summary>
        public void HandleHeftysChallengeGameplayRequested()
        {
            if (InputLocker.IsLocked(InputLocker.Inputs.PLAY_LEVEL))
            {
                return;
            }

            if (m_ftuePlayPopup != null)
            {
                m_ftuePlayPopup.ConfirmEvent -= HandleGameplayRequested;
            }

            // infinityLevelsPlayed is passed by ref, so the call can write directly into the saved
            // player data.
            ILevelData infinityLevelData = InfinityModeLevelDatabase.GetInfinityLevel(saveService.playerData.highestInfinityLevelCompleted,
        ref saveService.playerData.infinityLevelsPlayed,
        saveService.playerData.currentInfinityLevelInfo);

            if(infinityLevelData == null) {
                LogIt.Error("CollectionHudManager", "Infinity Leveldata is null");
                return;
            }

            // The info of the level just loaded is stored back into the save before it is written.
            saveService.playerData.currentInfinityLevelInfo = InfinityModeLevelDatabase.loadedInfinityLevelInfo;

            saveService.Save(false);

            if (m_heartService.HasHearts)
            {
                GoingToGameplayStarted();

                BaseGameInitializer.SetLevelConfiguration("isInfinity", true);
                BaseGameInitializer.SetLevelConfiguration("isMiniMapLevel", false);
                // levelIndex here is highestLevelCompletedIndex itself, one lower than the regular
                // path: with index 4 the regular path sends 5, this path 4.
                BaseGameInitializer.SetLevelConfiguration("levelIndex", saveService.playerData.highestLevelCompletedIndex);
                BaseGameInitializer.PlayLevel(gameplaySceneName, false);
                Sony.Analytics.Basic_Event("collection_play");
            }
            else
            {
                OpenNoHeartsPopup();
                Sony.Analytics.Basic_Event("collection_play_noHearts");
            }
        }

        private void HandleCloseComingSoonEvent()
        {
            m_comingSoonPopup.CloseEvent -= this.HandleCloseComingSoonEvent;
            m_popupService.ClosePopup(m_comingSoonPopup);
        }

        /// <summary>
        /// Wires the no-hearts popup: confirm refills with coins or sends the player to the store,
        /// cancel closes, and the Facebook button logs out or runs the login flow. A rewarded video
        /// offer is attached only when an ad is ready for the out-of-hearts placement.
        /// </summary>
        public void OpenNoHeartsPopup()
        {
            NoHeartsPopup popup = m_popupService.GetPopup<NoHeartsPopup>("NoHeartsPopup");

            Action facebookButtonHandler = delegate ()
            {
                if (FbService.instance.IsLoggedIn)
                {
                    FbService.instance.LogOut();
                }
                else
                {
                    // The popup stays non-interactive while the login flow runs and is re-enabled
                    // when it finishes, whether or not the login succeeded.
                    popup.interactable = false;
                    Action<FacebookLoginFlowController> loginFinishedHandler = delegate (FacebookLoginFlowController controller)
                    {
                        popup.interactable = true;
                        if (controller.isFacebookLoginSuccessful)
                        {
                            popup.ClearListeners();
                            LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name); //HACK this is a lazy way to reload everything with new Facebook data (e.g. AB Tests)
                        }
                    };
                    m_facebookLoginFlowController.FinishEvent -= loginFinishedHandler;
                    m_facebookLoginFlowController.FinishEvent += loginFinishedHandler;
                    m_facebookLoginFlowController.StartFlow();
                }
            };
            popup.FacebookButtonClickedEvent -= facebookButtonHandler;
            popup.FacebookButtonClickedEvent += facebookButtonHandler;

            popup.ConfirmEvent -= HandleNoHeartsConfirmHeartSale;
            popup.ConfirmEvent += HandleNoHeartsConfirmHeartSale;

            popup.CancelEvent -= HandleNoHeartsCancelEvent;
            popup.CancelEvent += HandleNoHeartsCancelEvent;

            // The popup reads its timer text through this delegate; CloseNoHeartsPopup sets it
            // back to null.
            popup.prettyHeartTimerDelegate = PrettyHeartTime;
            // Passes the coin count as it is when the popup opens.
            popup.playerCoinCount = m_inventory.coinCount;
            popup.EarnedFacebookIncent = saveService.playerData.earnedFacebookIncent;

            m_popupService.OpenAndCloseOthers(popup);

            // Check for an available reward ad
            if (Sony.Advertising.IsVideoReadyAndAvailable(Sony.AdLocation.OUTOFHEARTS))
            {
                // Removed again in CloseNoHeartsPopup, which also detaches the attachment from the
                // popup.
                rewardedVideoAttachment.onVideoWatched += HandleRewardedVideoWatched;
                rewardedVideoAttachment.placement = Sony.AdLocation.OUTOFHEARTS;
                rewardedVideoAttachment.Attach(popup.attachPoint, "HEART");
            }
        }

        /// <summary>
        /// Marks the reward as free before running the confirm path, which then adds one heart
        /// instead of charging coins.
        /// </summary>
        private void HandleRewardedVideoWatched()
        {
            isRewardingFreeHeart = true;
            HandleNoHeartsConfirmHeartSale();
        }

        private void HandleNoHeartsCancelEvent()
        {
            CloseNoHeartsPopup();
        }

        /// <summary>
        /// Reading rewardedVideoAttachment can trigger the scene search; when one is found it is
        /// detached even if no video was offered.
        /// </summary>
        private void CloseNoHeartsPopup()
        {
            NoHeartsPopup popup = m_popupService.GetPopup<NoHeartsPopup>("NoHeartsPopup");

            popup.ConfirmEvent -= HandleNoHeartsConfirmHeartSale;
            popup.CancelEvent -= HandleNoHeartsCancelEvent;

            popup.prettyHeartTimerDelegate = null;

            // Detach rewarded video attachment
            if (rewardedVideoAttachment != null)
            {
                rewardedVideoAttachment.onVideoWatched -= HandleRewardedVideoWatched;
                rewardedVideoAttachment.Detach();
            }

            m_popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Closes the popup first, then picks one of three outcomes. With too few coins and no free
        /// reward it opens the no-hearts coin store. With a free reward it adds one heart.
        /// Otherwise it charges the price and fills hearts. Example with price 900: 500 coins opens
        /// the store, 1000 coins removes 900 and fills.
        /// </summary>
        private void HandleNoHeartsConfirmHeartSale()
        {
            CloseNoHeartsPopup();

            if (m_inventory.coinCount < m_refillHeartCoinPrice && !isRewardingFreeHeart)
            {
                OpenCoinStorePopupForNoHearts();
                Sony.IAM.Request("iam.shop.noCoinsPopup");
            }
            else
            { 
                
                if(!isRewardingFreeHeart)
                {
                    Sony.Analytics.Lives_Event(LifeEffector.PURCHASED);
                    MivilinInventory.RemoveCoins(m_refillHeartCoinPrice, CoinEffector.BUYHEARTS);
                    m_heartService.FillHearts();
                }
                else
                {
                    Sony.Analytics.Lives_Event(LifeEffector.VIDEO);
                    m_heartService.AddHeart();
                }
                // Runs after either heart outcome but not when the store is opened instead.
                saveService.Save(false);
            }
        }

        /// <summary>
        /// No-hearts version of the coin store: it checks connectivity first and raises the generic
        /// no-internet event instead of opening. Closing it reopens the no-hearts popup, and
        /// purchases go to the no-hearts handlers. It neither calls ClearListeners nor resets
        /// didMakePurchaseInCoinStore.
        /// </summary>
        private void OpenCoinStorePopupForNoHearts()
        {
            try
            {
                NetworkReachability nr = Application.internetReachability;
                // Only NotReachable counts as offline; carrier and local-network reachability both
                // go on to open the store.
                bool noInternet = (nr == NetworkReachability.NotReachable);
                LogIt.Log(Time.frameCount + " Got noInternet: " + noInternet + ". internetReachability: " + nr + ". ConstantsLoaded: " + GameConstants.ConstantsLoaded);

                if (noInternet)
                {
                    NetworkServiceErrorHandler.CallGenericNoInternetEvent();
                    return;
                }

                if (m_popupService == null)
                {
                    LogIt.Error(this, "OpenCoinStorePopupForNoHearts received a null m_popupService");
                    return;
                }

                CoinStorePopup popup = m_popupService.GetPopup<CoinStorePopup>("CoinStorePopup");

                if (popup == null)
                {
                    LogIt.Error(this, "Received a null coinStorePopup from the m_popupService.");
                    return;
                }

                popup.CloseEvent -= HandleCoinStoreNoHeartsCloseEvent;
                popup.CloseEvent += HandleCoinStoreNoHeartsCloseEvent;

                popup.inventory = m_inventory;

                popup.PurchaseFailed -= HandleCoinStoreNoHeartsPurchaseFailed;
                popup.PurchaseFailed += HandleCoinStoreNoHeartsPurchaseFailed;

                popup.PurchaseSuccessful -= HandleCoinStoreNoHeartsPurchaseSuccessful;
                popup.PurchaseSuccessful += HandleCoinStoreNoHeartsPurchaseSuccessful;

                m_popupService.OpenAndCloseOthers(popup);

                var iamAttributes = new Dictionary<string, string>();
                if (saveService != null && saveService.playerData != null)
                {
                    iamAttributes["coins"] = saveService.playerData.GetCoins().ToString();
                }
                Sony.IAM.Request("iam.shop.opened_noHearts", iamAttributes);
            }
            catch (Exception e)
            {
                LogIt.Error(this, "OpenCoinStorePopupForNoHearts received " + e + ": " + e.Message);
            }
        }

        /// <summary>
        /// Same as the no-hearts store except that closing returns to the heart refill popup and
        /// the in-app message key differs; it shares the no-hearts purchase handlers.
        /// </summary>
        private void OpenCoinStorePopupForHeartRefill()
        {
            try
            {
                NetworkReachability nr = Application.internetReachability;
                bool noInternet = (nr == NetworkReachability.NotReachable);
                LogIt.Log(Time.frameCount + " Got noInternet: " + noInternet + ". internetReachability: " + nr + ". ConstantsLoaded: " + GameConstants.ConstantsLoaded);

                if (noInternet)
                {
                    NetworkServiceErrorHandler.CallGenericNoInternetEvent();
                    return;
                }

                if (m_popupService == null)
                {
                    LogIt.Error(this, "OpenCoinStorePopupForNoHearts received a null m_popupService");
                    return;
                }

                CoinStorePopup popup = m_popupService.GetPopup<CoinStorePopup>("CoinStorePopup");

                if (popup == null)
                {
                    LogIt.Error(this, "Received a null coinStorePopup from the m_popupService.");
                    return;
                }

                popup.CloseEvent -= HandleCoinStoreBuyHeartRefillCloseEvent;
                popup.CloseEvent += HandleCoinStoreBuyHeartRefillCloseEvent;

                popup.inventory = m_inventory;

                popup.PurchaseFailed -= HandleCoinStoreNoHeartsPurchaseFailed;
                popup.PurchaseFailed += HandleCoinStoreNoHeartsPurchaseFailed;

                popup.PurchaseSuccessful -= HandleCoinStoreNoHeartsPurchaseSuccessful;
                popup.PurchaseSuccessful += HandleCoinStoreNoHeartsPurchaseSuccessful;

                m_popupService.OpenAndCloseOthers(popup);

                var iamAttributes = new Dictionary<string, string>();
                if (saveService != null && saveService.playerData != null)
                {
                    iamAttributes["coins"] = saveService.playerData.GetCoins().ToString();
                }
                Sony.IAM.Request("iam.shop.opened_buyhearts", iamAttributes);
            }
            catch (Exception e)
            {
                LogIt.Error(this, "OpenCoinStorePopupForNoHearts received " + e + ": " + e.Message);
            }
        }

        /// <summary>
        /// Unlike HandlePurchaseSuccessful, it sends no purchase analytics and leaves
        /// didMakePurchaseInCoinStore unchanged before CloseCoinStorePopup reads it.
        /// </summary>
        private void HandleCoinStoreNoHeartsPurchaseSuccessful(string iapKey)
        {
            CloseCoinStorePopup();
            OpenPurchaseSuccessPopup(iapKey);
        }

        /// <summary>
        /// Shows the failure popup without closing the store first.
        /// </summary>
        private void HandleCoinStoreNoHeartsPurchaseFailed(string iapId, string failReason)
        {
            OpenPurchaseFailedPopup();
        }
        
        /// <summary>
        /// Closing the store from the no-hearts path goes back to the no-hearts popup instead of
        /// the map.
        /// </summary>
        private void HandleCoinStoreNoHeartsCloseEvent()
        {
            CloseCoinStorePopup();
            OpenNoHeartsPopup();
        }

        private void HandleCoinStoreBuyHeartRefillCloseEvent()
        {
            CloseCoinStorePopup();
            OpenBuyHeartRefillPopup();
        }

        /// <summary>
        /// timeUntilNextHeart is nullable: a value is formatted with ToPrettyString, and null shows
        /// as MAX.
        /// </summary>
        private String PrettyHeartTime()
        {
            if (m_heartService.timeUntilNextHeart != null)
            {
                return ((TimeSpan)m_heartService.timeUntilNextHeart).ToPrettyString();
            }
            return "MAX";
        }

        /// <summary>
        /// An active unlimited-hearts event wins over an active booster; the refill popup opens
        /// only when neither is active.
        /// </summary>
        private void OnHeartCounterPlusClicked()
        {
            if (m_heartService.isUnlimitedHeartsEventActive)
            {
                OpenUnlimitedHeartsEventPopup();
            }
            else if (m_heartService.isUnlimitedHeartsBoosterActive)
            {
                OpenUnlimitedHeartsBoosterPopup();
            }
            else
            {
                OpenBuyHeartRefillPopup();
            }
        }

        /// <summary>
        /// Informational popup; its confirm only closes it.
        /// </summary>
        private void OpenUnlimitedHeartsBoosterPopup()
        {
            UnlimitedHeartsBoosterPopup popup = m_popupService.GetPopup<UnlimitedHeartsBoosterPopup>("UnlimitedHeartsBoosterPopup");

            popup.Init(m_heartService);
            popup.ConfirmEvent += OnUnlimitedHeartsBoosterPopupConfirmClicked;

            m_popupService.OpenAndGoToFrontOfQueue(popup);
        }

        private void OnUnlimitedHeartsBoosterPopupConfirmClicked()
        {
            CloseUnlimitedHeartsBoosterPopup();
        }

        private void CloseUnlimitedHeartsBoosterPopup()
        {
            UnlimitedHeartsBoosterPopup popup = m_popupService.GetPopup<UnlimitedHeartsBoosterPopup>("UnlimitedHeartsBoosterPopup");
            popup.ConfirmEvent -= OnUnlimitedHeartsBoosterPopupConfirmClicked;

            m_popupService.ClosePopup(popup);
        }

        private void OpenUnlimitedHeartsEventPopup()
        {
            UnlimitedHeartsEventPopup popup = m_popupService.GetPopup<UnlimitedHeartsEventPopup>("UnlimitedHeartsEventPopup");

            UnlimitedHeartsEventData currentEvent = UnlimitedHeartsEventManager.GetCurrentEvent();
            // With no current event, duration 0 and the default description key are passed.
            int hourDuration = (currentEvent == null) ? 0 : currentEvent.hourDuration;
            string messageLocalizationKey = (currentEvent == null) ? "UH_EventDesc" : currentEvent.messageLocalizationId;
            popup.Init(m_heartService, hourDuration, messageLocalizationKey);
            popup.ConfirmEvent += OnUnlimitedHeartsEventPopupConfirmClicked;

            m_popupService.OpenAndGoToFrontOfQueue(popup);
        }

        private void OnUnlimitedHeartsEventPopupConfirmClicked()
        {
            CloseUnlimitedHeartsEventPopup();
        }

        private void CloseUnlimitedHeartsEventPopup()
        {
            UnlimitedHeartsEventPopup popup = m_popupService.GetPopup<UnlimitedHeartsEventPopup>("UnlimitedHeartsEventPopup");
            popup.ConfirmEvent -= OnUnlimitedHeartsEventPopupConfirmClicked;

            m_popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Returns quietly on an input lock and logs on a missing service, popup or player data.
        /// The Facebook button works as in the no-hearts popup, and the other buttons map to buy,
        /// request, send, accept and cancel. Any exception is logged rather than thrown.
        /// </summary>
        private void OpenBuyHeartRefillPopup()
        {
            try
            {
                if (InputLocker.IsLocked(InputLocker.Inputs.OTHER))
                {
                    return;
                }

                if (m_popupService == null)
                {
                    LogIt.Error(this, "OpenBuyHeartRefillPopup has a null m_popupService");
                    return;
                }

                BuyHeartRefillPopup buyHeartPopup = m_popupService.GetPopup<BuyHeartRefillPopup>("BuyHeartRefillPopup");

                if (buyHeartPopup == null)
                {
                    LogIt.Error(this, "OpenBuyHeartRefullPopup received a null " + buyHeartPopup);
                    return;
                }

                if (saveService == null || saveService.playerData == null)
                {
                    LogIt.Error(this, "OpenBuyHeartRefullPopup could not find any playerData");
                    return;
                }

                Action facebookButtonHandler = delegate ()
                {
                    if (FbService.instance.IsLoggedIn)
                    {
                        FbService.instance.LogOut();
                    }
                    else
                    {
                        buyHeartPopup.interactable = false;
                        Action<FacebookLoginFlowController> loginFinishedHandler = delegate (FacebookLoginFlowController controller)
                        {
                            buyHeartPopup.interactable = true;
                            if (controller.isFacebookLoginSuccessful)
                            {
                                buyHeartPopup.ClearListeners();
                                LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name); //HACK this is a lazy way to reload everything with new Facebook data (e.g. AB Tests)
                            }
                        };
                        m_facebookLoginFlowController.FinishEvent -= loginFinishedHandler;
                        m_facebookLoginFlowController.FinishEvent += loginFinishedHandler;
                        m_facebookLoginFlowController.StartFlow();
                    }
                };
                buyHeartPopup.FacebookButtonClickedEvent -= facebookButtonHandler;
                buyHeartPopup.FacebookButtonClickedEvent += facebookButtonHandler;

                buyHeartPopup.ConfirmEvent -= AttemptBuyHearts;
                buyHeartPopup.ConfirmEvent += AttemptBuyHearts;

                buyHeartPopup.RequestEvent -= HandleHeartRefillRequestClicked;
                buyHeartPopup.RequestEvent += HandleHeartRefillRequestClicked;

                buyHeartPopup.SendEvent -= HandleHeartRefillSendClicked;
                buyHeartPopup.SendEvent += HandleHeartRefillSendClicked;

                buyHeartPopup.AcceptEvent -= HandleHeartRefillAcceptClicked;
                buyHeartPopup.AcceptEvent += HandleHeartRefillAcceptClicked;

                buyHeartPopup.CancelEvent -= CloseBuyHeartRefillPopup;
                buyHeartPopup.CancelEvent += CloseBuyHeartRefillPopup;

                // Fed from saved coins, while AttemptBuyHearts checks m_inventory.coinCount when
                // the player confirms.
                buyHeartPopup.UpdatePopupData(saveService.playerData.GetCoins(),
                    GameConstants.GetInt("HEART_COST"),
                    saveService.playerData.earnedFacebookIncent);

                m_popupService.OpenAndCloseOthers(buyHeartPopup);
            }
            catch (Exception e)
            {
                LogIt.Error(this, "OpenBuyHeartRefillPopup received " + e + ": " + e);
            }
        }

        /// <summary>
        /// Detaches the five handlers OpenBuyHeartRefillPopup attached by name before closing.
        /// </summary>
        private void CloseBuyHeartRefillPopup()
        {
            BuyHeartRefillPopup popup = m_popupService.GetPopup<BuyHeartRefillPopup>("BuyHeartRefillPopup");

            popup.AcceptEvent -= HandleHeartRefillAcceptClicked;
            popup.SendEvent -= HandleHeartRefillSendClicked;
            popup.RequestEvent -= HandleHeartRefillRequestClicked;
            popup.ConfirmEvent -= AttemptBuyHearts;
            popup.CancelEvent -= CloseBuyHeartRefillPopup;

            m_popupService.ClosePopup(popup);
        }

        /// <summary>
        /// At max it closes without charging. With enough coins it charges HEART_COST once and adds
        /// the missing hearts one by one; otherwise it opens the refill coin store. The max check
        /// reads saved hearts, while the count uses heartService.heartsRemaining.
        /// </summary>
        private void AttemptBuyHearts()
        {  
            if (saveService.playerData.hearts >= m_heartService.maxHearts)
            {
                LogIt.Log("Player already has max hearts. No need to refill");
                CloseBuyHeartRefillPopup(); //Assuming the player doesn't want to spend his coins.
                return;
            }

            int heartPrice = GameConstants.GetInt("HEART_COST");

            if (m_inventory.coinCount >= heartPrice)
            {
                MivilinInventory.RemoveCoins(heartPrice, CoinEffector.BUYHEARTS);

                // Example: max 5 and 2 remaining gives Min(5, 3) = 3 hearts, and the success popup
                // shows 3.
                int maxHeartsToPurchase = Mathf.Min(m_heartService.maxHearts,
                                                    m_heartService.maxHearts - m_heartService.heartsRemaining);
                for (int i = 0; i < maxHeartsToPurchase; ++i)
                {
                    m_heartService.AddHeart();
                }
                saveService.Save(false);
                CloseBuyHeartRefillPopup();
                OpenPurchaseSuccessForHeartsPopup(maxHeartsToPurchase);
            }
            else
            {
                LogIt.Warn("Not enough coins! Need to show coin store popup!");
                OpenCoinStorePopupForHeartRefill();
            } 
        }

        /// <summary>
        /// Does nothing when not logged in.
        /// </summary>
        private void HandleHeartRefillRequestClicked()
        {
            if (FbService.instance.IsLoggedIn)
            {
                FbService.instance.AskFriendsForHearts();
            }
        }

        private void HandleHeartRefillSendClicked()
        {
            CloseBuyHeartRefillPopup();
            OpenSendLivesPopup();
        }

        /// <summary>
        /// Opens the mailbox without closing the refill popup first.
        /// </summary>
        private void HandleHeartRefillAcceptClicked()
        {
            OpenMailboxPopup();
        }

        /// <summary>
        /// Uses CloseCoinPurchaseSuccessPopup, so closing it also resets the InputLocker.
        /// </summary>
        public void OpenPurchaseSuccessForHeartsPopup(int quantityRewarded)
        {
            PurchaseSuccessPopup popup = m_popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");

            popup.CloseEvent -= CloseCoinPurchaseSuccessPopup;
            popup.CloseEvent += CloseCoinPurchaseSuccessPopup;

            popup.quantity = quantityRewarded;
            popup.productIcon = m_iconDatabase.GetIcon(BoosterType.ExtraHearts);

            m_popupService.OpenAndCloseOthers(popup);
        }

        //-------------------------------------------------------
        // Mailbox Handlers
        //-------------------------------------------------------

        private void OnMailButtonClicked()
        {
            OpenMailboxPopup();
        }

        /// <summary>
        /// Passes the shared static inbox and the incentive flag; CloseMailboxPopup removes all
        /// five handlers together, marks messages read and refreshes the badge.
        /// </summary>
        public void OpenMailboxPopup()
        {
            MailboxPopup popup = m_popupService.GetPopup<MailboxPopup>("MailboxPopup");

            popup.Init(s_inbox, saveService.playerData.earnedFacebookIncent);

            popup.CloseEvent += OnMailboxPopupCloseClicked;
            popup.SendLivesClicked += OnMailboxPopupSendLivesClicked;
            popup.FacebookClickEvent += OnMailboxPopupFacebookClicked;
            popup.MailItemAcceptClickEvent += OnMailboxItemAcceptClicked;
            popup.MailItemSendClickEvent += OnMailboxItemSendClicked;

            m_popupService.OpenAndGoToFrontOfQueue(popup);

            Sony.Analytics.Basic_Event("collection_inboxOpened");
        }

        private void OnMailboxPopupCloseClicked()
        {
            CloseMailboxPopup();
        }

        /// <summary>
        /// The mailbox closes, marking messages read, before the send lives popup opens.
        /// </summary>
        private void OnMailboxPopupSendLivesClicked()
        {
            CloseMailboxPopup();
            OpenSendLivesPopup();
        }

        private void OnMailboxPopupFacebookClicked()
        {
            if (FbService.instance.IsLoggedIn)
            {
                FbService.instance.LogOut();
            }
            else
            {
                MailboxPopup popup = m_popupService.GetPopup<MailboxPopup>("MailboxPopup");
                popup.interactable = false;
                // The mailbox stays non-interactive until OnFacebookMailboxLoginFlowEnd runs.
                m_facebookLoginFlowController.FinishEvent += OnFacebookMailboxLoginFlowEnd;
                m_facebookLoginFlowController.StartFlow();
            }
        }

        private void OnFacebookMailboxLoginFlowEnd(FacebookLoginFlowController controller)
        {
            MailboxPopup popup = m_popupService.GetPopup<MailboxPopup>("MailboxPopup");
            popup.interactable = true;
            if (controller.isFacebookLoginSuccessful)
            {
                CloseMailboxPopup();
                LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name); //HACK this is a lazy way to reload everything with new Facebook data (e.g. AB Tests)
            }
        }

        /// <summary>
        /// A gift is refused silently when hearts are full, and the message stays. Otherwise one
        /// heart is added, the sender is recorded, the static mailbox heart count drops by one, and
        /// the message is deleted from the inbox and removed from the list.
        /// </summary>
        private void OnMailboxItemAcceptClicked(MailItem mailItem)
        {
            MailboxPopup popup = m_popupService.GetPopup<MailboxPopup>("MailboxPopup");

            if (m_heartService.heartsRemaining >= m_heartService.maxHearts)
            {
                return;
            }

            m_heartService.AddHeart();
            // Keyed by friend id, so a later gift from the same friend overwrites the entry with a
            // new timestamp one day ahead of now.
            saveService.playerData.recentHeartsRecieved[mailItem.friendUserId] = DateTimeOffset.Now.AddDays(1);

            MailboxPopup.HeartsInMailbox--;
            Sony.Analytics.Lives_Event(LifeEffector.RECEIVED);

            s_inbox.DeleteMessage(mailItem.mailId);

            popup.RemoveMailItem(mailItem);
        }

        /// <summary>
        /// The popup stays disabled until the callback arrives; the message is deleted only when
        /// the result has no error and was not cancelled, otherwise it stays listed.
        /// </summary>
        private void OnMailboxItemSendClicked(MailItem mailItem)
        {
            MailboxPopup popup = m_popupService.GetPopup<MailboxPopup>("MailboxPopup");

            popup.interactable = false;
            List<string> friendIdList = new List<string>();
            friendIdList.Add(mailItem.friendUserId);

            FbService.instance.SendHeartsToListOfFriends(friendIdList, delegate (Facebook.Unity.IAppRequestResult result)
            {
                popup.interactable = true;
                if (String.IsNullOrEmpty(result.Error) && !result.Cancelled)
                {
                    s_inbox.DeleteMessage(mailItem.mailId);
                    popup.RemoveMailItem(mailItem);
                }
            });
        }

        private void CloseMailboxPopup()
        {
            MailboxPopup popup = m_popupService.GetPopup<MailboxPopup>("MailboxPopup");

            popup.CloseEvent -= OnMailboxPopupCloseClicked;
            popup.SendLivesClicked -= OnMailboxPopupSendLivesClicked;
            popup.FacebookClickEvent -= OnMailboxPopupFacebookClicked;
            popup.MailItemAcceptClickEvent -= OnMailboxItemAcceptClicked;
            popup.MailItemSendClickEvent -= OnMailboxItemSendClicked;

            m_popupService.ClosePopup(popup);

            // Marking messages read before UpdateMailboxBadge makes the badge count only messages
            // that arrived after that point.
            MarkInboxMessagesAsRead();
            UpdateMailboxBadge();

            Sony.Analytics.Basic_Event("collection_inboxClosed");
        }

        /// <summary>
        /// Marks every message GetMessages returns, read or not.
        /// </summary>
        private void MarkInboxMessagesAsRead()
        {
            IEnumerable<Inbox.InboxMessage> messages = s_inbox.GetMessages();
            foreach (Inbox.InboxMessage message in messages)
            {
                s_inbox.MarkMessageAsRead(message.id);
            }
        }

        //-------------------------------------------------------
        // Send Lives Popup
        //-------------------------------------------------------

        public void OpenSendLivesPopup()
        {
            SendLivesPopup popup = m_popupService.GetPopup<SendLivesPopup>("SendLivesPopup");

            popup.CloseEvent += OnSendLivesPopupCloseClicked;

            m_popupService.OpenAndGoToFrontOfQueue(popup);
        }

        private void OnSendLivesPopupCloseClicked()
        {
            CloseSendLivesPopup();
        }

        private void CloseSendLivesPopup()
        {
            SendLivesPopup popup = m_popupService.GetPopup<SendLivesPopup>("SendLivesPopup");

            popup.CloseEvent -= OnSendLivesPopupCloseClicked;

            m_popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Only when CoppaCompliance.thirteenOrOver is true does the leaderboard open and the event
        /// get sent; otherwise the click does nothing.
        /// </summary>
        public void HandleLeaderboardButtonClicked()
        {
            if (!CoppaCompliance.thirteenOrOver)
            {
                return;
            }

            OpenLeaderboardPopup();

            Sony.Analytics.Basic_Event("collection_leaderboard");
        }

        /// <summary>
        /// Waits until the end of four frames after Start before opening the leaderboard through
        /// the same age check as a click.
        /// </summary>
        private IEnumerator WaitThenOpenLeaderboard()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            
            HandleLeaderboardButtonClicked();
        }

        //-------------------------------------------------------
        // LeaderboardPopup
        //-------------------------------------------------------
        private void OpenLeaderboardPopup()
        {
            // Also reopened when the user info popup closes; each opening adds three handlers that
            // CloseLeaderboardPopup removes.
            LannodexLeaderboardPopup popup = m_popupService.GetPopup<LannodexLeaderboardPopup>("LeaderboardPopup");
            popup.FacebookButtonClicked += OnLeaderboardPopupFacebookButtonClicked;
            popup.CloseEvent += OnLoaderboardPopupCloseClicked;
            popup.OpenSecondLeaderBoardPopupEvent += HandleOpenLeaderBoardInfoPopupEvent;

            popup.Init(LannodexDynamoDB.Instance);
            m_popupService.OpenAndGoToFrontOfQueue(popup);
        }

        /// <summary>
        /// No login-state check: the login flow starts every time this button is used.
        /// </summary>
        private void OnLeaderboardPopupFacebookButtonClicked()
        {
            LannodexLeaderboardPopup popup = m_popupService.GetPopup<LannodexLeaderboardPopup>("LeaderboardPopup");
            popup.interactable = false;
            m_facebookLoginFlowController.FinishEvent += OnLoaderboardPopupFacebookLoginFlowFinished;
            m_facebookLoginFlowController.StartFlow();
        }

        private void OnLoaderboardPopupFacebookLoginFlowFinished(FacebookLoginFlowController controller)
        {
            // Removes itself first, so a login flow started later from another popup does not call
            // back here.
            m_facebookLoginFlowController.FinishEvent -= OnLoaderboardPopupFacebookLoginFlowFinished;
            LannodexLeaderboardPopup popup = m_popupService.GetPopup<LannodexLeaderboardPopup>("LeaderboardPopup");
            popup.interactable = true;
            if (controller.isFacebookLoginSuccessful)
            {
                CloseLeaderboardPopup();
                LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name); //HACK this is a lazy way to reload everything with new Facebook data (e.g. AB Tests)
            }
        }

        /// <summary>
        /// The list closes before the info popup opens; closing the info popup reopens the list.
        /// </summary>
        private void HandleOpenLeaderBoardInfoPopupEvent(LeaderboardUserInfoData data)
        {
            CloseLeaderboardPopup();
            OpenLeaderboardUserInfoPopup(data);
        }

        private void OnLoaderboardPopupCloseClicked()
        {
            CloseLeaderboardPopup();
        }


        private void CloseLeaderboardPopup()
        {
            LannodexLeaderboardPopup popup = m_popupService.GetPopup<LannodexLeaderboardPopup>("LeaderboardPopup");
            popup.FacebookButtonClicked -= OnLeaderboardPopupFacebookButtonClicked;
            popup.CloseEvent -= OnLoaderboardPopupCloseClicked;
            popup.OpenSecondLeaderBoardPopupEvent -= HandleOpenLeaderBoardInfoPopupEvent;
            

            m_popupService.ClosePopup(popup);
        }

        //-------------------------------------------------------
        // LeaderboardUserInfoPopup
        //-------------------------------------------------------
        private void OpenLeaderboardUserInfoPopup(LeaderboardUserInfoData data)
        {
            LannodexLeaderboardUserInfoPopup popup = m_popupService.GetPopup<LannodexLeaderboardUserInfoPopup>
                ("LeaderboardUserInfoPopup");

            popup.CloseEvent += OnLeaderboardUserInfoPopupCloseClicked;
            popup.OpenCollectionFriendsEvent += HandleOpenFriendsCollectionScreen;

            popup.Init(data);

            m_popupService.OpenAndGoToFrontOfQueue(popup);
        }

        /// <summary>
        /// Saves the chosen player's data to prefs, starts load-time tracking, then loads the
        /// friend collection scene.
        /// </summary>
        private void HandleOpenFriendsCollectionScreen(LeaderboardUserInfoData playerData)
        {
            CloseLeaderboardUserInfoPopup();
            LeaderboardUserInfoData.SaveDataToPref(playerData);

            Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.COLLECTION_FRIEND);
            
            LoadingScreen.LoadLevel(collectionFriendsSceneName);
        }

        private void OnLeaderboardUserInfoPopupCloseClicked()
        {
            CloseLeaderboardUserInfoPopup();
            OpenLeaderboardPopup();
        }

        private void CloseLeaderboardUserInfoPopup()
        {
            LannodexLeaderboardUserInfoPopup popup = m_popupService.GetPopup<LannodexLeaderboardUserInfoPopup>
                ("LeaderboardUserInfoPopup");

            popup.CloseEvent -= OnLeaderboardUserInfoPopupCloseClicked;
            popup.OpenCollectionFriendsEvent -= HandleOpenFriendsCollectionScreen;

            m_popupService.ClosePopup(popup);
        }

        //-------------------------------------------------------
        // SettingsPopup
        //-------------------------------------------------------

        public void OpenSettingsPopup()
        {
            // Each handler added here is removed in CloseSettingsPopup.
            MivilinSettingsPopup popup = m_popupService.GetPopup<MivilinSettingsPopup>("SettingsPopup");

            popup.CloseEvent += CloseSettingsPopup;
            popup.BgmToggleEvent += ToggleBgm;
            popup.SfxToggleEvent += ToggleSfx;
            popup.SupportClickEvent += HandleSupportClickEvent;
            popup.AboutButtonClicked += OnAboutButtonClickedFromSettingsPopup;

            popup.FacebookClickEvent += OnFacebookButtonClickedFromSettings;

            m_popupService.OpenAndCloseOthers(popup);

            Sony.Analytics.Basic_Event("collection_settingsOpened");
        }

        private void OnFacebookButtonClickedFromSettings()
        {
            if (FbService.instance.IsLoggedIn)
            {
                FbService.instance.LogOut();
            }
            else
            {
                MivilinSettingsPopup popup = m_popupService.GetPopup<MivilinSettingsPopup>("SettingsPopup");
                popup.interactable = false;
                m_facebookLoginFlowController.FinishEvent += OnFacebookLoginFlowEnd;
                m_facebookLoginFlowController.StartFlow();
            }
        }

        /// <summary>
        /// On success the popup's listeners are cleared before the active scene reloads; on failure
        /// it just becomes clickable again.
        /// </summary>
        private void OnFacebookLoginFlowEnd(FacebookLoginFlowController controller)
        {
            MivilinSettingsPopup popup = m_popupService.GetPopup<MivilinSettingsPopup>("SettingsPopup");
            popup.interactable = true;
            if (controller.isFacebookLoginSuccessful)
            {
                popup.ClearListeners();
                LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name); //HACK this is a lazy way to reload everything with new Facebook data (e.g. AB Tests)
            }
        }

        /// <summary>
        /// Settings closes before About opens; closing About does not reopen settings.
        /// </summary>
        private void OnAboutButtonClickedFromSettingsPopup()
        {
            CloseSettingsPopup();
            OpenAboutPopup();
        }

        /// <summary>
        /// Entry point for debug tools: the A/B cheat and gym levels buttons close About and open
        /// their own popup, and closing those popups returns to About.
        /// </summary>
        private void OpenAboutPopup()
        {
            AboutPopup popup = m_popupService.GetPopup<AboutPopup>("AboutPopup");

            popup.CloseEvent += OnAboutPopupCloseClicked;

            popup.NewDailyGiftRequested += HandleNewDailyGiftRequested;
            popup.SupportClickEvent += HandleSupportClickEvent;
            popup.DialogueDebugMenuRequested += HandleDialogueDebugMenu;
            popup.ABTestingCheatClickedEvent += HandleABTestingCheatClicked;
            popup.GymLevelsClickedEvent += HandleGymLevelsClicked;

            m_popupService.OpenAndCloseOthers(popup);
        }

        private void OnAboutPopupCloseClicked()
        {
            CloseAboutPopup();
        }

        private void CloseAboutPopup()
        {
            AboutPopup popup = m_popupService.GetPopup<AboutPopup>("AboutPopup");

            popup.CloseEvent -= OnAboutPopupCloseClicked;
            popup.NewDailyGiftRequested -= HandleNewDailyGiftRequested;
            popup.SupportClickEvent -= HandleSupportClickEvent;
            popup.DialogueDebugMenuRequested -= HandleDialogueDebugMenu;
            popup.ABTestingCheatClickedEvent -= HandleABTestingCheatClicked;
            popup.GymLevelsClickedEvent -= HandleGymLevelsClicked;

            m_popupService.ClosePopup(popup);
        }

        private void HandleABTestingCheatClicked()
        {
            CloseAboutPopup();
            OpenABTestingCheatPopup();
        }

        private void OpenABTestingCheatPopup()
        {
            ABTestingCheatPopup popup = m_popupService.GetPopup<ABTestingCheatPopup>("ABTestingCheatPopup");

            popup.CloseEvent += OnCloseABTestingCheatPopupClicked;

            m_popupService.OpenAndCloseOthers(popup);
        }

        /// <summary>
        /// Closing the A/B cheat popup reopens About, which adds its handlers again after
        /// CloseAboutPopup removed them.
        /// </summary>
        private void OnCloseABTestingCheatPopupClicked()
        {
            CloseABTestingCheatPopup();
            OpenAboutPopup();
        }

        private void CloseABTestingCheatPopup()
        {
            ABTestingCheatPopup popup = m_popupService.GetPopup<ABTestingCheatPopup>("ABTestingCheatPopup");
            popup.CloseEvent -= OnCloseABTestingCheatPopupClicked;
            m_popupService.ClosePopup(popup);
        }


        private void HandleGymLevelsClicked()
        {
            CloseAboutPopup();
            OpenGymLevelsPopup();
        }

        private void OpenGymLevelsPopup()
        {
            GymLevelsPopup popup = m_popupService.GetPopup<GymLevelsPopup>("GymLevelsPopup");

            popup.CloseEvent += OnCloseGymLevelsPopupClicked;

            m_popupService.OpenAndCloseOthers(popup);
        }

        private void OnCloseGymLevelsPopupClicked()
        {
            CloseGymLevelsPopupPopup();
            OpenAboutPopup();
        }

        private void CloseGymLevelsPopupPopup()
        {
            GymLevelsPopup popup = m_popupService.GetPopup<GymLevelsPopup>("GymLevelsPopup");
            popup.CloseEvent -= OnCloseGymLevelsPopupClicked;
            m_popupService.ClosePopup(popup);
        }

        private void HandleDialogueDebugMenu()
        {
            CinematicDebugPopup popup = m_popupService.GetPopup<CinematicDebugPopup>("CinematicDebugPopup");
            popup.DoneEvent -= this.HandleDoneCinematicDebugEvent;
            popup.DoneEvent += this.HandleDoneCinematicDebugEvent;
            popup.InitPopup(0);
            m_popupService.OpenAndCloseOthers(popup);
        }
        private void HandleDoneCinematicDebugEvent()
        {
            CinematicDebugPopup popup = m_popupService.GetPopup<CinematicDebugPopup>("CinematicDebugPopup");
            popup.DoneEvent -= this.HandleDoneCinematicDebugEvent;
            m_popupService.ClosePopup(popup);
        }

        //if the user is opening the daily gift, there's nothing to handle in this class.
        private void HandleNewDailyGiftRequested()
        {

        }

        /// <summary>
        /// With the support-client constant at 1 the in-app help center opens; any other value
        /// builds a mailto URL with subject and device details and hands it to the operating
        /// system.
        /// </summary>
        private void HandleSupportClickEvent()
        {
            if (GameConstants.GetInt("USE_ZENDESK_CLIENT") == 1)
            {
                zdkUI.DisplayHelpCenter(true);
            }
            else
            {
                // Append URL Encoding
                String subject = WWW.EscapeURL("Lannodex Bubble Story");
                // HACK: This doesnt translate whitespace correctly, so we do it manually.
                subject = subject.Replace("+", "%20");

                // Grab Information on User
                string userFbId = String.Empty;
                // The Facebook line uses the live session id first, then the saved id, then a
                // plain not-logged-in marker.
                if (FbService.instance.IsLoggedIn)
                {
                    userFbId = FbService.instance.UserID + " (Logged In)";
                }
                else if (!String.IsNullOrEmpty(LannodexSaveService.Instance.playerData.facebookId))
                {
                    userFbId = LannodexSaveService.Instance.playerData.facebookId + " (Not Logged In)";
                }
                else
                {
                    userFbId = "(Not Logged In)";
                }
                // The editable prompt comes first, then device id, Facebook line, model and OS,
                // one per line.
                String body = "Add any additional details of the issue here" +
                    "\n\n" +
                    "Device ID: " + UnityEngine.SystemInfo.deviceUniqueIdentifier +
                    "\nFacebook ID: " + userFbId +
                    "\nDevice Version: " + UnityEngine.SystemInfo.deviceModel +
                    "\nOS: " + UnityEngine.SystemInfo.operatingSystem;

                // EscapeURL turns spaces into +, which mail clients can show literally, so each +
                // becomes %20; a real + in the text was already encoded as %2B. Example: Device ID
                // becomes Device+ID, then Device%20ID.
                body = WWW.EscapeURL(body);
                body = body.Replace("+", "%20");
                string to = "gamesupport@helpdesk.example";

                string mailToUrl = "mailto:" + to +
                    "?subject=" + subject +
                    "&body=" + body;

                // OpenURL passes the mailto link to the operating system, which opens the default
                // mail app.
                Application.OpenURL(mailToUrl);
            }
        }

        //-------------------------------------------------------
        // Inbox Methods
        //-------------------------------------------------------

        private void InitializeInbox()
        {
            // Created once, then reused by every later instance of this HUD; the badge is updated
            // from messages already held, then again when the fetch completes.
            if (s_inbox == null)
            {
                s_inbox = new Inbox(FbService.instance);
            }

            UpdateMailboxBadge();

            s_inbox.FetchMessages(OnInboxFetchMessagesDone);
        }

        private void OnInboxFetchMessagesDone()
        {
            UpdateMailboxBadge();
        }

        private void UpdateMailboxBadge()
        {
            // GetUnreadMessages returns an IEnumerable, so the count comes from walking it: 0
            // hides the badge, 3 shows it with the text 3.
            IEnumerable<Inbox.InboxMessage> enu = s_inbox.GetUnreadMessages();

            int unreadCount = 0;

            foreach (Inbox.InboxMessage message in enu)
            {
                unreadCount++;
            }

            m_mailboxBadgeObject.SetActive(unreadCount > 0);
            m_mailboxBadgeText.text = unreadCount.ToString();
        }

        private void ToggleSfx(bool on)
        {
            // On maps to full volume 1 and off to 0, with nothing in between; the same holds for
            // music below.
            AudioManager.instance.SetSoundEffectsVolume(on ? 1f : 0f);
        }

        private void ToggleBgm(bool on)
        {
            AudioManager.instance.SetBackgroundMusicVolume(on ? 1f : 0f);
        }

        private void CloseSettingsPopup()
        {
            MivilinSettingsPopup popup = m_popupService.GetPopup<MivilinSettingsPopup>("SettingsPopup");

            popup.CloseEvent -= this.CloseSettingsPopup;
            popup.AboutButtonClicked -= this.OnAboutButtonClickedFromSettingsPopup;
            popup.BgmToggleEvent -= ToggleBgm;
            popup.SfxToggleEvent -= ToggleSfx;
            popup.SupportClickEvent -= HandleSupportClickEvent;
            popup.FacebookClickEvent -= OnFacebookButtonClickedFromSettings;

            m_popupService.ClosePopup(popup);

            Sony.Analytics.Basic_Event("collection_settingsClosed");
        }

        //Exit popup
        private void HandleCancelExitPopup()
        {
            // Both handlers are removed before closing, so the instance reused on the next back
            // press starts with no stale subscriptions.
            m_exitPopup.ConfirmEvent -= HandleConfirmExitPopup;
            m_exitPopup.CancelEvent -= HandleCancelExitPopup;
            m_popupService.ClosePopup(m_exitPopup);
        }

        private void HandleConfirmExitPopup()
        {
            m_exitPopup.ConfirmEvent -= HandleConfirmExitPopup;
            m_exitPopup.CancelEvent -= HandleCancelExitPopup;
            m_popupService.ClosePopup(m_exitPopup);
            // Application.Quit has no effect in the Unity editor.
            Application.Quit();
        }

        /// <summary>
        /// Back is ignored during a load, while an in-app message is shown, or while the
        /// help-center UI is up; otherwise it starts one coroutine, and repeat presses are dropped
        /// until that finishes.
        /// </summary>
        private void OnBackButton()
        {
            if (LoadingScreen.isLoading)
            {
                return;
            }

            if(Sony.IAM.InAppMessageStatus == Sony.IAMState.DISPLAYED)
            {
                return;
            }

            if(ZDKUI.IsDisplayed)
            {
                return;
            }

            if (!backButtonProcessing)
            {
                backButtonProcessing = true;
                StartCoroutine(ProcessBackButton());
            }
        }

        /// <summary>
        /// After two end-of-frame waits, an open pane takes priority and is closed. The exit popup
        /// opens only when no popup is active and the service is not transitioning, so with a popup
        /// already open this press does nothing here.
        /// </summary>
        private IEnumerator ProcessBackButton()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();


            if (m_panesController != null && m_panesController.IsPaneOpen)
            {
                m_panesController.ClosePane();
            }
            else if (m_popupService.activePopup == null && !m_popupService.isTransitioning)
            {
                m_exitPopup = m_popupService.GetPopup<ExitPopup>("ExitPopup");
                m_exitPopup.ConfirmEvent -= HandleConfirmExitPopup;
                m_exitPopup.ConfirmEvent += HandleConfirmExitPopup;
                m_exitPopup.CancelEvent -= HandleCancelExitPopup;
                m_exitPopup.CancelEvent += HandleCancelExitPopup;
                m_popupService.OpenAndCloseOthers(m_exitPopup);
            }

            // Cleared after whichever branch ran, so the next Escape press is accepted.
            backButtonProcessing = false;
        }

        /// <summary>
        /// Skips an unassigned ScrollRect; disabling it also blocks play, because
        /// HandleGameplayRequested checks IsScrollEnabled.
        /// </summary>
        public void ModifyScrollInput(bool isEnabled)
        {
            if(m_placematScrollView)
            {
                m_placematScrollView.enabled = isEnabled;
            }
        }
    }
}
