/*
 * Drives the collection screen's sliding tab pane. Four tab buttons (mission, lannodex,
 * decoration, location) open, switch or close one animated pane, and each tab builds a fresh view
 * model for its pane view when it is shown. Opening and closing go through an Animator bool, and a
 * coroutine waits for the idle-out state before hiding the last tab, so m_lastOpenedTab is the
 * shared record of which pane view is live. Tab badges count unlocked items missing from the save
 * data's seen inventories and are recomputed whenever a lannodex, decoration or location pane is
 * hidden. Placing an NPC from a pane closes the pane, tweens the NPC's animation onto the placemat
 * at the nearest free tile, and writes it into the placemat model and location data.
 */
using DG.Tweening;
using Newtonsoft.Json.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.Platforms;
using QuameVio.Lannodex.Collection;
using QuameVio.ToolTips;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class CollectionPanesController : MonoBehaviour
    {
        #region enums

        /// <summary>
        /// NONE means no pane view is showing. It is the starting value of m_lastOpenedTab and is
        /// restored once the close animation reaches idle.
        /// </summary>
        private enum Tabs
        {
            MISSION = 0,
            LANNODEX,
            DECORATION,
            LOCATION,
            NONE,
        }

        #endregion

        #region members

        /// <summary>
        /// Full-path hashes are compared against GetCurrentAnimatorStateInfo(0).fullPathHash, so
        /// these states must sit on the base layer under exactly these names. SlideIn and SlideOut
        /// mark a transition, and IdleOut marks the fully closed state.
        /// </summary>
        static readonly int IdleInState = Animator.StringToHash("Base Layer.IdleIn");
        static readonly int IdleOutState = Animator.StringToHash("Base Layer.IdleOut");
        static readonly int SlideInState = Animator.StringToHash("Base Layer.SlideIn");
        static readonly int SlideOutState = Animator.StringToHash("Base Layer.SlideOut");

        /// <summary>
        /// Animator bool parameter: true drives the pane toward open and false toward closed.
        /// </summary>
        const string PANESLIDINGKEY = "SlideIn";

        /// <summary>
        /// Total seconds of the placement tween. Position moves linearly over the full 1.25 s,
        /// while the art scale grows for 0.41666666 s and shrinks for 0.8333333 s, which together
        /// add up to about 1.25 s.
        /// </summary>
        const float TweenTime = 1.25f;
        /// <summary>
        /// Split point of the scale animation. Before it the art grows from its start scale toward
        /// start plus one; after it the art shrinks toward one.
        /// </summary>
        const float TimeToStartSlidingDown = 0.41666666f;
        /// <summary>
        /// Duration of the shrink phase. It is passed as the ease duration, measured from
        /// TimeToStartSlidingDown.
        /// </summary>
        const float TEMP_TweenUpSpeedModifier = 0.8333333f;

        [SerializeField]
        private Button m_lannodexTabButton;

        [SerializeField]
        private LannodexPaneView m_lannodexPaneView;

        [SerializeField]
        private Button m_decorationsTabButton;

        [SerializeField]
        private DecorationsPaneView m_decorationsPaneView;

        [SerializeField]
        private Button m_locationsTabButton;

        [SerializeField]
        private LocationsPaneView m_locationsPaneView;

        [SerializeField]
        private Button m_missionTabButton;

        [SerializeField]
        private MissionPaneView m_missionPaneView;

        [SerializeField]
        private Animator m_paneAnimator;

        [SerializeField]
        private Button m_closeButton;

        [SerializeField]
        private Button m_closeScrimButton;

        [SerializeField]
        private CollectionHudManager m_collectionHudManager;

        [SerializeField]
        private GameObject m_lannodexTabBadge;

        [SerializeField]
        private Text m_lannodexBadgeValue;

        [SerializeField]
        private GameObject m_decorationsTabBadge;

        [SerializeField]
        private Text m_decorationBadgeValue;

        [SerializeField]
        private GameObject m_locationsTabBadge;

        [SerializeField]
        private Text m_locationBadgeValue;

        [SerializeField]
        private GameObject m_FTUEPurchase_DecorationObject;

        /// <summary>
        /// Wired in OnEnable to the same handler as the decorations tab, so it obeys the same
        /// scroll and lock checks.
        /// </summary>
        [SerializeField]
        private Button m_FTUEPurchase_DecorationButton;

        /// <summary>
        /// Played only when a placement is committed to the model.
        /// </summary>
        [SerializeField]
        private AudioClip m_npcDropSFX;

        /// <summary>
        /// Shown while the decoration tab is locked; RefreshDecorationsBadge toggles it.
        /// </summary>
        [SerializeField]
        private GameObject m_decorationTabLockedObject;

        /// <summary>
        /// Holds the requested state and is set as soon as the animator bool changes, not when the
        /// animation ends. IsPaneTransitioning covers the time in between.
        /// </summary>
        private bool m_isPaneOpen;

        /// <summary>
        /// Lets only one TweenAnimToPlacemat run at a time. Each early exit of that coroutine and
        /// its normal end reset it.
        /// </summary>
        private bool m_isNpcBeingPlaced;

        /// <summary>
        /// Records which pane view is active. SwitchOrOpenPane compares against it, so clicking the
        /// same tab again closes the pane.
        /// </summary>
        private Tabs m_lastOpenedTab = Tabs.NONE;

        /// <summary>
        /// ShowLocationsPane finds this lazily and caches it. It stays null if no FSM named "FSM"
        /// is listed, and null is then passed to the locations view model.
        /// </summary>
        private PlayMakerFSM m_collectionFsm;

        /// <summary>
        /// Each DecorationsPaneViewModel receives the delegate value this event holds at the moment
        /// the pane is shown. Subscribers added later are not seen by a view model that already
        /// exists.
        /// </summary>
        public event Action DecorationsPaneLoadedEvent;

        #endregion

        #region properties

        public bool IsPaneOpen
        {
            get { return m_isPaneOpen; }
        }

        public bool IsPaneTransitioning
        {
            // Reads layer 0 on each call. It is true only while the current state's full path is
            // SlideIn or SlideOut.
            get
            {
                // if we are transitioning in and out, return true
                AnimatorStateInfo stateInfo = m_paneAnimator.GetCurrentAnimatorStateInfo(0);
                return stateInfo.fullPathHash == SlideInState || stateInfo.fullPathHash == SlideOutState;
            }
        }

        /// <summary>
        /// Used once: ShowLocationsPane passes it to the view model and then clears it.
        /// </summary>
        public bool ShouldShowLocationFTUE { get; set; }

        private int LannodexBadgeCount { get; set; }

        private int DecorationsBadgeCount { get; set; }

        private int LocationsBadgeCount { get; set; }

        public bool OverrideShopFtueBool { get; set; }

        private bool IsDecorationTabUnlocked
        {
            // The tab counts as unlocked once the save data records the shop FTUE popup as shown,
            // or while OverrideShopFtueBool is set.
            get { return LannodexSaveService.Instance.playerData.shopFTUEPopupShown || OverrideShopFtueBool; }
        }

        #endregion

        #region public methods

        public Transform GetTransformOfLannodexTab()
        {
            return m_lannodexTabButton.transform;
        }

        public Transform GetTransformOfMissionTab()
        {
            return m_missionTabButton.transform;
        }

        public Transform GetTransformOfDecorationsTab()
        {
            return m_decorationsTabButton.transform;
        }

        public Transform GetTransformOfLocationsTab()
        {
            return m_locationsTabButton.transform;
        }

        public GameObject GetGameObjectOfFTUEPurchase_DecorationTab()
        {
            return m_FTUEPurchase_DecorationObject;
        }

        public Button GetButtonOfFTUEPurchase_DecorationTab()
        {
            return m_FTUEPurchase_DecorationButton;
        }

        public DecorationsPaneView GetPaneOfFTUEPurchase_DecorationTab()
        {
            return m_decorationsPaneView;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Listeners are added here and removed in OnDisable with the same method groups. Enabling
        /// and disabling the component repeatedly therefore does not stack handlers.
        /// </summary>
        void OnEnable()
        {
            if (m_lannodexTabButton)
            {
                m_lannodexTabButton.onClick.AddListener(HandleLannodexTabClick);
            }

            if (m_decorationsTabButton)
            {
                m_decorationsTabButton.onClick.AddListener(HandleDecorationsTabClick);
            }

            if (m_FTUEPurchase_DecorationButton)
            {
                m_FTUEPurchase_DecorationButton.onClick.AddListener(HandleDecorationsTabClick);
            }

            if (m_locationsTabButton)
            {
                m_locationsTabButton.onClick.AddListener(HandleLocationsTabClick);
            }

            if (m_missionTabButton)
            {
                m_missionTabButton.onClick.AddListener(HandleMissionTabClick);
            }

            if (m_closeButton)
            {
                m_closeButton.onClick.AddListener(HandleCloseButtonClick);
            }

            if (m_closeScrimButton)
            {
                // Clicking the scrim behind the pane closes it the same way the close button does.
                m_closeScrimButton.onClick.AddListener(HandleCloseButtonClick);
            }
        }

        void OnDisable()
        {
            if (m_lannodexTabButton)
            {
                m_lannodexTabButton.onClick.RemoveListener(HandleLannodexTabClick);
            }

            if (m_decorationsTabButton)
            {
                m_decorationsTabButton.onClick.RemoveListener(HandleDecorationsTabClick);
            }

            if (m_FTUEPurchase_DecorationButton)
            {
                m_FTUEPurchase_DecorationButton.onClick.RemoveListener(HandleDecorationsTabClick);
            }

            if (m_locationsTabButton)
            {
                m_locationsTabButton.onClick.RemoveListener(HandleLocationsTabClick);
            }

            if (m_missionTabButton)
            {
                m_missionTabButton.onClick.RemoveListener(HandleMissionTabClick);
            }

            if (m_closeButton)
            {
                m_closeButton.onClick.RemoveListener(HandleCloseButtonClick);
            }

            if (m_closeScrimButton)
            {
                m_closeScrimButton.onClick.RemoveListener(HandleCloseButtonClick);
            }
        }

        /// <summary>
        /// Badges are computed once at start, and again each time a lannodex, decoration or
        /// location pane is hidden.
        /// </summary>
        void Start()
        {
            InitBadges();
        }

        /// <summary>
        /// Builds the set of NPC ids the player can reach from three sources: saved unlocked NPCs,
        /// NPCs collected up to the level one past the highest completed index, and buyable NPCs of
        /// unlocked locations. AddRangeDistinct keeps duplicate ids out. A lannodex or decoration
        /// entry adds one to its badge when its id is in that set but not in the matching seen
        /// inventory.
        /// </summary>
        private void InitBadges()
        {
            List<string> unlockedNPCs = new List<string>(LannodexSaveService.Instance.playerData.unlockedNPCs);
            // The value passed is one past the highest completed index; for example, a completed
            // index of 4 passes 5.
            unlockedNPCs.AddRangeDistinct(MivilinDatabase.Instance.GetCollectedNpcIds(LannodexSaveService.Instance.playerData.highestLevelCompletedIndex + 1));

            List<string> unlockedLocations = CollectionLocationDatabase.Instance.GetAllUnlockedLocationIds(LannodexSaveService.Instance.playerData);
            unlockedNPCs.AddRangeDistinct(MivilinDatabase.Instance.GetBuyableNpcIds(unlockedLocations));

            List<MivilinData> allDecorations = new List<MivilinData>(MivilinDatabase.Instance.GetAllDecorations());
            List<MivilinData> allLannodex = new List<MivilinData>(MivilinDatabase.Instance.GetAllLannodex());

            LannodexBadgeCount = 0;
            DecorationsBadgeCount = 0;
            // With no ids at all, both counts stay 0.
            if (unlockedNPCs != null && unlockedNPCs.Count > 0)
            {
                for (int i = 0; i < allLannodex.Count; i++)
                {
                    if (unlockedNPCs.Contains(allLannodex[i].mivilinId))
                    {
                        if (!LannodexSaveService.Instance.playerData.lannodexSeenInventory.Contains(allLannodex[i].mivilinId))
                        {
                            LannodexBadgeCount += 1;
                        }
                    }
                }

                for (int i = 0; i < allDecorations.Count; i++)
                {
                    if (unlockedNPCs.Contains(allDecorations[i].mivilinId))
                    {
                        if (!LannodexSaveService.Instance.playerData.decorationsSeenInventory.Contains(allDecorations[i].mivilinId))
                        {
                            DecorationsBadgeCount += 1;
                        }
                    }
                }
            }

            // Computed from counts, not by matching ids. For example, 5 unlocked and 3 seen gives
            // 2. Only a value above 0 shows the badge.
            LocationsBadgeCount = unlockedLocations.Count - LannodexSaveService.Instance.playerData.locationsSeenInventory.Count;

            // The refreshes run after all three counts are set. RefreshDecorationsBadge also reads
            // the unlock state.
            RefreshLannodexBadge();
            RefreshDecorationsBadge();
            RefreshLocationsBadge();
        }

        /// <summary>
        /// Only sets the animator bool and the flag. SwitchOrOpenPane decides which pane content
        /// shows.
        /// </summary>
        private void OpenPane()
        {
            m_paneAnimator.SetBool(PANESLIDINGKEY, true);
            m_isPaneOpen = true;
        }

        /// <summary>
        /// Public, so other code can close the pane. The flag flips at once, but hiding the pane
        /// view waits in WaitForPaneClose until the slide-out reaches idle. The active tab stays
        /// recorded until then, so its content stays visible while the pane slides away.
        /// </summary>
        public void ClosePane()
        {
            m_paneAnimator.SetBool(PANESLIDINGKEY, false);
            m_isPaneOpen = false;

            StartCoroutine(WaitForPaneClose());
        }

        IEnumerator WaitForPaneClose()
        {
            // Skips to the end of the frame before polling, which gives the animator an update
            // with the new bool value.
            yield return new WaitForEndOfFrame();

            // wait until we have returned to the idle state
            bool isInIdleState = false;
            float time = Time.time;
            // Polls once per frame until the base layer reports IdleOut. The tab stays visible
            // until then.
            while (!isInIdleState)
            {
                AnimatorStateInfo currentBaseState = m_paneAnimator.GetCurrentAnimatorStateInfo(0);
                if (currentBaseState.fullPathHash == IdleOutState)
                {
                    isInIdleState = true;
                }

                yield return null;
            }

            // hide the last opened tab 
            HideLastOpenedTab();
            // Resetting to NONE makes the next tab click open the pane instead of counting as a
            // repeat click.
            m_lastOpenedTab = Tabs.NONE;
        }

        /// <summary>
        /// Clicks during a slide are ignored. Clicking the tab already shown closes the pane. Any
        /// other tab opens the pane if needed, hides the previous view and shows the new one. For
        /// example, with LANNODEX open, clicking DECORATION hides the lannodex view, keeps the pane
        /// open and records DECORATION; clicking DECORATION again then starts a close.
        /// </summary>
        private void SwitchOrOpenPane(Tabs tab)
        {
            // cannot switch if we are transitioning
            if (IsPaneTransitioning)
            {
                return;
            }

            // if this is the same as the last opened tab, just close the pane
            if (m_lastOpenedTab == tab)
            {
                ClosePane();
                return;
            }

            // don't open if we're already open
            if (!m_isPaneOpen)
            {
                OpenPane();
            }

            // Hiding before showing keeps only one pane view active. For non-mission panes, hiding
            // also recomputes the badges.
            HideLastOpenedTab();
            switch (tab)
            {
                case Tabs.MISSION:
                    m_lastOpenedTab = tab;
                    ShowMissionPane();
                    break;
                case Tabs.LANNODEX:
                    m_lastOpenedTab = tab;
                    ShowLannodexPane();
                    break;
                case Tabs.DECORATION:
                    m_lastOpenedTab = tab;
                    ShowDecorationsPane();
                    break;
                case Tabs.LOCATION:
                    m_lastOpenedTab = tab;
                    ShowLocationsPane();
                    break;
            }
        }

        private void HideLastOpenedTab()
        {
            if (m_lastOpenedTab == Tabs.LANNODEX)
            {
                HideLannodexPane();
            }
            else if (m_lastOpenedTab == Tabs.DECORATION)
            {
                HideDecorationsPane();
            }
            else if (m_lastOpenedTab == Tabs.LOCATION)
            {
                HideLocationsPane();
            }
            else if (m_lastOpenedTab == Tabs.MISSION)
            {
                HideMissionPane();
            }
        }

        /// <summary>
        /// A new view model is made on every show. It receives whether the lannodex badge is
        /// currently visible, plus OnNpcPlaceEvent for placements started from the pane.
        /// </summary>
        private void ShowLannodexPane()
        {
            if (m_lannodexPaneView)
            {
                m_lannodexPaneView.gameObject.SetActive(true);

                var viewModel = new LannodexPaneViewModel(m_collectionHudManager.MivilinDB, m_lannodexTabBadge.activeSelf, OnNpcPlaceEvent);
                m_lannodexPaneView.ViewModel = viewModel;
            }
        }

        /// <summary>
        /// HidePane runs before the object is deactivated. InitBadges runs even when the view is
        /// missing, so the badge picks up any change to the seen inventories.
        /// </summary>
        private void HideLannodexPane()
        {
            if (m_lannodexPaneView)
            {
                m_lannodexPaneView.HidePane();
                m_lannodexPaneView.gameObject.SetActive(false);
            }
            InitBadges();
        }

        private void ShowDecorationsPane()
        {
            if (m_decorationsPaneView)
            {
                m_decorationsPaneView.gameObject.SetActive(true);
                // The view model receives handlers for placement, opening the coin shop and
                // recomputing badges, plus the current DecorationsPaneLoadedEvent delegate.
                var viewModel = new DecorationsPaneViewModel(m_collectionHudManager.MivilinDB, m_collectionHudManager.PlacematViewModel, OnNpcPlaceEvent, DecorationsPaneOpenCoinShopEvent, InitBadges, DecorationsPaneLoadedEvent);
                m_decorationsPaneView.ViewModel = viewModel;
            }
        }

        private void HideDecorationsPane()
        {
            if (m_decorationsPaneView)
            {
                m_decorationsPaneView.HidePane();
                m_decorationsPaneView.gameObject.SetActive(false);
            }
            InitBadges();
        }

        private void ShowLocationsPane()
        {
            if (m_locationsPaneView)
            {
                // Searches PlayMakerFSM.FsmList once for the first FSM whose name is "FSM", then
                // caches it for later shows.
                if (m_collectionFsm == null)
                {
                    var allPlayMakers = PlayMakerFSM.FsmList;
                    for (int i = 0; i < allPlayMakers.Count; i++)
                    {
                        if (allPlayMakers[i].FsmName == "FSM")
                        {
                            m_collectionFsm = allPlayMakers[i];
                            break;
                        }
                    }
                }

                m_locationsPaneView.gameObject.SetActive(true);
                var viewModel = new LocationsPaneViewModel(m_collectionFsm, ShouldShowLocationFTUE, LocationsPaneViewModelOnLocationClickedEvent);
                m_locationsPaneView.ViewModel = viewModel;
                // The flag has already been copied into the view model. Clearing it here limits
                // the FTUE to one showing.
                ShouldShowLocationFTUE = false;
            }
        }

        /// <summary>
        /// Selecting a location closes the whole pane, and WaitForPaneClose then hides the
        /// locations view as well.
        /// </summary>
        private void LocationsPaneViewModelOnLocationClickedEvent()
        {
            ClosePane();
        }

        private void HideLocationsPane()
        {
            if (m_locationsPaneView)
            {
                m_locationsPaneView.HidePane();
                m_locationsPaneView.gameObject.SetActive(false);
            }
            InitBadges();
        }

        private void ShowMissionPane()
        {
            if (m_missionPaneView)
            {
                // Mission info is fetched only while this number is below
                // MaxPlayableLevel.MaxLevelNumber; otherwise null is passed. For example, a
                // completed index of 4 gives 5 here and a shown level number of 6 below.
                int currentLevelNumber = LannodexSaveService.Instance.playerData.highestLevelCompletedIndex + 1;
                MissionInfo currentMissionInfo = null;
                if (currentLevelNumber < MaxPlayableLevel.MaxLevelNumber)
                {
                    currentMissionInfo = m_collectionHudManager.MissionServiceRef.GetCurrentMissionInfo();
                }

                int levelNumberToShow = LannodexSaveService.Instance.playerData.highestLevelCompletedIndex + 2;
                var viewModel = new MissionPaneViewModel(m_collectionHudManager.IconDB, m_collectionHudManager.MivilinDB, currentMissionInfo, levelNumberToShow,
                    MissionPaneViewModelOnMissionPlayButtonClick, MissionPaneViewModelOnHeftysPlayButtonClick);
                m_missionPaneView.gameObject.SetActive(true);
                m_missionPaneView.ViewModel = viewModel;
            }
        }

        private void MissionPaneViewModelOnHeftysPlayButtonClick()
        {
            if (m_collectionHudManager)
            {
                // launch this in the leaderboard
                m_collectionHudManager.challengeModeHud.OpenHeftysChallengeLeaderboard();
            }
        }

        private void MissionPaneViewModelOnMissionPlayButtonClick()
        {
            if (m_collectionHudManager)
            {
                m_collectionHudManager.HandleGameplayRequested();
            }
        }

        /// <summary>
        /// Unlike the other hide methods, this one does not recompute badges.
        /// </summary>
        private void HideMissionPane()
        {
            if (m_missionPaneView)
            {
                m_missionPaneView.HidePane();
                m_missionPaneView.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Handles placements requested by the lannodex and decorations view models. The grid count
        /// plus the new NPC decides the path. Above 30, a no-space tooltip opens at the given
        /// position and the pane stays open; otherwise the pane closes and the tween coroutine
        /// starts. For example, 30 NPCs already on the grid gives 31 and the tooltip, while 29
        /// gives 30 and placement goes ahead.
        /// </summary>
        private void OnNpcPlaceEvent(Vector3 position, string npcId)
        {
            if (m_collectionHudManager == null || m_collectionHudManager.PlacematViewModel == null || ToolTipService.instance == null)
            {
                LogIt.Error(this, "null m_collectionHudManager or PlacematViewModel or ToolTipService");
                return;
            }

            if (string.IsNullOrEmpty(npcId))
            {
                LogIt.Error(this, "missing npcId");
                return;
            }

            int numNpcs = m_collectionHudManager.PlacematViewModel.GetNpcsCountOnGrid();
            numNpcs++;
            if (numNpcs > 30)
            {
                ToolTipText textTip = ToolTipService.instance.GetToolTip<ToolTipText>("MaxMivilinText");
                if (textTip == null || textTip.toolTipText == null)
                {
                    LogIt.Error(this, "null textTip or toolTipText");
                    return;
                }
                // The tooltip's text id is overwritten each time before it opens.
                textTip.toolTipText.id = "ToolTip_No_Space";
                ToolTipService.instance.OpenAt(textTip, position);
            }
            else
            {
                ClosePane();
                StartCoroutine(TweenAnimToPlacemat(npcId));
            }
        }

        private void DecorationsPaneOpenCoinShopEvent()
        {
            m_collectionHudManager.HandleCoinShopRequested();
        }

        /// <summary>
        /// Public coroutine that animates an NPC onto the placemat and commits it. If no animation
        /// controller is passed, one is loaded asynchronously from the NPC's animation data. The
        /// NPC is reparented under the placemat's NPC parent and placed at the screen centre on the
        /// near clip plane. It then moves in local space toward the centre of the nearest vacant
        /// tile while its art scale pops up and back. Scroll input is off until the end, and the
        /// model changes only when a vacant tile was found.
        /// </summary>
        public IEnumerator TweenAnimToPlacemat(string npcId, CollectNpcAnimController mivilinAnim = null)
        {
            if (m_isNpcBeingPlaced)
            {
                LogIt.Warn(this, "Existing animation being placed is already running");
                yield break;
            }
            m_isNpcBeingPlaced = true;

            // if there's no mivilin anim passed in, we need to create one and tween it in
            if (mivilinAnim == null)
            {
                // get the animation data
                CollectionNpcAnimationData? npcAnimationData = m_collectionHudManager.MivilinDB.GetAnimData(npcId);
                // Each early exit must clear m_isNpcBeingPlaced; otherwise every later placement
                // would be refused.
                if (npcAnimationData == null)
                {
                    LogIt.Error(this, "null npcAnimationData");
                    m_isNpcBeingPlaced = false;
                    yield break;
                }

                // load the anim
                CollectionNpcAnimationLoader animLoader = new CollectionNpcAnimationLoader(this);
                AnimationResourceRequest animRequest = animLoader.GetAnimInstanceAsync(npcId, npcAnimationData.Value, null);
                if (animRequest == null)
                {
                    LogIt.Error("MivilinUnlockPopup", "null animRequest");
                    m_isNpcBeingPlaced = false;
                    yield break;
                }
                // Yielding the request suspends the coroutine until the async load finishes. Its
                // anim may still be null, which the check below handles.
                yield return animRequest;
                mivilinAnim = animRequest.anim;
            }

            if (mivilinAnim == null)
            {
                LogIt.Error(this, "error getting anim instance");
                m_isNpcBeingPlaced = false;
                yield break;
            }

            // the npc needs to be parfected to the placemat model
            mivilinAnim.transform.SetParent(m_collectionHudManager.PlacematViewModel.NpcParentTransform, true);
            mivilinAnim.transform.localScale = new Vector3(22f, 22f, 22f);

            Vector3 screenPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, Camera.main.nearClipPlane);
            mivilinAnim.transform.position = Camera.main.ScreenToWorldPoint(screenPosition);

            // Puts the NPC hierarchy on this controller's layer, and on the OnTop sorting layer
            // while the tween runs.
            mivilinAnim.gameObject.SetLayerForChildren(gameObject.layer, false);
            if (mivilinAnim.ArtScalerRoot != null)
            {
                mivilinAnim.ArtScalerRoot.localScale = Vector3.one * 1.25f;
            }
            mivilinAnim.SetSortingLayer("OnTop");

            // get mivilin size
            MivilinData tempMivilinData;
            // The tileSize from this record sizes the tile search and the final centre position.
            m_collectionHudManager.MivilinDB.TryGetData(npcId, out tempMivilinData);

            m_collectionHudManager.ModifyScrollInput(false);

            // tween your business in
            float tweenTime = TweenTime;
            float elapsedTime = 0.0f;
            Vector3 startPosition = mivilinAnim.transform.position;

            // get a place to put it
            Vector3 dummyPosition = Camera.main.ScreenToWorldPoint(screenPosition);

            Vector3 startLocalPosition = m_collectionHudManager.PlacematViewModel.NpcParentTransform.InverseTransformPoint(startPosition);
            Vector3 endLocalPosition = m_collectionHudManager.PlacematViewModel.NpcParentTransform.InverseTransformPoint(dummyPosition);

            // set end position to nearest vacant position
            PlacematViewModel placematViewModel = m_collectionHudManager.PlacematViewModel;
            // Converts the centre point to the bottom-left tile for an NPC of this tile size. The
            // nearest vacant tile is searched from there, skipping every tile blocked in the
            // current model.
            int2 botLeftTilePosition = placematViewModel.GetTilePositionFromLocalPosition(endLocalPosition, tempMivilinData.tileSize);
            HashSet<int2> blockingPositions = new HashSet<int2>();
            BasePlacematGrid.FillBlockedTilePositions(ref blockingPositions, placematViewModel.Model);
            int2? maybeTilePosition = BasePlacematGrid.GetNearestVacantTilePosition(botLeftTilePosition, tempMivilinData.tileSize, placematViewModel.GridSize, blockingPositions);
            if (maybeTilePosition != null)
            {
                endLocalPosition = placematViewModel.GetLocalCenterPositionFromTilePosition(maybeTilePosition.Value, tempMivilinData.tileSize);
            }
            // set z so NPCs are sorted properly.
            dummyPosition.z = startPosition.z;
            endLocalPosition.z = startPosition.z;

            // The camera pans to the screen-centre point, not to the chosen tile.
            m_collectionHudManager.PlacematViewModel.PanTo(dummyPosition);

            // Scale animation: the first phase eases out from the 1.25 set above to start plus one
            // (2.25) over 0.41666666 s. The second phase eases in from 2.25 down to 1 over
            // 0.8333333 s. Position lerps linearly across the full 1.25 s.
            if (mivilinAnim.ArtScalerRoot != null)
            {
                Vector3 startScale = mivilinAnim.ArtScalerRoot.localScale;
                Vector3 targetScale = Vector3.one;
                Vector3 maxScale = startScale + targetScale;
                while (elapsedTime < tweenTime)
                {
                    if (elapsedTime < TimeToStartSlidingDown)
                    {
                        float timPercent = Interpolate.EaseOutQuad(0f, 1f, elapsedTime, TimeToStartSlidingDown);

                        mivilinAnim.ArtScalerRoot.localScale = Vector3.Lerp(startScale, maxScale, timPercent);
                    }
                    else
                    {
                        float stepTime = elapsedTime - TimeToStartSlidingDown;
                        float timPercent = Interpolate.EaseInQuad(0f, 1f, stepTime, TEMP_TweenUpSpeedModifier);
                        mivilinAnim.ArtScalerRoot.localScale = Vector3.Lerp(maxScale, targetScale, timPercent);
                    }

                    float percent = Interpolate.Linear(0f, 1f, elapsedTime, tweenTime);
                    Vector3 updatedLocalPosition = Vector3.Lerp(startLocalPosition, endLocalPosition, percent);

                    mivilinAnim.transform.localPosition = updatedLocalPosition;
                    // Time advances by the frame delta after each applied step.
                    elapsedTime = elapsedTime + Time.deltaTime;
                    yield return null;
                }
            }

            //Fix to reset to sorting to default after animation is finished.
            mivilinAnim.SetSortingLayer("Default");
            // One frame passes between resetting the sorting layer and reading the model.
            yield return null;

            NpcPlacematData[] currentNpcs = m_collectionHudManager.PlacematViewModel.Model.Npcs;
            NpcType mivilinType = MivilinDatabase.Instance.GetNpcType(npcId);

            // Non-decoration NPCs use their type id as their unique id. Decorations look for an
            // instance id already stored in the inventory.
            string uniqueNpcId = npcId;
            if (mivilinType == NpcType.DECORATION)
            {
                uniqueNpcId = FindUniqueIdStored(npcId, currentNpcs);
            }

            // ok you're in
            if (maybeTilePosition != null)
            {
                NpcPlacematData? maybeNpcPlacematData = AddNpcToPlacemat(uniqueNpcId, npcId, maybeTilePosition.Value,
                    m_collectionHudManager.PlacematViewModel.Model, mivilinAnim);
                if (maybeNpcPlacematData != null)
                {
                    // Scale goes back to one once AddNpcToPlacemat returns a record.
                    mivilinAnim.transform.localScale = Vector3.one;

                    string locationId = LannodexSaveService.Instance.playerData.CurrentCollectionLocationId;
                    // Records the current collection location and the tile in the placemat data
                    // under the unique id.
                    m_collectionHudManager.PlacematViewModel.SetNpcLocationInData(uniqueNpcId, locationId, maybeTilePosition.Value);

                    if (m_npcDropSFX != null)
                    {
                        AudioManager.instance.PlaySoundEffect(m_npcDropSFX);
                    }
                }
            }

            m_collectionHudManager.ModifyScrollInput(true);
            m_isNpcBeingPlaced = false;
        }

        /// <summary>
        /// Adds or moves an NPC in the given model. A unique id not yet present grows the Npcs
        /// array by one, copying the old entries and appending a new record with the model's
        /// location id. The NPC view is created before the new array is assigned. An id already
        /// present is moved instead: its tile and location are updated in place and its view is
        /// created again. Returns the resulting record, or null if neither branch finds it.
        /// </summary>
        private NpcPlacematData? AddNpcToPlacemat(string uniqueNpcId, string npcTypeId, int2 tilePosition, IPlacematModel placematModel, CollectNpcAnimController animController = null)
        {
            MivilinData tempMivilinData;
            m_collectionHudManager.MivilinDB.TryGetData(npcTypeId, out tempMivilinData);

            // is this a new NPC
            if (!ModelContainsId(uniqueNpcId, placematModel))
            {
                // create new array w/extra room
                NpcPlacematData[] newNpcs;
                // A null array is treated as empty, giving a one-element array.
                if (placematModel.Npcs == null)
                {
                    newNpcs = new NpcPlacematData[1];
                }
                else
                {
                    newNpcs = new NpcPlacematData[placematModel.Npcs.Length + 1];
                    placematModel.Npcs.CopyTo(newNpcs, 0);
                }

                // set new data into array at last position
                string locationId = placematModel.LocationId;  // needs to be a dynamic call - this is used elsewhere!
                NpcPlacematData npcPlacematData = new NpcPlacematData(uniqueNpcId, npcTypeId, locationId, tilePosition);
                newNpcs[newNpcs.Length - 1] = npcPlacematData;

                m_collectionHudManager.PlacematViewModel.CreateNpc(npcPlacematData, animController);
                placematModel.Npcs = newNpcs;

                return npcPlacematData;
            }

            // if we got here, the user must have yanked out an existing npc and moved it out
            // so they are trying to repalce it. we'll just find that one and move it to the spot
            if (placematModel.Npcs != null)
            {
                for (int i = 0; i < placematModel.Npcs.Length; i ++)
                {
                    if (placematModel.Npcs[i].uniqueNpcId == uniqueNpcId)
                    {
                        // NpcPlacematData is a struct, so these writes go through the array
                        // element and change the entry stored in the model's array. The location
                        // comes from the save data's current collection location, not from the
                        // model's LocationId used for new entries.
                        placematModel.Npcs[i].tilePosition = tilePosition;
                        placematModel.Npcs[i].location = LannodexSaveService.Instance.playerData.CurrentCollectionLocationId;

                        m_collectionHudManager.PlacematViewModel.CreateNpc(placematModel.Npcs[i], animController);
                        // The changed model is assigned back to the view model after the move.
                        m_collectionHudManager.PlacematViewModel.Model = placematModel;

                        return placematModel.Npcs[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the unique id of the first stored copy of npcId that sits in "INVENTORY" and
        /// whose unique id differs from its type id. If there is no such copy, npcId itself is
        /// returned either way; for purchase-only NPCs an error is logged first.
        /// </summary>
        private string FindUniqueIdStored(string npcId, NpcPlacematData[] npcs)
        {
            for (int i = 0; i < npcs.Length; i++)
            {
                if (npcs[i].npcId == npcId && npcs[i].npcId != npcs[i].uniqueNpcId && npcs[i].location == "INVENTORY")
                {
                    return npcs[i].uniqueNpcId;
                }
            }

            // LevelPlacement isn't a real unique Id for a Npc, but should always exist in the inventory. 
            // so if we reach here, we know the unique Id is a random guid and not in the inventory, and should be discarded.
            if (MivilinDatabase.Instance.GetNpcUnlockType(npcId) != UnlockType.PURCHASEONLY)
            {
                return npcId;
            }
            else
            {
                LogIt.Error(this, "Not able to find unique npc id for :" + npcId);
                return npcId;
            }
        }
        
        /// <summary>
        /// Linear scan by unique id; a null Npcs array counts as empty.
        /// </summary>
        private static bool ModelContainsId(string idToCheck, IPlacematModel placematModel)
        {
            if (placematModel.Npcs == null) return false;

            for (int i = 0; i < placematModel.Npcs.Length; i++)
            {
                if (placematModel.Npcs[i].uniqueNpcId == idToCheck)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region button handlers

        public void HandleLannodexTabClick()
        {
            // Tab clicks are ignored while the HUD has scrolling disabled, which
            // TweenAnimToPlacemat does for the length of a placement.
            if (m_collectionHudManager.IsScrollEnabled)
            {
                SwitchOrOpenPane(Tabs.LANNODEX);
            }
        }

        public void HandleDecorationsTabClick()
        {
            if (m_collectionHudManager.IsScrollEnabled)
            {
                if (IsDecorationTabUnlocked)
                {
                    SwitchOrOpenPane(Tabs.DECORATION);
                }
                else
                {
                    // A locked tab opens a tooltip instead of the pane. It carries a single field
                    // value "10" and sits 1.3 world units along x from the button.
                    ToolTipText textTip = ToolTipService.instance.GetToolTip<ToolTipText>("DecorationTabLockedText");
                    textTip.toolTipText.fields = new string[] { "10" };
                    textTip.toolTipText.id = "DecorationSubTabLocked_Text";
                    ToolTipService.instance.OpenAt(textTip, m_decorationsTabButton.transform.position + new Vector3(1.3f, 0f));
                }
            }
        }

        public void HandleLocationsTabClick()
        {
            if (m_collectionHudManager.IsScrollEnabled)
            {
                SwitchOrOpenPane(Tabs.LOCATION);
            }
        }

        public void HandleMissionTabClick()
        {
            if (m_collectionHudManager.IsScrollEnabled)
            {
                SwitchOrOpenPane(Tabs.MISSION);
            }
        }

        #endregion

        #region notification badges

        /// <summary>
        /// The badge object shows only for a positive count, and the number text is written only
        /// then.
        /// </summary>
        public void RefreshLannodexBadge()
        {
            if (m_lannodexTabBadge)
            {
                m_lannodexTabBadge.SetActive(LannodexBadgeCount > 0);
            }

            if (m_lannodexBadgeValue != null)
            {
                if (LannodexBadgeCount > 0)
                {
                    m_lannodexBadgeValue.text = LannodexBadgeCount.ToString();
                }
            }
        }

        /// <summary>
        /// The decoration badge also needs the tab to be unlocked. The locked marker shows the
        /// inverse of that state, and the text is cleared whenever the badge is hidden.
        /// </summary>
        public void RefreshDecorationsBadge()
        {
            if (m_decorationsTabBadge)
            {
                m_decorationsTabBadge.SetActive(DecorationsBadgeCount > 0 && IsDecorationTabUnlocked);
            }

            if (m_decorationTabLockedObject != null)
            {
                m_decorationTabLockedObject.SetActive(!IsDecorationTabUnlocked);
            }

            if (m_decorationBadgeValue != null)
            {
                if (DecorationsBadgeCount > 0 && IsDecorationTabUnlocked)
                {
                    m_decorationBadgeValue.text = DecorationsBadgeCount.ToString();
                }
                else
                {
                    m_decorationBadgeValue.text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Shows only for a positive count; a zero or negative difference from InitBadges hides it.
        /// </summary>
        public void RefreshLocationsBadge()
        {
            if (m_locationsTabBadge)
            {
                m_locationsTabBadge.SetActive(LocationsBadgeCount > 0);
            }

            if (m_locationBadgeValue != null)
            {
                if (LocationsBadgeCount > 0)
                {
                    m_locationBadgeValue.text = LocationsBadgeCount.ToString();
                }
            }
        }

        #endregion

        #region button events

        /// <summary>
        /// Shared by the close button and the scrim. Unlike tab clicks, it closes the pane even
        /// during a slide.
        /// </summary>
        private void HandleCloseButtonClick()
        {
            ClosePane();
        }

        #endregion
    }
}
