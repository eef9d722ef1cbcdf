/*
 * Loads a seasonal event database from a downloaded JSON file, works out which seasonal event the
 * player is in, and keeps that choice in the player's save data. CreateInstance builds one
 * component at startup. Its Start asks the priority download manager for the file, and the
 * callback fills the static database that the static members read. Init and
 * CheckWhichSeasonalEventIsActive either rebuild the saved event or start the first unplayed,
 * running event for the current cohort. GetCurrentSeasonalEventState also sets the shared
 * ActiveSeasonalEvent.seasonalEventData, which the progress, completion and reward queries read,
 * so most of them call it first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuameVio.BubbleShooter;
using QuameVio.ServerService;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class SeasonalEventManager : MonoBehaviour
    {
        /// <summary>
        /// The cohort name to use when no cohort is requested.
        /// </summary>
        public const string DefaultCohortName = "CONTROL";
        /// <summary>
        /// File name requested from the priority download manager in Start; its local copy is what
        /// the database is parsed from.
        /// </summary>
        private const string JSON_FILENAME = "SeasonalEventDatabase.json";

        /// <summary>
        /// Assigned in both CreateInstance and Awake (Awake runs inside AddComponent, so both store
        /// the same object). CheckWhichSeasonalEventIsActive needs it to call the instance method
        /// IsSeasonalEventInProgress.
        /// </summary>
        private static SeasonalEventManager m_instance;
        /// <summary>
        /// Stays null until the download callback creates it, so lookups, Init and event selection
        /// all bail out until then.
        /// </summary>
        private static SeasonalEventDatabase m_seasonalEventDatabase;

        private static LannodexSaveService SaveService
        {
            get
            {
                // Read on every access rather than cached, so callers see whatever instance the
                // save service currently exposes.
                return LannodexSaveService.Instance;
            }
        }

        /// <summary>
        /// The name of the current cohort for seasonal events. This name should
        /// be in the SeasonalEventDatabase. This uses a GameConstant. The cohort
        /// name is set as a fallback.
        /// </summary>
        /// <value>The name of the current cohort.</value>
        public static string currentCohort {
            get {
                string cohort;
                // The game constant wins when present. Otherwise DefaultCohortName is returned and
                // an error is logged on every read of this property.
                if (GameConstants.TryGetString("SEASONAL_DATA_GROUP", out cohort)) {
                    return cohort;
                }
                LogIt.Error("SeasonalEventManager", "Unable to find cohort from GameConstants. Using CONTROL");
                return SeasonalEventManager.DefaultCohortName;
            }
        }

        /// <summary>
        /// Gets the specified seasonal event data based on the season and the player's 
        /// current cohort. If the cohort data cannot be found, the fallback data is returned.
        /// </summary>
        /// <returns>The seasonal event data.</returns>
        /// <param name="seasonalId">Seasonal identifier.</param>
        internal static SeasonalEventData GetSeasonalEventData(string seasonalId)
        {
            // Uses the cohort from game constants, not the cohort stored in the player's save.
            return GetSeasonalEventData(seasonalId, SeasonalEventManager.currentCohort);
        }

        /// <summary>
        /// Gets the seasonal event data for the specified seasonlID and cohort.
        /// </summary>
        /// <returns>The seasonal event data.</returns>
        /// <param name="seasonalId">Seasonal identifier.</param>
        /// <param name="cohort">Cohort. If unknown, use SeasonalEventManager.DefaultCohortName.</param>
        internal static SeasonalEventData GetSeasonalEventData(string seasonalId, string cohort)
        {
            // True until the download callback has built the database, so early callers get null
            // rather than an exception.
            if (m_seasonalEventDatabase == null) {
                LogIt.Warn("SeasonalEventManager", "Seasonal Event database is not found.");
                return null;
            }
            return m_seasonalEventDatabase.GetSeasonalEventInfo(seasonalId, cohort);
        }

        public static bool seasonalEventInProgress
        {
            get
            {
                // Needs fetched server time and a resolved event. The bounds are strict, so at
                // exactly parsedStartTime or parsedEndTime the event counts as not in progress.
                bool inProgress = ServerTime.isServerTimeFetched && ActiveSeasonalEvent.seasonalEventData != null;
                if (inProgress) {
                    DateTime currentTime = ServerTime.GetCurrentServerDateTime();
                    inProgress = currentTime > ActiveSeasonalEvent.seasonalEventData.parsedStartTime && currentTime < ActiveSeasonalEvent.seasonalEventData.parsedEndTime;
                }
                // Logging only; it does not affect the returned value.
                if (ActiveSeasonalEvent.seasonalEventData != null) { LogIt.Mukul("Is Seasonal Event " + ActiveSeasonalEvent.seasonalEventData.ID + "in progress :" + inProgress); }
                return inProgress;
            }
        }

        /// <summary>
        /// Whether or not the user has the requirements to complete seasonal event
        /// </summary>
        public static bool HasCompletedSeasonalEvent
        {
            get
            {
                ActiveSeasonalEvent activeSeasonalEvent = GetCurrentSeasonalEventState();
                if (activeSeasonalEvent != null) {
                    // Looks up the saved cohort directly, without the any-cohort fallback used in
                    // GetCurrentSeasonalEventState, so an event found only under another cohort
                    // yields false here.
                    SeasonalEventData seasonalEventData = SeasonalEventManager.GetSeasonalEventData(activeSeasonalEvent.seasonalEventId, activeSeasonalEvent.seasonCohort);

                    if (seasonalEventData == null) {
                        LogIt.Log("Seasonal event" + activeSeasonalEvent.seasonalEventId + " does not exist.");
                        return false;
                    }

                    // Reaching the target counts as complete. For example, progress 10 with amount
                    // 10 returns true, and progress 9 returns false.
                    if (activeSeasonalEvent.progress >= seasonalEventData.amount) {
                        return true;
                    }

                    return false;
                }
                LogIt.Log("Seasonal Event currently not set");
                return false;
            }
        }

        /// <summary>
        /// Whether or not seasonal event has updates.
        /// Either update is true or theres a seasonal event object being sent to the mystery button
        /// </summary>
        public static bool HasUpdates
        {
            get
            {
                // Besides building the state, this call refreshes
                // ActiveSeasonalEvent.seasonalEventData, which seasonalEventInProgress and the
                // amount check below read.
                ActiveSeasonalEvent activeSeasonalEvent = GetCurrentSeasonalEventState();
                if (activeSeasonalEvent != null) {

                    //current time has expired
                    if (!seasonalEventInProgress) {
                        // An expired or not-yet-started event counts as an update, as does missing
                        // server time.
                        return true;
                    }

                    // Player has completed the challenge
                    if (activeSeasonalEvent.progress >= ActiveSeasonalEvent.seasonalEventData.amount) {
                        // A finished challenge is reported as an update even if the player has
                        // already seen it.
                        return true;
                    }

                    // Player hasn't seen the seasonal event
                    if (!activeSeasonalEvent.playerHasSeen) {
                        return true;
                    }

                    return false;
                }
                LogIt.Log("Seasonal event currently not set");
                return false;
            }
        }

        public void Awake()
        {
            // Covers a component added some other way than CreateInstance; the last Awake wins.
            m_instance = this;
        }

        private void Start()
        {
            var priorityDownloadManager = PriorityDownloadManager.Instance;
            // The request is asynchronous; the database is only available once
            // HandleDownloadCallback runs.
            priorityDownloadManager.GetLocalPathAsync(new DownloadRequest(JSON_FILENAME, HandleDownloadCallback));
        }

        private void HandleDownloadCallback(CdnResult cdnResult)
        {
            // Each failure branch only logs, leaving the database null, so every dependent query
            // keeps returning null or false.
            if (cdnResult.Success) {
                if (!string.IsNullOrEmpty(cdnResult.LocalPath) && File.Exists(cdnResult.LocalPath)) {
                    try {
                        // The field is assigned before LoadFromJson. If parsing throws, the field
                        // still holds this new instance and the exception is only logged.
                        m_seasonalEventDatabase = ScriptableObject.CreateInstance<SeasonalEventDatabase>();
                        m_seasonalEventDatabase.LoadFromJson(cdnResult.LocalPath);
                    } catch (Exception e) {
                        LogIt.Error("SeasonalEventManager", e.Message);
                    }
                } else {
                    LogIt.Error("SeasonalEventManager", "The file does not exist on the path.");
                }
            } else {
                LogIt.Error(this, "Download failed. Error :" + cdnResult.Error);
            }
        }

        public static void Init()
        {
            // Called before the download finishes, Init is a no-op; it has to be called again
            // later for selection to happen.
            if (m_seasonalEventDatabase == null) {
                LogIt.Mukul("Seasonal event database is not updated yet.");
                return;
            }

            // A null state also results from a missing save service or an empty saved event id.
            // Only then is a new event searched for.
            ActiveSeasonalEvent currentState = GetCurrentSeasonalEventState();
            if (currentState == null) {
                LogIt.Log("SeasonalEventManager", "No current seasonal event found. Need to find if there is one.");
                CheckWhichSeasonalEventIsActive();
                LogIt.Log("SeasonalEventManager", "ActiveSeasonalEvent.seasonalEventData is " + ActiveSeasonalEvent.seasonalEventData);
            }
        }

        /// <summary>
        /// Try to construct active seasonal event from player savegame. May return null.
        /// </summary>
        /// <returns>The current seasonal event state.</returns>
        public static ActiveSeasonalEvent GetCurrentSeasonalEventState()
        {
            // Each caller treats null as "no active event", so a missing save or database reads
            // the same as none being set.
            if (SaveService == null || SaveService.playerData == null || m_seasonalEventDatabase == null) {
                LogIt.Warn("SeasonalEventManager", "Save service or playerData or m_seasonalEventDatabase not found");
                return null;
            }

            string playerActiveEvtId = SaveService.playerData.activeSeasonalEventId;
            if (string.IsNullOrEmpty(playerActiveEvtId)) {
                LogIt.Warn("SeasonalEventManager", "No active season id not found");
                return null;
            }

            // Cohort resolution order is the saved cohort name, then the legacy integer index
            // converted to a name, then DefaultCohortName.
            var cohortStr = SaveService.playerData.activeSeasonalEventCohortName;
            if (string.IsNullOrEmpty(cohortStr)) {
                cohortStr = ConvertOldCohortIndexToCohortString(SaveService.playerData.activeSeasonalEventCohort);
                if (string.IsNullOrEmpty(cohortStr)) {
                    cohortStr = SeasonalEventManager.DefaultCohortName;
                }
            }

            // The saved cohort is tried first, so a player keeps the event data of the cohort they
            // joined even if the game constant changes.
            var data = SeasonalEventManager.GetSeasonalEventData(playerActiveEvtId, cohortStr);

            if (data == null) {
                LogIt.Error("SeasonalEventManager", "Seasonal Event " + playerActiveEvtId + " not found in cohort " + SeasonalEventManager.currentCohort + ".");

                // Fallback search of every cohort for this event id. The result is keyed by cohort
                // name, which is why its keys are logged below.
                var events = m_seasonalEventDatabase.GetSeasonalEventsFromAnyCohort(playerActiveEvtId);
                if (events == null || events.Count <= 0) {
                    return null;
                }

                if (events.Count > 1) {
                    string keys = string.Empty;
                    foreach (var key in events.Keys) {
                        keys += "\n" + key;
                    }
                    LogIt.Error("SeasonalEventManager", "Fallback found " + events.Count + " eventsMatchingId. cohortKeys: " + keys);
                }

                // Prefers the CONTROL entry, otherwise takes the first match.
                data = SeasonalEventManager.PickDefaultOrZeroindex(events);
            }

            if (data == null) {
                LogIt.Error("SeasonalEventManager", "Seasonal Event playerActiveEventId " + playerActiveEvtId + " not found in cohort " + cohortStr + ".");
            }
            // Assigned even when null, which clears event data left by an earlier call.
            ActiveSeasonalEvent.seasonalEventData = data;

            // The returned state carries cohortStr, the resolved saved cohort, even when the data
            // came from another cohort through the fallback.
            return new ActiveSeasonalEvent(SaveService.playerData.activeSeasonalEventId,
                                           cohortStr,
                                           SaveService.playerData.activeSeasonalEventProgress,
                                           SaveService.playerData.activeSeasonalEventPlayerHasSeen,
                                           SaveService.playerData.activeSeasonalEventPaidToWin);
        }

        /// <summary>
        /// Returns the entry keyed DefaultCohortName if present, else the first entry met while
        /// enumerating. For example, keys {"A","CONTROL"} give the CONTROL data; with keys
        /// {"B","A"} it is whichever the dictionary yields first.
        /// </summary>
        private static SeasonalEventData PickDefaultOrZeroindex(Dictionary<string, SeasonalEventData> events)
        {
            if (events == null || events.Count <= 0) {
                return null;
            }

            SeasonalEventData firstData = null;
            foreach (var kvPair in events) {
                if (kvPair.Key == SeasonalEventManager.DefaultCohortName) {
                    return kvPair.Value;
                }

                if (firstData == null) {
                    // Keep going to find the default key.
                    firstData = kvPair.Value;
                }
            }

            return firstData;
        }

        /// <summary>
        /// Maps the legacy integer cohort stored in older saves to a cohort name. Index 1 and any
        /// unknown index, such as 7, both give DefaultCohortName, but the unknown one also logs an
        /// error.
        /// </summary>
        public static string ConvertOldCohortIndexToCohortString(int oldCohortIndex)
        {
            switch (oldCohortIndex) {
            case 4: return "C";
            case 3: return "B";
            case 2: return "A";
            case 1: return SeasonalEventManager.DefaultCohortName;
            case 0: return "ALL";
            }

            LogIt.Error("SeasonalEventManager", "oldCohortIndex " + oldCohortIndex + " is not recognized.");
            return SeasonalEventManager.DefaultCohortName;
        }

        /// <summary>
        /// Instance method because CheckWhichSeasonalEventIsActive calls it through m_instance.
        /// Defaults to the currently resolved event data.
        /// </summary>
        public bool IsSeasonalEventInProgress(SeasonalEventData data = null)
        {
            if (data == null) {
                data = ActiveSeasonalEvent.seasonalEventData;
            }

            // Level gate allowing two levels of slack. With highestLevelCompletedIndex 8 and
            // requiredLevel 11, 10 < 11 returns false; with requiredLevel 10 the time check runs.
            if (data != null && SaveService.playerData.highestLevelCompletedIndex + 2 < data.requiredLevel) {
                return false;
            }

            bool inProgress = ServerTime.isServerTimeFetched && data != null;
            if (inProgress) {
                DateTime currentTime = ServerTime.GetCurrentServerDateTime();
                // Same strict time window as seasonalEventInProgress, but on the given data.
                inProgress = currentTime > data.parsedStartTime && currentTime < data.parsedEndTime;
            }
            return inProgress;
        }

        /// <summary>
        /// Adds the id to the played list at most once; that list is what stops
        /// CheckWhichSeasonalEventIsActive from starting the event again. Then it copies the state
        /// into the save and saves, syncing only when shouldSync is true.
        /// </summary>
        public static void SetNewSeasonalEventData(ActiveSeasonalEvent active, bool shouldSync = false)
        {
            if (!SeasonalEventManager.SaveService.playerData.seasonalEventsPlayed.Contains(active.seasonalEventId))
            {
                SeasonalEventManager.SaveService.playerData.seasonalEventsPlayed.Add(active.seasonalEventId);
            }
            SeasonalEventManager.SaveService.playerData.activeSeasonalEventId = active.seasonalEventId;
            SeasonalEventManager.SaveService.playerData.activeSeasonalEventCohortName = active.seasonCohort;
            SeasonalEventManager.SaveService.playerData.activeSeasonalEventProgress = active.progress;
            SeasonalEventManager.SaveService.playerData.activeSeasonalEventPlayerHasSeen = active.playerHasSeen;
            SeasonalEventManager.SaveService.playerData.activeSeasonalEventPaidToWin = active.paidToWin;

            SeasonalEventManager.SaveService.Save(shouldSync);
        }

        /// <summary>
        /// Clears the active id, which makes GetCurrentSeasonalEventState return null. The played
        /// list is left intact, so a reset event is not picked again.
        /// </summary>
        public static void ResetSeasonalEventData()
        {
            SeasonalEventManager.SaveService.playerData.activeSeasonalEventId = string.Empty;
            SeasonalEventManager.SaveService.playerData.activeSeasonalEventCohort = 0;
            SeasonalEventManager.SaveService.playerData.activeSeasonalEventProgress = 0;
            SeasonalEventManager.SaveService.playerData.activeSeasonalEventSeenProgress = 0;
            SeasonalEventManager.SaveService.playerData.activeSeasonalEventPlayerHasSeen = false;
            SeasonalEventManager.SaveService.playerData.activeSeasonalEventPaidToWin = false;
            SeasonalEventManager.SaveService.Save(false);
        }

        public static void UpdateUserViewedProgress()
        {
            // Snapshot of progress the player has been shown; GetUserViewedProgress divides this,
            // not live progress.
            SaveService.playerData.activeSeasonalEventSeenProgress = SaveService.playerData.activeSeasonalEventProgress;
            SaveService.Save(false); //local only.
        }

        public static float GetUserViewedProgress()
        {
            // Called for its side effect of refreshing ActiveSeasonalEvent.seasonalEventData; the
            // returned state is not used.
            var currentlyActiveSeasonalEventData = GetCurrentSeasonalEventState();
            float numerator = 0;
            if (SaveService == null || SaveService.playerData == null) {
                LogIt.Error("SeasonalEventManager", "missing playerData");
            } else {
                numerator = SaveService.playerData.activeSeasonalEventSeenProgress;
            }

            float denominator = 0;
            if (ActiveSeasonalEvent.seasonalEventData == null) {
                LogIt.Error("SeasonalEventManager", "null season");
                return 0;
            }

            // For example, seen progress 3 with amount 12 returns 0.25.
            denominator = ActiveSeasonalEvent.seasonalEventData.amount;
            if (denominator == 0) {
                LogIt.Error("SeasonalEventManager", "divide by zero attempt");
                // When amount is 0, a nonzero numerator is divided by itself, giving 1, and a zero
                // numerator is divided by 1, giving 0.
                denominator = (numerator == 0) ? 1 : numerator;
            }

            return numerator / denominator;
        }

        /// <summary>
        /// With the new Epoch 2.0 movement, every cohort needs their own quest
        /// information and distinct end times.
        /// </summary>
        public static void CheckWhichSeasonalEventIsActive()
        {
            if (SaveService == null) {
                LogIt.Error("SeasonalEventManager", "Save service not found");
                return;
            }

            if (m_seasonalEventDatabase == null) {
                return;
            }

            // The database exists but has no cohorts parsed, so there is nothing to choose from.
            if (m_seasonalEventDatabase.cohorts.Count <= 0) {
                return; // Not Loaded yet.
            }

            // A saved event only has its data re-resolved; a new event is chosen only when no id
            // is saved.
            if (!string.IsNullOrEmpty(SaveService.playerData.activeSeasonalEventId)) {
                GetCurrentSeasonalEventState();
            } else {
                // Candidates come from the current game-constant cohort in database order, and the
                // first one that qualifies is taken.
                var events = m_seasonalEventDatabase.GetSeasonalEventsForCohort(SeasonalEventManager.currentCohort).ToArray();
                if (events != null && events.Length > 0) {
                    for (int i = 0; i < events.Length; i++) {
                        SeasonalEventData data = events[i];

                        // Returns rather than skipping, so one event with files still missing
                        // blocks every later candidate until a later call.
                        if (!HaveSeasonalEventFilesDownloaded(data)) {
                            LogIt.Mukul("Seasonal event files are not downloaded yet for seasonal event id:" + data.ID);
                            return;
                        }

                        if (SaveService.playerData.seasonalEventsPlayed.Contains(data.ID)) {
                            LogIt.Warn("Seasonal event: " + data.ID + " has already been played by the user");
                        } else {
                            // Checks both the level gate and the time window for this candidate.
                            if (m_instance.IsSeasonalEventInProgress(data)) {
                                // Set before saving so the analytics call and later queries see
                                // the new event's data.
                                ActiveSeasonalEvent.seasonalEventData = data;
                                ActiveSeasonalEvent challenge = new ActiveSeasonalEvent(data.ID, SeasonalEventManager.currentCohort);
                                //Set props ok, save the active seasonal event, and sync
                                SetNewSeasonalEventData(challenge, true);
                                // Stores the first ten characters of a new GUID string under a
                                // fixed PlayerPrefs key for each started event.
                                PlayerPrefs.SetString("SeasonalEventGUID", Guid.NewGuid().ToString().Substring(0, 10));
                                Sony.Analytics.LevelsChallenge_Event(QuestEffector.STARTED, challenge, string.Empty);
                                // Set after SetNewSeasonalEventData has already saved, so it
                                // reaches storage only on a later save.
                                SaveService.playerData.activeSeasonalEventPlayerStartTime = DateTime.UtcNow;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An empty file list counts as downloaded. Otherwise every file must have a non-null local
        /// path, and the first null one makes the result false.
        /// </summary>
        private static bool HaveSeasonalEventFilesDownloaded(SeasonalEventData seasonalEventData)
        {
            bool hasDownloaded = seasonalEventData.filesToDownload.Count == 0;
            for (int j = 0; j < seasonalEventData.filesToDownload.Count; j++) {
                string file = seasonalEventData.filesToDownload[j];
                var contentDownloadManager = DownloadManager.Instance;
                string filePath = contentDownloadManager.GetLocalPath(file);
                if (filePath == null) {
                    hasDownloaded = false;
                    break;
                } else {
                    hasDownloaded = true;
                }
            }
            return hasDownloaded;
        }

        public static RewardData GetReward()
        {
            // Also refreshes ActiveSeasonalEvent.seasonalEventData, which the reward id below is
            // read from.
            var currSeasonalEvt = GetCurrentSeasonalEventState();
            if (currSeasonalEvt == null) {
                LogIt.Error("SeasonalEventManager", "Why are we trying to GetReward() from a null current seasonal event?");
                return null;
            }

            if (SaveService == null || SaveService.playerData == null) {
                LogIt.Error("SeasonalEventManager", "Cannot GetReward() without playerData");
                return null;
            }

            if (ActiveSeasonalEvent.seasonalEventData == null || ActiveSeasonalEvent.seasonalEventData.rewardDataId == null) {
                LogIt.Error("SeasonalEventManager", "Cannot find reward tiers for quest");
                return null;
            }

            // The reward is looked up by the event's rewardDataId through RewardSystem.
            return RewardSystem.GetRewardDataBasedOnId(ActiveSeasonalEvent.seasonalEventData.rewardDataId);

        }

        /// <summary>
        /// True only when a saved event resolves to data and its progress has reached the amount.
        /// The id check guards against a state built before a reset.
        /// </summary>
        public static bool ShouldRewardPlayerIfSeasonalEventComplete()
        {
            var currSeasonalEvt = GetCurrentSeasonalEventState();
            if (currSeasonalEvt != null
                && ActiveSeasonalEvent.seasonalEventData != null
                && currSeasonalEvt.progress >= ActiveSeasonalEvent.seasonalEventData.amount
                && !string.IsNullOrEmpty(SaveService.playerData.activeSeasonalEventId)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unity runs this automatically at startup, so no scene needs to contain the manager;
        /// DontDestroyOnLoad keeps it, and its download, alive across scene loads.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static void CreateInstance()
        {
            GameObject go = new GameObject("SeasonalEventManager");
            m_instance = go.AddComponent<SeasonalEventManager>();
            GameObject.DontDestroyOnLoad(go);
        }
    }
}
