/*
 * Adapts the Lannodex save service's player data to the minimap-event model. Most overridden
 * properties read or write one player-data field and fall back to a default, usually logging an
 * error, when no player data is available. The save service is resolved on every access, so one
 * created after this model is still found. Cohort and rogue-like settings come from game
 * constants, and the prize list is built from the active event's reward data. PlayLevel and
 * LeaveMinimapScene hand control to the gameplay and collection scenes and start load-time
 * tracking.
 */
using System;
using System.Collections.Generic;
using DataSerializers;
using QuameVio.BubbleShooter;
using QuameVio.MinimapEvent;
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.Minimap
{
    //======================================================================
    // LannodexMinimapModel
    //======================================================================
    public class LannodexMinimapModel : BaseMinimapModel
    {
        /// <summary>
        /// Returned whenever the constants are not loaded or the group key is missing.
        /// </summary>
        private const string DefaultCohortName = "CONTROL";
        private const string RogueLikeCohortName = "A";
        /// <summary>
        /// May be null, because the constructor accepts a null service after logging it;
        /// _mSaveService then falls back to the singleton.
        /// </summary>
        private readonly LannodexSaveService m_saveService;
        // Created by an AfterSceneLoad method that may run before the save service's own: then the service is found later.
        private LannodexSaveService _mSaveService { get { return m_saveService != null ? m_saveService : LannodexSaveService.Instance; } }

        /// <summary>
        /// A null service is logged but still stored, so later calls depend on the singleton
        /// fallback.
        /// </summary>
        public LannodexMinimapModel(LannodexSaveService saveService)
        {
            if (saveService == null)
                LogIt.Error(this, "null saveService!");

            m_saveService = saveService;
        }

        /// <summary>
        /// Reports 0 hearts when no player data is available.
        /// </summary>
        public override int HeartsRemaining
        {
            get { return PlayerData != null ? PlayerData.hearts : 0; }
        }

        public override bool RewardsGivenForActiveEvent
        {
            get { return PlayerData != null && PlayerData.activeMinimapEventRewardsGiven; }
            set
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "Cannot set RewardsGivenForActiveEvent with a null PlayerData.");
                    return;
                }

                PlayerData.activeMinimapEventRewardsGiven = value;
            }
        }

        public override string ActiveEventId
        {
            get { return PlayerData != null ? PlayerData.activeMinimapEventId : null; }

            set
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "Unable to set ActiveEventId with a null PlayerData.");
                    return;
                }

                PlayerData.activeMinimapEventId = value;
            }
        }

        public override bool FtuePopupShown
        {
            get { return PlayerData != null && PlayerData.activeMinimapEventFTUEPopupShown; }
            set
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "Null PlayerData. Cannot set FtuePopupShown.");
                    return;
                }

                PlayerData.activeMinimapEventFTUEPopupShown = value;
            }
        }

        /// <summary>
        /// Returns default(DateTimeOffset) when no player data is available.
        /// </summary>
        public override DateTimeOffset LastLevelOutcomeTime
        {
            get
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "null PlayerData.");
                    return default(DateTimeOffset);
                }

                return PlayerData.activeMinimapLastLevelOutcomeDate;
            }
            set
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "null PlayerData so cannot set LastLevelOutcomeTime.");
                    return;
                }

                PlayerData.activeMinimapLastLevelOutcomeDate = value;
            }
        }

        public override bool RanOutOfTimePopupShown
        {
            get { return PlayerData != null && PlayerData.activeMinimapEventTimeOutPopupShown; }
            set
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "null PlayerData. Cannot set RanOutOfTimePopupShown.");
                    return;
                }

                PlayerData.activeMinimapEventTimeOutPopupShown = value;
            }
        }

        public override bool HasVisitedMinimapScene
        {
            get
            {
                if (PlayerData == null)
                {
                    return false;
                }

                return PlayerData.activeMinimapEventIntroAnimShown;
            }

            set
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "Cannot set HasVisitedMinimapScene on a null PlayerData");
                    return;
                }

                PlayerData.activeMinimapEventIntroAnimShown = value;
            }
        }

        /// <summary>
        /// Without player data this returns the current local time rather than a saved start.
        /// </summary>
        public override DateTimeOffset TimePlayerStartedEvent
        {
            get { return PlayerData != null ? PlayerData.activeMinimapEventStartTime : DateTimeOffset.Now; }
            set
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "Cannot set TimePlayerStartedEvent on a null PlayerData.");
                    return;
                }

                PlayerData.activeMinimapEventStartTime = value;
            }
        }

        /// <summary>
        /// Returns null when there is no active event, the event has no reward id, or no reward
        /// data or booster list is found. Otherwise each booster entry becomes at most one prize.
        /// </summary>
        public override PrizeAndQuantity[] PrizeAndQuantities
        {
            get
            {
                MinimapEventData currentEvent = MinimapEventManager.Instance.GetActiveEvent();

                if (currentEvent == null)
                {
                    LogIt.Error(this, "Cannot get PrizeAndQuantities for a null currentEvent");
                    return null;
                }

                string rewardId = currentEvent.rewardDataId;

                if (string.IsNullOrEmpty(rewardId))
                {
                    LogIt.Error(this, "Event " + currentEvent.ID + " is missing a rewardDataId.");
                    return null;
                }

                RewardData rewardData = RewardSystem.GetRewardDataBasedOnId(rewardId);

                if (rewardData == null || rewardData.boosters == null)
                {
                    LogIt.Error(this, "Cannot find rewardData or boosters");
                    return null;
                }

                List<PrizeAndQuantity> prizeAndQuantityList = new List<PrizeAndQuantity>();

                for (int i = 0; i < rewardData.boosters.Count; i++)
                {
                    int qty = rewardData.boosters[i].quantity;
                    string prizeName = rewardData.boosters[i].NPCID;

                    // A valid NPC id becomes its bubble icon name with a quantity of 1. For
                    // example, an entry with a valid NPC and quantity 5 gives (icon, 1). An
                    // invalid id is cleared, so the entry falls through to the booster below with
                    // its own quantity.
                    if (!string.IsNullOrEmpty(prizeName))
                    {
                        // If we have an NPC id, check the validity of that id
                        if (MivilinDatabase.Instance.NpcExists(prizeName))
                        {
                            // Get the bubble filename for the prize qty image
                            prizeName = MivilinDatabase.Instance.GetBubbleIconName(prizeName);

                            // NPC rewards are always a qty of 1
                            qty = 1;
                        }
                        else
                        {
                            prizeName = null;
                        }
                    }

                    // If there is no valid NPC reward, check if this is a booster
                    if (string.IsNullOrEmpty(prizeName))
                    {
                        // An entry with no NPC and quantity 3 yields the booster's string form
                        // with 3.
                        prizeName = rewardData.boosters[i].booster.ToString();
                    }

                    // Entries without a name or with a quantity of zero or less are logged and
                    // dropped, so the array can be shorter than the booster list.
                    if (string.IsNullOrEmpty(prizeName) || qty <= 0)
                    {
                        LogIt.Error(this, "Missing PrizeAndQuantity data.");
                    }
                    else
                    {
                        PrizeAndQuantity paq = new PrizeAndQuantity(prizeName, qty);
                        prizeAndQuantityList.Add(paq);
                    }
                }

                return prizeAndQuantityList.ToArray();
            }
        }

        /// <summary>
        /// Returns a copy of the played event ids, or null without player data.
        /// </summary>
        public override string[] CompletedEventIds
        {
            get { return PlayerData != null ? PlayerData.minimapEventsPlayed.ToArray() : null; }
        }

        /// <summary>
        /// Returns -1 to signal that player data is unavailable.
        /// </summary>
        public override int HighestMainGameLevelNumberCompleted
        {
            get
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "null PlayerData. HighestMainGameLevelNumberCompleted is returning -1.");
                    return -1;
                }

                // Indexes are zero based and the level number is the index + 1
                return PlayerData.highestLevelCompletedIndex + 1;
            }
        }

        /// <summary>
        /// Reads the MINIMAP_EVENT_GROUP constant.
        /// </summary>
        public override string Cohort
        {
            get
            {
                if (!GameConstants.ConstantsLoaded)
                {
                    LogIt.Log(this, "Game constants are not loaded. So do not start any mini map events");
                    return DefaultCohortName;
                }

                string cohortName;

                if (GameConstants.TryGetString("MINIMAP_EVENT_GROUP", out cohortName))
                {
                    return cohortName;
                }

                return DefaultCohortName;
            }
        }

        /// <summary>
        /// Reads a separate constant. Both "CONTROL" and "A" count as rogue-like, so a missing key
        /// or unloaded constants give true, while a value such as "B" gives false.
        /// </summary>
        public override bool RogueLike
        {
            get
            {
                if (!GameConstants.ConstantsLoaded)
                {
                    LogIt.Log(this, "Game constants are not loaded. So do not start any mini map events");
                    return IsRogueLikeCohort(DefaultCohortName);
                }

                string cohortName;

                if (GameConstants.TryGetString("MINIMAP_EVENT_ISROGUELIKE_GROUP", out cohortName))
                {
                    return IsRogueLikeCohort(cohortName);
                }

                return IsRogueLikeCohort(DefaultCohortName);
            }
        }

        private bool IsRogueLikeCohort(string rogueLikeCohort)
        {
            return rogueLikeCohort == DefaultCohortName 
                   || rogueLikeCohort == RogueLikeCohortName; // Rogue like
        }

        /// <summary>
        /// Creates the list if it is null, adds the id only once, and saves right away with true.
        /// </summary>
        public override void RecordEventIdAsComplete(string currentEventId)
        {
            if (PlayerData == null)
            {
                LogIt.Error(this, "Cannot RecordEventIdAsComplete on a null PlayerData");
                return;
            }

            if (PlayerData.minimapEventsPlayed == null)
                PlayerData.minimapEventsPlayed = new List<string>();

            if (!PlayerData.minimapEventsPlayed.Contains(currentEventId))
                PlayerData.minimapEventsPlayed.Add(currentEventId);

            _mSaveService.Save(true);
        }

        /// <summary>
        /// Only forwards the shouldSync flag to the resolved save service.
        /// </summary>
        public override void Save(bool shouldSync = false)
        {
            if (_mSaveService == null)
            {
                LogIt.Error(this, "Cannot save. null _mSaveService.");
                return;
            }

            _mSaveService.Save(shouldSync);
        }

        public override void EditorCheatResetCompletedEvents()
        {
            
        }

        /// <summary>
        /// True only for a non-empty id that the reward system can resolve.
        /// </summary>
        public override bool GetRewardIdIsValid(string rewardId)
        {
            if (string.IsNullOrEmpty(rewardId))
                return false;

            return RewardSystem.GetRewardDataBasedOnId(rewardId) != null;
        }

        /// <summary>
        /// Returns silently if the level cannot be loaded. Level numbers are 1-based, so level 5
        /// sets levelIndex 4. Player data is saved with false before the gameplay scene loads, and
        /// load-time tracking starts after the scene request.
        /// </summary>
        public override void PlayLevel(string levelFilename, int levelNumber)
        {
            ILevelData levelData;

            if (!LevelLoader.Instance.TryLoadFromDownloadManager(levelFilename, out levelData))
            {
                return;
            }

            if (levelData == null)
                return;

            BaseGameInitializer.SetLevelConfiguration("levelIndex", levelNumber - 1);
            BaseGameInitializer.SetLevelConfiguration("isInfinity", false);
            BaseGameInitializer.SetLevelConfiguration("isMiniMapLevel", true);

            if (LannodexSaveService.Instance != null)
            {
                LannodexSaveService.Instance.Save(false);
            }

            BaseGameInitializer.PlayLevel("LannodexGameplay", false);
            Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.MINIMAP_GAME);
        }

        /// <summary>
        /// Loads the Collection scene through the loading screen, then starts load-time tracking
        /// for it.
        /// </summary>
        public override void LeaveMinimapScene()
        {
            BubbleShooter.LoadingScreen.LoadLevel("Collection");
           
            Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.MINIMAP_COLLECTION);
        }

        /// <summary>
        /// Reports 0 levels completed when no player data is available.
        /// </summary>
        public override int LevelNumberCompleted
        {
            get
            {
                if (PlayerData == null)
                {
                    return 0;
                }

                return PlayerData.activeMinimapEventProgress;
            }
            set
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "Cannot set LevelNumberCompleted on a null PlayerData.");
                    return;
                }

                PlayerData.activeMinimapEventProgress = value;
            }
        }

        public override string LastLevelOutcome
        {
            get { return PlayerData != null ? PlayerData.activeMinimapEventLastLevelOutcome : null; }
            set
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "Cannot set LastLevelOutcome on a null PlayerData");
                    return;
                }

                PlayerData.activeMinimapEventLastLevelOutcome = value;
            }
        }

        /// <summary>
        /// Resolved through _mSaveService on every access, so it turns non-null once a save service
        /// exists.
        /// </summary>
        LannodexPlayerData PlayerData
        {
            get { return _mSaveService != null ? _mSaveService.playerData : null; }
        }
    }
}
