/*
 * Fills in a pre-level information popup for the chosen level: the game-mode title and subtext,
 * the super mivilin portrait, and up to two mission items with their counts.
 * UpdateLevelInfoPopupData first resets the shared widgets to defaults. It then picks the mode
 * text and handles infinity-mode and minimap levels with early returns; only ordinary levels reach
 * the mission-item setup. The intro and outro overrides refresh the booster HUD's inventory counts
 * around the base popup transitions. The outro also unsubscribes from the shared rewarded-video
 * attachment and detaches it when it is parented to this popup.
 */
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;
using QuameVio.MinimapEvent;
using System;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Extends the base level popup with mode-specific text, mission icons and booster handling;
    /// the same instance is refilled by each UpdateLevelInfoPopupData call, so every widget it
    /// touches must be reset there.
    /// </summary>
    public class MivilinLevelInfoPopup : LevelInfoPopup
    {
        [SerializeField]
        Text m_gameModeTitleText;

        [SerializeField]
        Text m_gameModeSubText;

        /// <summary>
        /// Exposed through the boosters property; the intro and outro overrides call it to refresh
        /// inventory counts.
        /// </summary>
        [SerializeField]
        LevelInfoBoosterHud m_boosterHud;

        [SerializeField]
        GameObject m_mission1Object;

        [SerializeField]
        GameObject m_mission2Object;

        [SerializeField]
        Image m_missionItemImage1;
        [SerializeField]
        Text m_missionItemProgress1;

        [SerializeField]
        Image m_missionItemImage2;
        [SerializeField]
        Text m_missionItemProgress2;
        /// <summary>
        /// Supplies mission icons by string id, and the "goldBox" icon for any id containing
        /// GOLDBOX in any letter case.
        /// </summary>
        [SerializeField]
        IconDatabase m_iconDatabase;
        /// <summary>
        /// Looked up only for first-slot items that have no sprite in Resources, to decide between
        /// a prize-level layout and a bubble icon.
        /// </summary>
        [SerializeField]
        MivilinDatabase m_mivilinDatabase;

        [SerializeField]
        GameObject m_clearAllBubblesImage;

        private bool m_dirty;

        [SerializeField]
        private Image m_smurfetteImage;
        [SerializeField]
        private Image m_heftyImage;
        [SerializeField]
        private Image m_brainyImage;
        [SerializeField]
        private Image m_clumsyImage;

        /// <summary>
        /// Built in Awake with this popup as its argument; nothing else in this class reads it.
        /// </summary>
        private CollectionNpcAnimationLoader m_animLoader;
        private CollectNpcAnimController m_mivilinAnim;

        [SerializeField]
        private GameObject m_mivilinCollectTitleTextObject;

        [SerializeField]
        private Text m_debugHeftysChallengeText;

        [SerializeField]
        private Image m_decorationGiftImage;

        [SerializeField]
        private GameObject m_blueSwipePaintObject;

        [SerializeField]
        private GameObject m_minimapImage;

        private ItemProgress[] m_items = null;
        private ILevelData m_levelData = null;

        public LevelInfoBoosterHud boosters
        {
            get
            {
                return m_boosterHud;
            }
        }

        #region Unity Methods
        void Awake()
        {
            // Created in Awake rather than at field initialisation because it takes this component
            // as an argument.
            m_animLoader = new CollectionNpcAnimationLoader(this);
        }
        #endregion

        /// <summary>
        /// Refills the popup for one level. isInfinityMode and isMinimapLevel return before items
        /// are read. When both are true, only the infinity branch runs. A game mode matching none
        /// of the known names leaves the title, subtext and clear-all-bubbles image as they were
        /// from the last showing.
        /// </summary>
        public void UpdateLevelInfoPopupData(ItemProgress[] items, ILevelData lData, bool isInfinityMode = false, bool isMinimapLevel = false)
        {
            string gameType = lData.GameMode;
            bool isBossLevel = false;

            // Runs before every early return, so the portrait matches the level in all modes.
            PickSuperMivilinImage(lData);

            // Default these, but if we are in an infinity mode or other mode, we will alter them below:
            m_minimapImage.SetActive(false);
            // The minimap branch turns these two back the other way; every other path keeps these
            // defaults.
            m_blueSwipePaintObject.SetActive(true);
            m_mivilinCollectTitleTextObject.SetActive(false);
            m_decorationGiftImage.gameObject.SetActive(false);
            m_debugHeftysChallengeText.gameObject.SetActive(false);


            // Set game mode title and subtext (What we do in this mode).
            if (gameType == GameMode.PopBubbles.ToString())
            {
                m_gameModeSubText.text = Localization.GetText("Clear_All_Bubbles_Subtext");
                m_gameModeTitleText.text = Localization.GetText("Clear_All_Bubbles_Title");
                m_clearAllBubblesImage.SetActive(true);
            }
            else if (gameType == GameMode.RescueMivilin.ToString())
            {
                m_gameModeSubText.text = Localization.GetText("Collect_Items_Subtext");
                m_gameModeTitleText.text = Localization.GetText("Collect_Items_Title");
                m_clearAllBubblesImage.SetActive(false);
            }
            else if (gameType == GameMode.BossWithNpc.ToString() || gameType == GameMode.BossOnly.ToString())
            {
                // Boss levels keep their mode title even when the first mission item turns out to
                // be a mivilin.
                isBossLevel = true;
                m_gameModeSubText.text = Localization.GetText("Boss_Mode_Subtext");
                m_gameModeTitleText.text = Localization.GetText("Boss_Mode_Title");
                m_clearAllBubblesImage.SetActive(false);
            }

            // Set Bottom header for the popup.
            if (isInfinityMode)
            {
                m_mission1Object.SetActive(false);
                m_mission2Object.SetActive(false);

                // Mode title and subtext stay as set above; only the header changes and both
                // mission rows are hidden.
                UpdateLevelHeaderText(Localization.GetText("HeftysChallenge"));

                return;
            }
            else if (isMinimapLevel)
            {
                m_blueSwipePaintObject.SetActive(false);
                m_minimapImage.SetActive(true);
                m_clearAllBubblesImage.SetActive(false);

                m_mission1Object.SetActive(false);
                m_mission2Object.SetActive(false);

                // Counts the levels still to play in the event, e.g. 5 levels with progress 3
                // gives 2 and the plural header, while progress 4 gives 1 and the singular header.
                int desiredLevel = MinimapEvent.MinimapEventManager.numberOfLevels - LannodexMinimapEventService.Instance.GetCurrentEventProgress();
                string header = string.Empty;
                if (desiredLevel == 1)
                {
                    header = Localization.GetText("Minimap_PreLevelPopup_1LevelLeft_Header");
                }
                else
                {
                    // If the localized pattern has a bad placeholder, the error is logged and
                    // header stays empty rather than throwing out of the popup setup.
                    try
                    {
                        header = string.Format(Localization.GetText("Minimap_PreLevelPopup_Header"),
                            desiredLevel);
                    }
                    catch (System.FormatException x)
                    {
                        LogIt.Error(this, "Format exception : " + x.ToString());
                    }
                }

                UpdateLevelHeaderText(header);

                MinimapEvent.MinimapEventData eData = MinimapEvent.MinimapEventManager.Instance.GetActiveEvent();
                if (eData == null)
                {
                    LogIt.Error(this, "null eData");
                }
                else
                {
                    // Replaces the mode subtext with the active event's blurb; the mode title set
                    // above is kept.
                    m_gameModeSubText.text = Localization.GetText(eData.eventPreLevelBlurb_id);
                }

                return;
            }

            // Set the Collectible item info:
            if (items != null && items.Length >= 1)
            {
                // An empty id in the first slot hides the row, the same as having no items at all.
                if (!string.IsNullOrEmpty(items[0].stringId))
                {
                    bool isItAMivilin = false;
                    m_mission1Object.SetActive(true);
                    m_missionItemImage1.gameObject.SetActive(true);
                    string spriteLocation = "MissionItemSprites/" + items[0].stringId;
                    // Sprites are first looked up in Resources under MissionItemSprites/<id>. Any
                    // id without such a sprite and without GOLDBOX in it is treated as a mivilin.
                    Sprite sprite = Resources.Load<Sprite>(spriteLocation);
                    if (sprite == null)
                    {
                        if (items[0].stringId.ToUpper().Contains("GOLDBOX"))
                        {
                            LogIt.Tom("Finding Gold box icon");
                            sprite = m_iconDatabase.GetIcon("goldBox");
                        }
                        else
                        {
                            LogIt.Warn("MivilinLevelInfoPopup : Received a null sprite at " + spriteLocation + " . Loading a temp icon for now.");
                            isItAMivilin = true;
                            // Outside boss levels the mode text is blanked and the generic collect
                            // title is shown in its place; ShowFirstMainProgressBar may later
                            // replace this with prize-level text.
                            if (!isBossLevel)
                            {
                                LogIt.Warn("***** Sam ***** Currently changed to just say collect since we don't have text for each smecial character(animals).");
                                m_gameModeSubText.text = string.Empty;
                                m_gameModeTitleText.text = string.Empty;
                                m_mivilinCollectTitleTextObject.SetActive(true);
                            }
                            sprite = Resources.Load<Sprite>("MissionItemSprites/Unknown");
                        }
                    }
                    // For a non-mivilin item this sprite is replaced from the icon database inside
                    // ShowFirstMainProgressBar.
                    m_missionItemImage1.sprite = sprite;
                    ShowFirstMainProgressBar(items[0], isItAMivilin);
                }
                else
                {
                    m_mission1Object.SetActive(false);
                }
            }
            else
            {
                m_mission1Object.SetActive(false);
            }

            // The second slot has no gold-box or mivilin handling; any sprite missing from
            // Resources falls back to the Unknown sprite.
            if (items != null && items.Length >= 2)
            {
                if (!string.IsNullOrEmpty(items[1].stringId))
                {
                    m_mission2Object.SetActive(true);
                    string spriteLocation = "MissionItemSprites/" + items[1].stringId;
                    Sprite sprite = Resources.Load<Sprite>(spriteLocation);
                    if (sprite == null)
                    {
                        LogIt.Warn("MivilinLevelInfoPopup : Received a null sprite at " + spriteLocation + " . Loading a temp icon for now.");
                        sprite = Resources.Load<Sprite>("MissionItemSprites/Unknown");
                    }
                    m_missionItemImage2.sprite = sprite;
                    ShowSecondMainProgressBar(items[1]);
                }
                else
                {
                    m_mission2Object.SetActive(false);
                }
            }
            else
            {
                m_mission2Object.SetActive(false);
            }
        }

        /// <summary>
        /// Pick Super mivilin image. This should be called when a level popup comes up and shows the image of the super mivilin named by the level data.
        /// </summary>
        /// <param name="lData">L data.</param>
        private void PickSuperMivilinImage(ILevelData lData)
        {
            // Shows the portrait whose name matches the id and hides the other three. Because the
            // checks are exact string comparisons, any other id leaves all four hidden and logs an
            // error.
            string mivilinFromLevelData = LannodexLevelData.GetSuperMivilinId(lData);

            bool isBrainy = mivilinFromLevelData == "BrainyMivilin";
            bool isClumsy = mivilinFromLevelData == "ClumsyMivilin";
            bool isSmurfette = mivilinFromLevelData == "Smurfette";
            bool isHefty = mivilinFromLevelData == "HeftyMivilin";

            m_brainyImage.gameObject.SetActive(isBrainy);
            m_clumsyImage.gameObject.SetActive(isClumsy);
            m_smurfetteImage.gameObject.SetActive(isSmurfette);
            m_heftyImage.gameObject.SetActive(isHefty);

            if (!m_brainyImage.gameObject.activeSelf && !m_clumsyImage.gameObject.activeSelf && !m_smurfetteImage.gameObject.activeSelf && !m_heftyImage.gameObject.activeSelf)
            {
                LogIt.Error(nameof(MivilinLevelInfoPopup), "Could not find a super mivilin image for " + mivilinFromLevelData);
            }
        }

        /// <summary>
        /// For regular items the count shows as "x" plus totalQuantity, e.g. "x12", and the icon
        /// comes from the icon database. For a mivilin, the database entry decides the layout. A
        /// non-bubble NPC switches the popup to the prize-level text with the gift image and no
        /// count. A bubble mivilin shows "x1" with its bubble icon. An id missing from the database
        /// only logs an error and keeps the Unknown sprite.
        /// </summary>
        private void ShowFirstMainProgressBar(ItemProgress ip, bool isItAMivilin = false)
        {
            if (!isItAMivilin)
            {
                m_missionItemProgress1.text = "x" + ip.totalQuantity.ToString();
                m_missionItemImage1.sprite = m_iconDatabase.GetIcon(ip.stringId);

                // Gold boxes override the per-id icon with the shared "goldBox" icon.
                if (ip.stringId.ToUpper().Contains("GOLDBOX"))
                {
                    LogIt.Tom("Finding Gold box icon");
                    m_missionItemImage1.sprite = m_iconDatabase.GetIcon("goldBox");
                }
            }
            else
            {
                MivilinData mivilinData;
                if (m_mivilinDatabase.TryGetData(ip.stringId, out mivilinData))
                {
                    if (mivilinData.npcType != NpcType.Bubble)
                    {
                        // it's an npc 
                        m_mivilinCollectTitleTextObject.SetActive(false);
                        m_gameModeTitleText.text = Localization.GetText("PRIZE_LEVEL_TITLE");
                        m_gameModeSubText.text = Localization.GetText("PRIZE_LEVEL_SUBTEXT");
                        m_decorationGiftImage.gameObject.SetActive(true);
                        m_missionItemImage1.gameObject.SetActive(false);
                        m_missionItemProgress1.text = string.Empty;
                    }
                    else
                    {
                        m_missionItemProgress1.text = "x1";
                        m_missionItemImage1.sprite = m_iconDatabase.GetIcon(m_mivilinDatabase.GetBubbleIconName(mivilinData.mivilinId));
                    }
                }
                else
                {
                    LogIt.Error(nameof(MivilinLevelInfoPopup), " MivilinDatabase does not contain information about :" + ip.stringId);
                }
            }
        }

        private void ShowSecondMainProgressBar(ItemProgress ip)
        {
            m_missionItemProgress2.text = "x" + ip.totalQuantity.ToString();
            m_missionItemImage2.sprite = m_iconDatabase.GetIcon(ip.stringId);
        }

        /// <summary>
        /// Back presses are ignored while the loading screen is up, so the popup cannot be closed
        /// during a scene transition.
        /// </summary>
        protected override void OnBackButton()
        {
            if (LoadingScreen.isLoading)
            {
                return;
            }
            base.OnBackButton();
        }

        protected override void OnIntroEnd()
        {
            boosters.UpdateInventoryCount();
            base.OnIntroEnd();
        }

        /// <summary>
        /// Inventory counts are refreshed and remembered booster toggles consumed before the base
        /// intro runs, so the HUD shows current values as it animates in.
        /// </summary>
        protected override void OnIntroStart()
        {
            if (boosters == null)
            {
                LogIt.Error(this, "null boosters");
            }
            else
            {
                boosters.UpdateInventoryCount();
                boosters.ConsumeRememberedToggles();
            }
            base.OnIntroStart();
        }

        RewardedVideoAttachment m_rewardedVideoAttachment;
        /// <summary>
        /// Finds the scene's attachment lazily and caches it. If none is found, the cached value
        /// stays null and the next access searches again.
        /// </summary>
        private RewardedVideoAttachment rewardedVideoAttachment
        {
            get
            {
                if (m_rewardedVideoAttachment == null)
                {
                    m_rewardedVideoAttachment = FindObjectOfType<RewardedVideoAttachment>();
                }
                return m_rewardedVideoAttachment;
            }
        }


        [SerializeField]
        private Transform videoButtonAttachPoint;

        /// <summary>
        /// Draws boosters in the range 0 to 5 until it gets QueueExtend when levelIndex is at least
        /// 22, or MoreBubbles when levelIndex is at least 41. Any other draw is rejected. The
        /// chosen booster is handed to the scene's LannodexActualGame.
        /// </summary>
        private void HandleRewardedVideoWatched()
        {
            BoosterType randomBooster = BoosterType.None;
            bool validBooster = false;

            while (!validBooster)
            {
                randomBooster = (BoosterType)(UnityEngine.Random.Range(0, 6));

                if ((randomBooster == BoosterType.QueueExtend && levelIndex >= 22)
                    || (randomBooster == BoosterType.MoreBubbles && levelIndex >= 41))
                {
                    validBooster = true;
                }
            }

            FindObjectOfType<LannodexActualGame>().HandleRandomBoosterAwarded(randomBooster);
        }
        protected override void OnOutroEnd()
        {
            boosters.UpdateInventoryCount();
            base.OnOutroEnd();
        }

        protected override void OnOutroStart()
        {
            if (rewardedVideoAttachment == null)
            {
                LogIt.Error(this, "OnOutroStart has a null rewardedVideoAttachment");
            }
            else
            {
                // Cleanup rewarded video listeners and reset the attachment point if needed.                
                rewardedVideoAttachment.onVideoWatched -= HandleRewardedVideoWatched;
                // The attachment is shared, so it is only detached when it is currently parented
                // under this popup's attach point.
                if (rewardedVideoAttachment.transform.parent == videoButtonAttachPoint)
                {
                    rewardedVideoAttachment.Detach();
                }
            }

            if (boosters == null)
            {
                LogIt.Error(this, "OnOutroStart experienced a null boosters");
            }
            else
            {
                boosters.UpdateInventoryCount();
            }
            base.OnOutroStart();
        }
    }
}
