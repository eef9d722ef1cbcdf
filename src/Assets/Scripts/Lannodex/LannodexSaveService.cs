/*
 * Keeps one save service alive for the whole session and reconciles the player's local save with a
 * copy held on a remote server. A prefab is loaded from Resources after the first scene loads,
 * instantiated and kept across scene changes. Save repairs playerData and hands it to the base
 * class. When asked to sync, it also starts a coroutine that picks an id, loads the remote record,
 * merges it field by field with the local one, writes the result back and folds it into
 * playerData. Only one sync runs at a time: isSyncingPlayerData guards the coroutine, and each
 * yield break and the normal end clear it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Utilities;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.MultiData;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Specialises BaseSaveService for LannodexPlayerData. playerData and SetUser, used throughout,
    /// are not declared here and come from the base class.
    /// </summary>
    public class LannodexSaveService : BaseSaveService<LannodexPlayerData>
    {
        /// <summary>
        /// Assigned on the prefab. MergePlayerData reads it to find the current mission, whose
        /// unlocked NPC becomes the one still to be awarded, so any merge needs it set.
        /// </summary>
        [SerializeField] private MissionDatabase m_missionDatabase;

        /// <summary>
        /// Cached scene lookup. It is read only through the Dynamo property, which refills it when
        /// it is empty or destroyed.
        /// </summary>
        private global::LannodexDynamoDB m_dynamo;
        private bool m_isSavingRemotely;

        /// <summary>
        /// Runs after Unity has loaded the first scene, so Instance exists before gameplay code
        /// asks for it. If Instance is already set, it logs an error but carries on.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void CreateInstance()
        {
            if (Instance != null)
            {
                LogIt.Error("MbIapServiceInitializer", "CreateInstance is running twice!");
            }

            // The prefab must sit in a Resources folder under this exact name. Without it, nothing
            // is instantiated and Instance keeps its previous value.
            var prefab = Resources.Load<LannodexSaveService>("LannodexSaveService");
            if (prefab == null)
            {
                LogIt.Error("LannodexSaveService", "null prefab");
                return;
            }

            Instance = Instantiate(prefab);
            if (Instance == null)
            {
                LogIt.Error("LannodexSaveService", "null Instance");
                return;
            }

            // Keeps the object, and the sync coroutines it runs, alive across scene loads.
            DontDestroyOnLoad(Instance.gameObject);
            LogIt.Log("LannodexSaveService", "LannodexSaveService Instance created.");
        }

        /// <summary>
        /// Assigned only by CreateInstance.
        /// </summary>
        public static LannodexSaveService Instance { get; private set; }

        /// <summary>
        /// Searches the scene again when the cache is empty or its object has been destroyed.
        /// Unity's overloaded null check treats a destroyed object as null, so a replaced database
        /// object is picked up. It can still return null after logging; the load and save
        /// yieldables then receive that null.
        /// </summary>
        private global::LannodexDynamoDB Dynamo
        {
            get
            {
                if (m_dynamo == null || m_dynamo.gameObject == null)
                {
                    m_dynamo = FindObjectOfType<global::LannodexDynamoDB>();
                    if (m_dynamo == null)
                    {
                        LogIt.Error(this, "null m_dynamo");
                    }
                }

                return m_dynamo;
            }
        }

        /// <summary>
        /// Static, so it outlives any instance. It is set to true only at the end of a successful
        /// sync and is never cleared in this class.
        /// </summary>
        public static bool cloudSyncSuccessful { get; set; }

        /// <summary>
        /// True while SyncPlayerDataCoroutine runs. SyncPlayerData refuses to start a second run
        /// while it is set.
        /// </summary>
        public bool isSyncingPlayerData { get; private set; }

        /// <summary>
        /// Builds a fresh default save. MergePlayerData starts from this object too, so any field
        /// the merge does not assign, including playerId and facebookId, keeps these defaults.
        /// </summary>
        public override LannodexPlayerData GetNewSave()
        {
            var initialPlacematPlayerData = new PlacematPlayerData
            {
                npcs = new[]
                {
                    new NpcPlacematData
                    {
                        // uniqueNpcId equals npcId here. MergePlacematPositions keys NPCs by
                        // uniqueNpcId and falls back to npcId only when it is empty.
                        location = "villageLocation",
                        npcId = "PapaMivilin",
                        tilePosition =
                            new int2(25, 13),
                        uniqueNpcId = "PapaMivilin"
                    }
                }
            };
            // highestLevelCompletedIndex -1 means no level is completed yet. Validate and the
            // merge compare against this value, and the merge takes the larger index from either
            // side.
            var gameData = new LannodexPlayerData
            {
                hearts = 5,
                timeOfInstall = DateTimeOffset.Now,
                highestLevelCompletedIndex = -1,
                missionNpcNotYetAwarded = string.Empty,
                placematPositions = initialPlacematPlayerData
            };
            return gameData;
        }

        /// <summary>
        /// Replaces the in-memory save with a new default. It does not call Save, so persisting the
        /// reset is left to a later Save.
        /// </summary>
        public void ClearLocalPlayerData()
        {
            playerData = GetNewSave();
        }

        /// <summary>
        /// SetUser runs before the ids change. A player with no playerId yet takes the facebookId
        /// as playerId. An existing playerId, such as a device id from an earlier guest sync, is
        /// kept. The next sync then sees the two ids differ, loads by facebookId and overwrites the
        /// old guest record.
        /// </summary>
        public void SetFacebookUser(string facebookId)
        {
            SetUser(facebookId);

            playerData.facebookId = facebookId;
            if (string.IsNullOrEmpty(playerData.playerId))
            {
                playerData.playerId = facebookId;
            }
        }

        /// <summary>
        /// Validation runs first, so NaN positions are reset before the base class stores the data.
        /// With shouldSync, the sync starts as a coroutine after the local save and finishes over
        /// later frames.
        /// </summary>
        public override void Save(bool shouldSync = false)
        {
            Validate(playerData);

            base.Save(shouldSync);

            if (shouldSync)
            {
                SyncPlayerData((isSuccessful) =>
                {
                    if (!isSuccessful)
                    {
                        return;
                    }

                });
            }
        }


        /// <summary>
        /// Repairs the data in place rather than rejecting it. On null it only logs and returns. It
        /// logs when a player with a completed level has no NPC positions, and it resets any NPC
        /// tile position with a NaN coordinate to (0, 0).
        /// </summary>
        public static void Validate(LannodexPlayerData playerData)
        {
            if (playerData == null)
            {
                LogIt.Error("LannodexSaveService", "Why are we validating a null playerData?");
                return;
            }

            //playerData validation is done here
            if (playerData.placematPositions.npcs == null || playerData.placematPositions.npcs.Length <= 0)
            {
                // Only players with at least one completed level trigger the error. A save with
                // index -1 and no NPCs passes without a log.
                if (playerData.highestLevelCompletedIndex >= 0)
                {
                    LogIt.Error("LannodexSaveService", "Received playerData without any npcs positions.");
                }
            }
            else
            {
                var numberOfNPCsWithCoinBags = 0;
                for (var i = 0; i < playerData.placematPositions.npcs.Length; i++)
                {
                    var matPosition = playerData.placematPositions.npcs[i].tilePosition;
                    if (float.IsNaN(matPosition.x) || float.IsNaN(matPosition.y))
                    {
                        LogIt.Error("LannodexSaveService",
                            "matPosition is " + matPosition + " so resetting to Vector2.zero");
                        playerData.placematPositions.npcs[i].tilePosition = new int2(0);
                    }

                    if (playerData.placematPositions.npcs[i].HasCoinBag == true)
                    {
                        numberOfNPCsWithCoinBags++;
                    }
                }
            }
        }

        /// <summary>
        /// Starts the coroutine unless one is already running. In that case the callback gets false
        /// at once and nothing is queued. The callback is optional, and it gets true only after the
        /// remote save succeeded and playerData was updated.
        /// </summary>
        public void SyncPlayerData(Action<bool> callback = null)
        {
            if (!isSyncingPlayerData)
            {
                StartCoroutine(SyncPlayerDataCoroutine(callback));
            }
            else
            {
                callback?.Invoke(false);
            }
        }

        /// <summary>
        /// Order of steps: choose the id, load the remote record, merge, settle the final ids, save
        /// the merge remotely, overwrite an old guest record after a login, then merge again into
        /// playerData. A failure reports false before playerData is replaced. The first id branch
        /// may already have stored the device id as playerId by then.
        /// </summary>
        private IEnumerator SyncPlayerDataCoroutine(Action<bool> callback = null)
        {
            isSyncingPlayerData = true;

            LogIt.Log(this, "SyncPlayerDataCoroutine is starting. syncing " + playerData.playerId);

            string idToQuery;
            bool isFacebookId;
            // Id choice. With no playerId, the device id is queried and also stored as playerId.
            // With a playerId but no facebookId, the playerId is queried as a non-facebook key.
            // With a facebookId set, it is queried as a facebook key, whether or not it matches
            // playerId.
            if (string.IsNullOrEmpty(playerData.playerId))
            {
                playerData.playerId = SystemInfo.deviceUniqueIdentifier;
                idToQuery = SystemInfo.deviceUniqueIdentifier;
                isFacebookId = false;
            }
            else if (string.IsNullOrEmpty(playerData.facebookId) && !string.IsNullOrEmpty(playerData.playerId))
            {
                idToQuery = playerData.playerId;
                isFacebookId = false;
            }
            else if (!string.IsNullOrEmpty(playerData.facebookId) && playerData.playerId != playerData.facebookId)
            {
                idToQuery = playerData.facebookId;
                isFacebookId = true;
            }
            else if (!string.IsNullOrEmpty(playerData.facebookId) && playerData.facebookId == playerData.playerId)
            {
                idToQuery = playerData.facebookId;
                isFacebookId = true;
            }
            else
            {
                isSyncingPlayerData = false;
                callback?.Invoke(false);
                yield break;
            }


            // Captured after the id choice, so for a first-time guest it is already the device id.
            // Later it names the guest record to overwrite and serves as the fallback playerId.
            var originalPlayerId = playerData.playerId;

            LogIt.Mukul("Loading ID: " + idToQuery + " isFacebookId: " + isFacebookId);
            var getPlayerDataFromServerAsync = new LoadPlayerYieldable(Dynamo, idToQuery, isFacebookId);
            yield return getPlayerDataFromServerAsync;

            // A not-found result still continues, because the player simply has no remote record
            // and the local data gets saved. Any other failure aborts before anything is written.
            if (!getPlayerDataFromServerAsync.isSuccessful && !getPlayerDataFromServerAsync.notFound)
            {
                isSyncingPlayerData = false;
                callback?.Invoke(false);
                yield break;
            }

            // try to merge player's saved progress
            var remotePlayerData = getPlayerDataFromServerAsync.playerData;
            // When nothing was found remotely, mergedPlayerData is the same object as playerData.
            // The id edits that follow then change playerData directly.
            var mergedPlayerData = remotePlayerData != null ? MergePlayerData(playerData, remotePlayerData) : playerData;
            LogIt.Log(this, "mergedPlayerData.playerId: " + mergedPlayerData.playerId);

            // The local facebookId wins, then the remote one. The final playerId is that
            // facebookId, or the device id when neither side has one. Example: local playerId D
            // with facebookId F gives merged playerId F.
            string facebookId = null;
            if (!string.IsNullOrEmpty(playerData.facebookId))
            {
                facebookId = playerData.facebookId;
            }
            else if (remotePlayerData != null && !string.IsNullOrEmpty(remotePlayerData.facebookId))
            {
                facebookId = remotePlayerData.facebookId;
            }

            mergedPlayerData.facebookId = facebookId;
            mergedPlayerData.playerId =
                string.IsNullOrEmpty(facebookId) ? SystemInfo.deviceUniqueIdentifier : facebookId;

            // The merged record is written under the playerId just chosen, which may differ from
            // the id that was queried.
            var savePlayerDataToServerAsync = new SavePlayerYieldable(Dynamo, mergedPlayerData);
            // Captured before yielding. If the merged object's playerId is changed elsewhere while
            // the save is in flight, the sync counts as failed even when the write itself
            // succeeded.
            var playerIdBeforeYield = mergedPlayerData.playerId;
            yield return savePlayerDataToServerAsync;

            if (!savePlayerDataToServerAsync.isSuccessful ||
                !string.IsNullOrEmpty(playerIdBeforeYield) && mergedPlayerData.playerId != playerIdBeforeYield)
            {
                isSyncingPlayerData = false;
                callback?.Invoke(false);
                yield break;
            }

            //Here we cleanup the guest data that was saved using a device unique id if the player has logged in
            if (!string.IsNullOrEmpty(originalPlayerId) && !string.IsNullOrEmpty(mergedPlayerData.facebookId) &&
                mergedPlayerData.facebookId == mergedPlayerData.playerId &&
                mergedPlayerData.facebookId != originalPlayerId)
            {
                // Fires only when the saved record is keyed by facebookId and the sync began under
                // another id. Example: originalPlayerId D and merged ids F mean the record under D
                // is overwritten with a default save. The call is not awaited and its outcome is
                // not checked.
                LogIt.Warn("Deleting Save Data of playerId: " + originalPlayerId);
                ClearPlayerDataInServer(originalPlayerId);
            }

            // Update player Id accordingly after saving remotely
            playerData = MergePlayerData(playerData, mergedPlayerData);
            // The second merge folds in local changes made while the coroutine waited.
            // MergePlayerData never copies ids, so they are set here. An empty playerId falls back
            // to the id the sync started with.
            playerData.playerId = mergedPlayerData.playerId;
            playerData.facebookId = mergedPlayerData.facebookId;
            if (string.IsNullOrEmpty(playerData.playerId))
            {
                playerData.playerId = originalPlayerId;
            }
            
            isSyncingPlayerData = false;
            // Reached only after both the remote save and the local update have succeeded.
            cloudSyncSuccessful = true;
            callback?.Invoke(true);
        }

        /// <summary>
        /// Returns a new object built from GetNewSave, leaving ids to the caller. Flags are ORed,
        /// so anything earned or seen on either side stays. Levels and counters mostly take the
        /// maximum. Progress-tied fields follow the side with the higher
        /// highestLevelCompletedIndex, with ties going to remote. Timed state follows the newer
        /// timestamp. String lists are unioned, local entries first. Event data is combined only
        /// when both sides are in the same event; otherwise local wins. Both inputs must be
        /// non-null.
        /// </summary>
        private LannodexPlayerData MergePlayerData(LannodexPlayerData localData, LannodexPlayerData remoteData)
        {
            var mergedData = GetNewSave();
            mergedData.isTester = localData.isTester || remoteData.isTester;

            mergedData.placematPositions = MergePlacematPositions(localData.placematPositions,
                remoteData.placematPositions);

            mergedData.earnedFacebookIncent = remoteData.earnedFacebookIncent || localData.earnedFacebookIncent;


            // Example: local 12 and remote 9 give 12. The progress-tied fields below then come
            // from local, because 12 > 9. At 9 and 9 they would come from remote.
            mergedData.highestLevelCompletedIndex =
                Mathf.Max(localData.highestLevelCompletedIndex, remoteData.highestLevelCompletedIndex);


            mergedData.discontinuedBoostersCreditGiven = localData.discontinuedBoostersCreditGiven ||
                                                         remoteData.discontinuedBoostersCreditGiven;

            mergedData.shopFTUEPopupShown = localData.shopFTUEPopupShown || remoteData.shopFTUEPopupShown;

            mergedData.mivilinLilyUnlocked = localData.mivilinLilyUnlocked || remoteData.mivilinLilyUnlocked;
            mergedData.papaQuestFtueSeen = localData.papaQuestFtueSeen || remoteData.papaQuestFtueSeen;


            mergedData.usedFreebeeSecondChance = localData.usedFreebeeSecondChance || remoteData.usedFreebeeSecondChance;

            mergedData.seenFTUESecondChance = localData.seenFTUESecondChance || remoteData.seenFTUESecondChance;

            mergedData.UnlockedInfinityMode = localData.UnlockedInfinityMode || remoteData.UnlockedInfinityMode;

            mergedData.papaQuestFirstQuestPlayed = localData.papaQuestFirstQuestPlayed | remoteData.papaQuestFirstQuestPlayed;


            mergedData.lastLevelCompleted = Mathf.Max(localData.lastLevelCompleted, remoteData.lastLevelCompleted);
            mergedData.currentLevelAttempts = localData.highestLevelCompletedIndex <= remoteData.highestLevelCompletedIndex
                ? remoteData.currentLevelAttempts
                : localData.currentLevelAttempts;

            mergedData.currentMissionId = localData.highestLevelCompletedIndex <= remoteData.highestLevelCompletedIndex
                ? remoteData.currentMissionId
                : localData.currentMissionId;
            mergedData.missionProgress = localData.highestLevelCompletedIndex <= remoteData.highestLevelCompletedIndex
                ? remoteData.missionProgress
                : localData.missionProgress;
            mergedData.recentHeartsRecieved = localData.highestLevelCompletedIndex <= remoteData.highestLevelCompletedIndex
                ? remoteData.recentHeartsRecieved
                : localData.recentHeartsRecieved;

            // Hearts, extra hearts and the replenish start time move together from the side whose
            // timer started later, so the count matches its timer. On equal times local is used.
            if (remoteData.heartReplenishStartTime > localData.heartReplenishStartTime)
            {
                mergedData.hearts = remoteData.hearts;
                mergedData.extraHearts = remoteData.extraHearts;
                mergedData.heartReplenishStartTime = remoteData.heartReplenishStartTime;
            }
            else
            {
                mergedData.hearts = localData.hearts;
                mergedData.extraHearts = localData.extraHearts;
                mergedData.heartReplenishStartTime = localData.heartReplenishStartTime;
            }

            // Keeps the later end time, so the booster lasts until the latest expiry recorded on
            // either side.
            mergedData.unlimitedHeartsBoosterEndTime = localData.unlimitedHeartsBoosterEndTime >
                                                       remoteData.unlimitedHeartsBoosterEndTime
                ? localData.unlimitedHeartsBoosterEndTime
                : remoteData.unlimitedHeartsBoosterEndTime;

            // The streak and its last award time are each maximised on their own. The result can
            // pair a streak from one side with a time from the other.
            mergedData.dailyGiftStreak = localData.dailyGiftStreak > remoteData.dailyGiftStreak
                ? localData.dailyGiftStreak
                : remoteData.dailyGiftStreak;
            mergedData.dailyGiftLastTimeAwarded = localData.dailyGiftLastTimeAwarded >
                                                  remoteData.dailyGiftLastTimeAwarded
                ? localData.dailyGiftLastTimeAwarded
                : remoteData.dailyGiftLastTimeAwarded;

            // Union by key. A key present in both keeps the local amount, and the remote amount
            // for it is dropped. Both dictionaries are read without a null check, unlike the lists
            // below.
            var mergedTransactions = new Dictionary<string, int>();
            foreach (var kvPair in localData.coinTransactions)
            {
                if (!mergedTransactions.ContainsKey(kvPair.Key))
                {
                    mergedTransactions.Add(kvPair.Key, kvPair.Value);
                }
            }

            foreach (var kvPair in remoteData.coinTransactions)
            {
                if (!mergedTransactions.ContainsKey(kvPair.Key))
                {
                    mergedTransactions.Add(kvPair.Key, kvPair.Value);
                }
            }

            mergedData.coinTransactions = mergedTransactions;

            mergedData.smurfetteFtueLevelPlayed =
                localData.smurfetteFtueLevelPlayed || remoteData.smurfetteFtueLevelPlayed;

            // Only local values are carried for these two fields; remote values for them are not
            // read. When local is empty, the pending NPC is filled from the mission database
            // below.
            if (!string.IsNullOrEmpty(localData.missionNpcNotYetAwarded))
            {
                mergedData.missionNpcNotYetAwarded = localData.missionNpcNotYetAwarded;
            }

            if (!string.IsNullOrEmpty(localData.MissionNpcDialogNotYetSpoken))
            {
                mergedData.MissionNpcDialogNotYetSpoken = localData.MissionNpcDialogNotYetSpoken;
            }

            // Picks the mission for the merged level, or a fixed mission id while
            // smurfetteFtueLevelPlayed is false. Its unlocksMivilinId becomes the NPC still to be
            // awarded, unless local data already named one.
            var currentMission =
                m_missionDatabase.GetMissionInfoBasedOnPlayerLevel(mergedData.highestLevelCompletedIndex);
            if (mergedData.smurfetteFtueLevelPlayed == false)
            {
                currentMission = m_missionDatabase.GetMissionInfo("FindSmurfette");
            }

            if (currentMission != null && string.IsNullOrEmpty(mergedData.missionNpcNotYetAwarded))
            {
                mergedData.missionNpcNotYetAwarded = currentMission.unlocksMivilinId;
            }

            // The whole inventory comes from the side with the newer update stamp (local on a tie)
            // rather than being summed. The stamp becomes the larger of the two.
            mergedData.boosterInventoryUpdatedOn = Mathf.Max(localData.boosterInventoryUpdatedOn,
                remoteData.boosterInventoryUpdatedOn);
            mergedData.boosterInventory = remoteData.boosterInventoryUpdatedOn <= localData.boosterInventoryUpdatedOn
                ? localData.boosterInventory
                : remoteData.boosterInventory;

            mergedData.totalBoostersUsed = localData.totalBoostersUsed <= remoteData.totalBoostersUsed
                ? remoteData.totalBoostersUsed
                : localData.totalBoostersUsed;

            // Local entries are copied as they are, duplicates included. Remote entries are added
            // only if not already present.
            mergedData.completedFtues = new List<string>();
            if (localData.completedFtues != null)
                mergedData.completedFtues.AddRange(localData.completedFtues);
            if (remoteData.completedFtues != null)
                foreach (var ftue in remoteData.completedFtues)
                    if (!mergedData.completedFtues.Contains(ftue))
                        mergedData.completedFtues.Add(ftue);

            AddLocalSwrveID(mergedData);


            // The earliest install time wins.
            mergedData.timeOfInstall = remoteData.timeOfInstall < localData.timeOfInstall
                ? remoteData.timeOfInstall
                : localData.timeOfInstall;

            // rvViewsToday follows the side with the later rvLastViewTime, so the count and its
            // time come from the same save. On equal times local is used.
            mergedData.rvLastViewTime = remoteData.rvLastViewTime > localData.rvLastViewTime
                ? remoteData.rvLastViewTime
                : localData.rvLastViewTime;
            mergedData.rvViewsToday = remoteData.rvLastViewTime > localData.rvLastViewTime
                ? remoteData.rvViewsToday
                : localData.rvViewsToday;

            mergedData.rvLastViewTimeCollection = localData.rvLastViewTimeCollection;
            if (remoteData.rvLastViewTimeCollection > localData.rvLastViewTimeCollection)
                mergedData.rvLastViewTimeCollection = remoteData.rvLastViewTimeCollection;

            mergedData.swrveIds = new List<string>();
            if (localData.swrveIds != null)
                mergedData.swrveIds.AddRange(localData.swrveIds);
            if (remoteData.swrveIds != null)
                foreach (var swrveId in remoteData.swrveIds)
                    if (!mergedData.swrveIds.Contains(swrveId))
                        mergedData.swrveIds.Add(swrveId);
            // Adds this device's id after the union, so the merged list includes it.
            AddLocalSwrveID(mergedData);

            // Entries are matched by the string form of their date. A remote entry with no local
            // entry of the same date is appended. The append goes into localData's own list, which
            // then becomes the merged list, so both saves hold the same list object. Both lists
            // are read without a null check.
            var localList = localData.iapPurchaseHistory;
            var remoteList = remoteData.iapPurchaseHistory;
            for (var i = 0; i < remoteList.Count; i++)
            {
                var localVersion = localList.Find(t => t.date.ToString() == remoteList[i].date.ToString());
                if (localVersion == null)
                {
                    localList.Add(remoteList[i]);
                }
            }

            mergedData.iapPurchaseHistory = localList;

            // The played list follows the side with the higher highestInfinityLevelCompleted,
            // using remote on a tie.
            mergedData.infinityLevelsPlayed = localData.highestInfinityLevelCompleted <= remoteData.highestInfinityLevelCompleted
                ? remoteData.infinityLevelsPlayed
                : localData.infinityLevelsPlayed;

            mergedData.oneTimeRewardsCollected = new List<string>();
            if (localData.oneTimeRewardsCollected != null)
                mergedData.oneTimeRewardsCollected.AddRange(localData.oneTimeRewardsCollected);
            if (remoteData.oneTimeRewardsCollected != null)
                foreach (var reward in remoteData.oneTimeRewardsCollected)
                    if (!mergedData.oneTimeRewardsCollected.Contains(reward))
                        mergedData.oneTimeRewardsCollected.Add(reward);

            mergedData.unlockedNPCs = new List<string>();
            if (localData.unlockedNPCs != null)
                mergedData.unlockedNPCs.AddRangeDistinct(localData.unlockedNPCs);
            if (remoteData.unlockedNPCs != null)
                foreach (var npc in remoteData.unlockedNPCs)
                    mergedData.unlockedNPCs.AddDistinct(npc);

            // Actively participating in a challenge looked at global player data, if the IDs are same, merge everything

            if (localData.activeChallengeId == remoteData.activeChallengeId)
            {
                mergedData.challengeProgress = Mathf.Max(localData.challengeProgress, remoteData.challengeProgress);
                mergedData.challengeRewardCollected =
                    localData.challengeRewardCollected || remoteData.challengeRewardCollected;
            }
            else
            {
                // Different challenge ids mean the remote progress belongs to another challenge,
                // so the local values stand.
                mergedData.challengeProgress = localData.challengeProgress;
                mergedData.challengeRewardCollected = localData.challengeRewardCollected;
            }

            // Crowns are maximised whatever challenge each side has active.
            mergedData.challengeCrownsAcquired =
                Mathf.Max(localData.challengeCrownsAcquired, remoteData.challengeCrownsAcquired);

            // Local decides which seasonal event is active. Remote progress counts only for that
            // same event. Example: both on the same event with progress 3 and 5 give 5, and the
            // start time is the earlier of the two.
            mergedData.activeSeasonalEventId = localData.activeSeasonalEventId;
            mergedData.activeSeasonalEventCohort = localData.activeSeasonalEventCohort;
            mergedData.activeSeasonalEventCohortName = localData.activeSeasonalEventCohortName;

            if (localData.activeSeasonalEventId == remoteData.activeSeasonalEventId)
            {
                mergedData.activeSeasonalEventProgress = Mathf.Max(localData.activeSeasonalEventProgress,
                    remoteData.activeSeasonalEventProgress);
                mergedData.activeSeasonalEventSeenProgress = Mathf.Max(localData.activeSeasonalEventSeenProgress,
                    remoteData.activeSeasonalEventSeenProgress);

                mergedData.activeSeasonalEventPlayerHasSeen = localData.activeSeasonalEventPlayerHasSeen ||
                                                              remoteData.activeSeasonalEventPlayerHasSeen;
                mergedData.activeSeasonalEventPaidToWin =
                    localData.activeSeasonalEventPaidToWin || remoteData.activeSeasonalEventPaidToWin;
                mergedData.activeSeasonalEventPlayerStartTime =
                    localData.activeSeasonalEventPlayerStartTime < remoteData.activeSeasonalEventPlayerStartTime
                        ? localData.activeSeasonalEventPlayerStartTime
                        : remoteData.activeSeasonalEventPlayerStartTime;
            }
            else
            {
                mergedData.activeSeasonalEventProgress = localData.activeSeasonalEventProgress;
                mergedData.activeSeasonalEventSeenProgress = localData.activeSeasonalEventSeenProgress;
                mergedData.activeSeasonalEventPlayerHasSeen = localData.activeSeasonalEventPlayerHasSeen;
                mergedData.activeSeasonalEventPaidToWin = localData.activeSeasonalEventPaidToWin;
                mergedData.activeSeasonalEventPlayerStartTime = localData.activeSeasonalEventPlayerStartTime;
            }

            mergedData.seasonalEventsPlayed = new List<string>();
            if (localData.seasonalEventsPlayed != null)
                mergedData.seasonalEventsPlayed.AddRange(localData.seasonalEventsPlayed);
            if (remoteData.seasonalEventsPlayed != null)
                foreach (var eventId in remoteData.seasonalEventsPlayed)
                    if (!mergedData.seasonalEventsPlayed.Contains(eventId))
                        mergedData.seasonalEventsPlayed.Add(eventId);

            // Taken from the running device's localization setting, not from either save.
            mergedData.playerLanguage = Localization.GetLanguage();

            // For the same minimap event, progress and last outcome come together from the side
            // with the later outcome date, using remote on a tie. The shown and given flags are
            // ORed.
            if (localData.activeMinimapEventId == remoteData.activeMinimapEventId)
            {
                if (localData.activeMinimapLastLevelOutcomeDate > remoteData.activeMinimapLastLevelOutcomeDate)
                {
                    mergedData.activeMinimapEventProgress = localData.activeMinimapEventProgress;
                    mergedData.activeMinimapEventLastLevelOutcome = localData.activeMinimapEventLastLevelOutcome;
                }
                else
                {
                    mergedData.activeMinimapEventProgress = remoteData.activeMinimapEventProgress;
                    mergedData.activeMinimapEventLastLevelOutcome = remoteData.activeMinimapEventLastLevelOutcome;
                }

                mergedData.activeMinimapEventFTUEPopupShown =
                    localData.activeMinimapEventFTUEPopupShown || remoteData.activeMinimapEventFTUEPopupShown;
                mergedData.activeMinimapEventIntroAnimShown =
                    localData.activeMinimapEventIntroAnimShown || remoteData.activeMinimapEventIntroAnimShown;
                mergedData.activeMinimapEventTimeOutPopupShown =
                    localData.activeMinimapEventTimeOutPopupShown || remoteData.activeMinimapEventTimeOutPopupShown;
                mergedData.activeMinimapEventRewardsGiven =
                    localData.activeMinimapEventRewardsGiven || remoteData.activeMinimapEventRewardsGiven;
            }
            else
            {
                mergedData.activeMinimapEventProgress = localData.activeMinimapEventProgress;
                mergedData.activeMinimapEventIntroAnimShown = localData.activeMinimapEventIntroAnimShown;
                mergedData.activeMinimapEventFTUEPopupShown = localData.activeMinimapEventFTUEPopupShown;
                mergedData.activeMinimapEventTimeOutPopupShown = localData.activeMinimapEventTimeOutPopupShown;
                mergedData.activeMinimapEventLastLevelOutcome = localData.activeMinimapEventLastLevelOutcome;
                mergedData.activeMinimapEventRewardsGiven = localData.activeMinimapEventRewardsGiven;
                mergedData.activeMinimapEventStartTime = localData.activeMinimapEventStartTime;
            }

            // The active minimap and challenge ids always come from local.
            mergedData.activeMinimapEventId = localData.activeMinimapEventId;
            mergedData.activeChallengeId = localData.activeChallengeId;
            // Whichever branch ran, the start time ends up as the earlier of the two sides, even
            // when the event ids differ.
            mergedData.activeMinimapEventStartTime = localData.activeMinimapEventStartTime < remoteData.activeMinimapEventStartTime
                ? localData.activeMinimapEventStartTime
                : remoteData.activeMinimapEventStartTime;

            mergedData.minimapEventsPlayed = new List<string>();
            if (localData.minimapEventsPlayed != null)
                mergedData.minimapEventsPlayed.AddRange(localData.minimapEventsPlayed);
            if (remoteData.minimapEventsPlayed != null)
                foreach (var eventId in remoteData.minimapEventsPlayed)
                    if (!mergedData.minimapEventsPlayed.Contains(eventId))
                        mergedData.minimapEventsPlayed.Add(eventId);

            // Local decides the active quest. For a matching id: the later expiration, higher
            // progress, seen progress and extension count win; flags are ORed; a non-empty local
            // planned reward beats remote. Otherwise every quest field is copied from local.
            mergedData.activePapaQuestId = localData.activePapaQuestId;
            if (mergedData.activePapaQuestId == remoteData.activePapaQuestId)
            {
                mergedData.activePapaQuestExpiration =
                    localData.activePapaQuestExpiration > remoteData.activePapaQuestExpiration
                        ? localData.activePapaQuestExpiration
                        : remoteData.activePapaQuestExpiration;
                mergedData.activePapaQuestProgress = Mathf.Max(localData.activePapaQuestProgress,
                    remoteData.activePapaQuestProgress);
                mergedData.activePapaQuestSeenProgress = Mathf.Max(localData.activePapaQuestSeenProgress,
                    remoteData.activePapaQuestSeenProgress);
                mergedData.activePapaQuestExtentions =
                    Mathf.Max(localData.activePapaQuestExtentions, remoteData.activePapaQuestExtentions);
                mergedData.activePapaQuestPlayerHasSeen =
                    localData.activePapaQuestPlayerHasSeen || remoteData.activePapaQuestPlayerHasSeen;
                mergedData.activePapaQuestPlannedReward = !string.IsNullOrEmpty(localData.activePapaQuestPlannedReward)
                    ? localData.activePapaQuestPlannedReward
                    : remoteData.activePapaQuestPlannedReward;
                mergedData.activePapaQuestPaidToWin =
                    localData.activePapaQuestPaidToWin || remoteData.activePapaQuestPaidToWin;
            }
            else
            {
                mergedData.activePapaQuestExpiration = localData.activePapaQuestExpiration;
                mergedData.activePapaQuestProgress = localData.activePapaQuestProgress;
                mergedData.activePapaQuestSeenProgress = localData.activePapaQuestSeenProgress;
                mergedData.activePapaQuestExtentions = localData.activePapaQuestExtentions;
                mergedData.activePapaQuestPlayerHasSeen = localData.activePapaQuestPlayerHasSeen;
                mergedData.activePapaQuestPlannedReward = localData.activePapaQuestPlannedReward;
                mergedData.activePapaQuestPaidToWin = localData.activePapaQuestPaidToWin;
            }

            // Local-only: the current infinity level info and the all-levels popup flag ignore
            // remote data.
            mergedData.currentInfinityLevelInfo = localData.currentInfinityLevelInfo;

            //allLevelsCompletedPopupShown
            mergedData.allLevelsCompletedPopupShown = localData.allLevelsCompletedPopupShown;

            // Union of seen ids: local entries first, then remote entries not already present.
            mergedData.lannodexSeenInventory = new List<string>();
            if (localData.lannodexSeenInventory != null)
                mergedData.lannodexSeenInventory.AddRange(localData.lannodexSeenInventory);
            if (remoteData.lannodexSeenInventory != null)
                foreach (var mivilin in remoteData.lannodexSeenInventory)
                    if (!mergedData.lannodexSeenInventory.Contains(mivilin))
                        mergedData.lannodexSeenInventory.Add(mivilin);

            mergedData.decorationsSeenInventory = new List<string>();
            if (localData.decorationsSeenInventory != null)
                mergedData.decorationsSeenInventory.AddRangeDistinct(localData.decorationsSeenInventory);
            if (remoteData.decorationsSeenInventory != null)
                foreach (var decoration in remoteData.decorationsSeenInventory)
                    if (!mergedData.decorationsSeenInventory.Contains(decoration))
                        mergedData.decorationsSeenInventory.AddDistinct(decoration);

            mergedData.locationsSeenInventory = new List<string>();
            if (localData.locationsSeenInventory != null)
                mergedData.locationsSeenInventory.AddRange(localData.locationsSeenInventory);
            if (remoteData.locationsSeenInventory != null)
            {
                foreach (var location in remoteData.locationsSeenInventory)
                {
                    if (!mergedData.locationsSeenInventory.Contains(location))
                    {
                        mergedData.locationsSeenInventory.Add(location);
                    }
                }
            }

            mergedData.locationsSeenFirstTimeInventory = new List<string>();
            if (localData.locationsSeenFirstTimeInventory != null)
                mergedData.locationsSeenFirstTimeInventory.AddRange(localData.locationsSeenFirstTimeInventory);
            if (remoteData.locationsSeenFirstTimeInventory != null)
            {
                foreach (var location in remoteData.locationsSeenFirstTimeInventory)
                {
                    if (!mergedData.locationsSeenFirstTimeInventory.Contains(location))
                    {
                        mergedData.locationsSeenFirstTimeInventory.Add(location);
                    }
                }
            }

            mergedData.UnlockedCollectionLocations = new List<string>();
            if (localData.UnlockedCollectionLocations != null)
                mergedData.UnlockedCollectionLocations.AddRange(localData.UnlockedCollectionLocations);
            if (remoteData.UnlockedCollectionLocations != null)
            {
                foreach (var location in remoteData.UnlockedCollectionLocations)
                {
                    if (!mergedData.UnlockedCollectionLocations.Contains(location))
                    {
                        mergedData.UnlockedCollectionLocations.Add(location);
                    }
                }
            }

            // Local-only: the selected collection location ignores remote data.
            mergedData.CurrentCollectionLocationId = localData.CurrentCollectionLocationId;

            //Unlimited Hearts Event
            if (localData.unlimitedHeartsEventTimeStamp > remoteData.unlimitedHeartsEventTimeStamp)
            {
                // The event, its timestamp and its end time move together from the side with the
                // newer timestamp. Remote wins ties.
                mergedData.unlimitedHeartsEventTimeStamp = localData.unlimitedHeartsEventTimeStamp;
                mergedData.currentUnlimitedHeartsEvent = localData.currentUnlimitedHeartsEvent;
                mergedData.unlimitedHeartsEventEndTime = localData.unlimitedHeartsEventEndTime;
            }
            else
            {
                mergedData.unlimitedHeartsEventTimeStamp = remoteData.unlimitedHeartsEventTimeStamp;
                mergedData.currentUnlimitedHeartsEvent = remoteData.currentUnlimitedHeartsEvent;
                mergedData.unlimitedHeartsEventEndTime = remoteData.unlimitedHeartsEventEndTime;
            }

            //New Location Promo Sale Data
            if (string.IsNullOrEmpty(localData.NewLocationIdForSale) &&
                !string.IsNullOrEmpty(remoteData.NewLocationIdForSale))
            {
                // Sale rules. If only one side has a sale, take it. If both name the same
                // location, keep the earlier end time. If they name different locations, keep the
                // sale ending later, local on a tie. If neither has one, GetNewSave's values stay.
                mergedData.NewLocationIdForSale = remoteData.NewLocationIdForSale;
                mergedData.NewLocationSaleEndTime = remoteData.NewLocationSaleEndTime;
            }
            else if (!string.IsNullOrEmpty(localData.NewLocationIdForSale) &&
                     string.IsNullOrEmpty(remoteData.NewLocationIdForSale))
            {
                mergedData.NewLocationIdForSale = localData.NewLocationIdForSale;
                mergedData.NewLocationSaleEndTime = localData.NewLocationSaleEndTime;
            }
            else if (!string.IsNullOrEmpty(localData.NewLocationIdForSale) &&
                     !string.IsNullOrEmpty(remoteData.NewLocationIdForSale))
            {
                var localSaleDuration = localData.NewLocationSaleEndTime;
                var remoteSaleDuration = remoteData.NewLocationSaleEndTime;
                if (localData.NewLocationIdForSale == remoteData.NewLocationIdForSale)
                {
                    // Example: the same location on both sides with end times T+5 and T+3 gives
                    // T+3.
                    var shorterSale = localSaleDuration >= remoteSaleDuration
                        ? remoteSaleDuration
                        : localSaleDuration;
                    mergedData.NewLocationIdForSale = localData.NewLocationIdForSale;
                    mergedData.NewLocationSaleEndTime = shorterSale;
                }
                else
                {
                    var localSaleIsLonger = localSaleDuration >= remoteSaleDuration;
                    mergedData.NewLocationIdForSale = localSaleIsLonger
                        ? localData.NewLocationIdForSale
                        : remoteData.NewLocationIdForSale;
                    mergedData.NewLocationSaleEndTime = localSaleIsLonger
                        ? localSaleDuration
                        : remoteSaleDuration;
                }
            }

            return mergedData;
        }

        /// <summary>
        /// Adds an id of the form android:&lt;UserId&gt;, taken from SwrveComponent.Instance's SDK,
        /// only if it is not already listed. The list is created when it is null.
        /// SwrveComponent.Instance must exist when a merge runs.
        /// </summary>
        private void AddLocalSwrveID(LannodexPlayerData playerData)
        {
            if (playerData.swrveIds == null)
            {
                playerData.swrveIds = new List<string>();
            }

            var swrveId = "android";

            swrveId += ":" + SwrveComponent.Instance.SDK.UserId;
            if (!playerData.swrveIds.Contains(swrveId))
            {
                playerData.swrveIds.Add(swrveId);
            }
        }

        /// <summary>
        /// Keys NPCs by uniqueNpcId, falling back to npcId. It fills an empty location with
        /// villageLocation and writes both back into the input arrays. Local NPCs go in first. A
        /// remote NPC with an id already present is skipped when local has at least as many NPCs;
        /// otherwise it replaces the local one. With equal counts, an added remote NPC takes its
        /// location and positions from the local NPC at the same index.
        /// </summary>
        private PlacematPlayerData MergePlacematPositions(PlacematPlayerData localPlacematPositions,
            PlacematPlayerData remotePlacematPositions)
        {
            // True when remote has no array or local has at least as many entries. Example: local
            // 4 and remote 3 give true; a null local with remote 3 gives false.
            var hasAtLeastAsManyLocalNpcsAsRemote = remotePlacematPositions.npcs == null
                                                    || (localPlacematPositions.npcs != null &&
                                                        localPlacematPositions.npcs.Length >= remotePlacematPositions.npcs
                                                            .Length);

            var hasSameNumberOfnpcsLocalAndRemote = false;
            if (localPlacematPositions.npcs != null && remotePlacematPositions.npcs != null)
            {
                hasSameNumberOfnpcsLocalAndRemote = localPlacematPositions.npcs.Length ==
                                                    remotePlacematPositions.npcs.Length;
            }

            var mergedNpcs = new Dictionary<string, NpcPlacematData>();
            if (localPlacematPositions.npcs != null)
            {
                for (var i = 0; i < localPlacematPositions.npcs.Length; i++)
                {
                    if (string.IsNullOrEmpty(localPlacematPositions.npcs[i].uniqueNpcId))
                    {
                        localPlacematPositions.npcs[i].uniqueNpcId = localPlacematPositions.npcs[i].npcId;
                    }

                    var npcId = localPlacematPositions.npcs[i].uniqueNpcId;
                    if (string.IsNullOrEmpty(localPlacematPositions.npcs[i].location))
                    {
                        localPlacematPositions.npcs[i].location = "villageLocation";
                    }

                    // Empty and duplicate local ids are logged and left out. For duplicates, the
                    // first occurrence is the one kept.
                    if (string.IsNullOrEmpty(npcId))
                    {
                        LogIt.Error(this, "Encountered a null or empty npcId");
                    }
                    else if (mergedNpcs.ContainsKey(npcId))
                    {
                        LogIt.Error(this, "Encountered duplicate npcIds.");
                    }
                    else
                    {
                        mergedNpcs[npcId] = localPlacematPositions.npcs[i];
                    }
                }
            }

            if (remotePlacematPositions.npcs != null)
            {
                for (var i = 0; i < remotePlacematPositions.npcs.Length; i++)
                {
                    if (string.IsNullOrEmpty(remotePlacematPositions.npcs[i].uniqueNpcId))
                    {
                        remotePlacematPositions.npcs[i].uniqueNpcId = remotePlacematPositions.npcs[i].npcId;
                    }

                    var npcId = remotePlacematPositions.npcs[i].uniqueNpcId;
                    if (string.IsNullOrEmpty(remotePlacematPositions.npcs[i].location))
                    {
                        remotePlacematPositions.npcs[i].location = "villageLocation";
                    }

                    if (string.IsNullOrEmpty(npcId))
                    {
                        LogIt.Error(this, "Encountered a null or empty npcId");
                        // A remote NPC with no usable id is skipped entirely.
                        continue;
                    }

                    if (hasAtLeastAsManyLocalNpcsAsRemote && mergedNpcs.ContainsKey(npcId))
                    {
                        continue;
                    }

                    // Pairs by array index, not by id. With equal lengths, local always has an
                    // element at index i, so the lookup stays in range.
                    if (hasSameNumberOfnpcsLocalAndRemote)
                    {
                        remotePlacematPositions.npcs[i].location = localPlacematPositions.npcs[i].location;
                        remotePlacematPositions.npcs[i].tilePosition = localPlacematPositions.npcs[i].tilePosition;
                        remotePlacematPositions.npcs[i].matPosition = localPlacematPositions.npcs[i].matPosition;
                    }

                    mergedNpcs[npcId] = remotePlacematPositions.npcs[i];
                }
            }

            // The array order is the dictionary's enumeration order, which .NET does not promise
            // to match insertion order. TileSpacesHaveBeenAssigned is ORed.
            var mergedPositions = new PlacematPlayerData()
            {
                npcs = mergedNpcs.Values.ToArray(),
                TileSpacesHaveBeenAssigned = localPlacematPositions.TileSpacesHaveBeenAssigned ||
                                             remotePlacematPositions.TileSpacesHaveBeenAssigned
            };

            return mergedPositions;
        }

        /// <summary>
        /// Overwrites the record for playerId with a default save rather than removing it. It calls
        /// LannodexDynamoDB.Instance directly instead of the Dynamo lookup and passes the optional
        /// callback through to SavePlayer.
        /// </summary>
        public void ClearPlayerDataInServer(string playerId, Action<bool> callback = null)
        {
            var defaultPlayerData = GetNewSave();
            defaultPlayerData.playerId = playerId;
            global::LannodexDynamoDB.Instance.SavePlayer(callback, defaultPlayerData);
        }
    }
}
