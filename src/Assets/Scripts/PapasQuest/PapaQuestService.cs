/*
 * Keeps one timed quest in the player's save data and decides which quest that is. Start asks the
 * download manager for the quest database JSON. Once that file loads, RerollQuest picks a quest
 * for a cohort and SetCurrentQuestState writes its id, cohort, expiration, progress and flags
 * through the save service. The status properties rebuild the quest from those save fields through
 * GetCurrentQuestState, which also sets the static ActivePapaQuest.quest that
 * GetUserViewedProgress, GetReward and the completion cheat read afterwards. Until the download
 * succeeds the database is null, so lookups log and return null or false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using UnityEngine;
using UnityEngine.SceneManagement;

using Random = UnityEngine.Random;

namespace QuameVio.Lannodex {
	public class PapaQuestService : MonoBehaviour {
		/// <summary>
		/// Set in Awake, so the static accessors return null or fail until this component has
		/// woken.
		/// </summary>
		private static PapaQuestService m_instance;
		[SerializeField]
		private PapaQuestDatabase m_PapaQuestDatabase;
		[SerializeField]
		private IconDatabase m_iconDatabase;
		[SerializeField]
		private MivilinInventory m_coinInventory;
		[SerializeField]
		private bool m_lockToLocal;

		/// <summary>
		/// Reserved id for the one-time introductory quest; it is never placed in the random pool.
		/// </summary>
		private const string FIRST_PAPAS_QUEST_KEY = "first_papas_quest";
        public const string DefaultCohortName = "CONTROL";
		private const string JSON_FILENAME = "PapaQuestDatabase.json";

		public PapaQuestService () {}

		public static PapaQuestService instance {
			get { return m_instance; }
		}

		/// <summary>
		/// A database that has not loaded yet is reported like an unknown quest, with null, so
		/// callers handle both cases the same way.
		/// </summary>
		private PapaQuestData GetPapaQuestData (string PapaQuestId, string cohort) {
			if (m_PapaQuestDatabase == null) {
                LogIt.Log (this, "PapaQuestDatabase is not loaded from CDN yet.");
				return null;
			}
			return m_PapaQuestDatabase.GetMissionInfo (PapaQuestId, cohort);
		}

		private LannodexSaveService saveService {
			get { return LannodexSaveService.Instance; }
		}

		/// <summary>
		/// Read from GameConstants on every access; when the key is absent it logs an error and
		/// falls back to the default cohort.
		/// </summary>
		public string currentCohort {
			get {
				string cohort;
				if (GameConstants.TryGetString ("PAPAS_QUEST_COHORT", out cohort)) {
					return cohort;
				}
				else {
					LogIt.Error (this, "Unable to find cohort from GameConstants. Using " + DefaultCohortName);
					return DefaultCohortName;
				}
			}
		}

		/// <summary>
		/// True only when a quest is saved, has not expired, exists in the loaded database and its
		/// progress is still below the target amount.
		/// </summary>
		public bool missionIsInProgress {
			get {
				ActivePapaQuest active = GetCurrentQuestState();
				if (active != null) {
					if (active.expiration < DateTime.UtcNow) {
						LogIt.Log ("Papa's Quest " + active.papaQuestId + " Expired at " + active.expiration);
						return false;
					}
					PapaQuestData questInfo = GetPapaQuestData (active.papaQuestId, active.questCohort);
					if (questInfo == null) {
						LogIt.Log ("Papa's Quest " + active.papaQuestId + " does not exist.");
						return false;
					}
					if(active.progress >= questInfo.amount) {
						LogIt.Log ("Papa's Quest " + active.papaQuestId + " is complete.");
						return false;
					}
					return true;
				}
				LogIt.Log ("Papa's Quest currently not set");
				return false;
			}
		}

		/// <summary>
		/// Static shortcut to the instance property; it needs Awake to have run first.
		/// </summary>
		public static bool papaQuestHasMissionUpdates {
			get { return m_instance.hasMissionUpdates; }
		}

		/// <summary>
		/// True when the quest needs the player's attention: it has expired, it is complete, or the
		/// player has not seen it. A quest missing from the database returns false even when
		/// unseen, because that check comes before the seen flag.
		/// </summary>
		public bool hasMissionUpdates {
			get {
				ActivePapaQuest active = GetCurrentQuestState();
				if (active != null) {
					if (active.expiration < DateTime.UtcNow) {
						return true;
					}
					PapaQuestData questInfo = GetPapaQuestData(active.papaQuestId, active.questCohort);
					if (questInfo == null) {
						LogIt.Log ("Papa's Quest " + active.papaQuestId + " does not exist.");
						return false;
					}
					if(active.progress >= questInfo.amount) {
						return true;
					}
					if (!active.playerHasSeen) {
						return true;
					}
					return false;
				}
				LogIt.Log ("Papa's Quest currently not set");
				return false;
			}
		}

		/// <summary>
		/// A paid-to-win quest counts as complete whatever its progress and whether or not the
		/// database knows it. Expiration is not checked here.
		/// </summary>
		public bool hasCompletedQuest
		{
			get
			{
				ActivePapaQuest active = GetCurrentQuestState();
				if (active != null)
				{
					if(active.paidToWin)
					{
						return true;
					}
					PapaQuestData questInfo = GetPapaQuestData(active.papaQuestId, active.questCohort);
					if (questInfo == null)
					{
						LogIt.Log ("Papa's Quest " + active.papaQuestId + " does not exist.");
						return false;
					}
					if(active.progress >= questInfo.amount)
					{
						return true;
					}
					return false;
				}
				LogIt.Log ("Papa's Quest currently not set");
				return false;
			}
		}

		public void Awake() {
			m_instance = this;
		}

		/// <summary>
		/// The download result arrives later in HandleDownloadCallback, so the database is not
		/// usable during Start itself.
		/// </summary>
		public void Start() {
			var download = new DownloadRequest (JSON_FILENAME, HandleDownloadCallback);

			var service = QuameVio.ServerService.PriorityDownloadManager.Instance;
			service.GetLocalPathAsync (download);
		}


		/// <summary>
		/// The database is only built when the download succeeded and the local file exists; any
		/// other outcome is logged and leaves the previous database in place.
		/// </summary>
		private void HandleDownloadCallback (CdnResult cdnResult){
			if (cdnResult.Success) {
                if (!string.IsNullOrEmpty (cdnResult.LocalPath) && File.Exists (cdnResult.LocalPath)) {
					try {
						m_PapaQuestDatabase = ScriptableObject.CreateInstance<PapaQuestDatabase> ();
						m_PapaQuestDatabase.LoadFromJson (cdnResult.LocalPath);
					}
					catch ( System.Exception curException ) {
						LogIt.Error ("PapaQuestService", curException.Message);
					}
				} else {
					LogIt.Error ("PapaQuestService", "The file does not exist on the path." );
				}
			} else {
				LogIt.Error (this, "Download failed. Error :" + cdnResult.Error);
			}
		}

		/// <summary>
		/// Rerolls only when no quest id is saved, then logs the new id, or "null" if none could be
		/// assigned.
		/// </summary>
		public void RerollPapaQuestIfNull(){
            LogIt.Log ("Checking Papa State");
			ActivePapaQuest active = GetCurrentQuestState();
			if (active == null) {
                LogIt.Log ("Changing Papa State");
				RerollQuest();
                active = GetCurrentQuestState();
                string papaId = (active != null) ? active.papaQuestId : "null";
                LogIt.Log ("Papa State is " + papaId);
			}
		}

        [ContextMenu("Reroll Papa Quest")]
		public void RerollQuest (string specificCohort = null) {
			if (saveService == null || saveService.playerData == null) {
				LogIt.Error (this, "Cannot get playerData");
				return;
			}
			if (string.IsNullOrEmpty (specificCohort)) {
				specificCohort = currentCohort;
				if (string.IsNullOrEmpty (specificCohort)) {
					specificCohort = DefaultCohortName;
				}
			}
			// Only warns here. Selection still continues with whatever cohort was resolved.
			if (!GameConstants.ConstantsLoaded) {
				LogIt.Error (this, "Picking Papas Quest without a cohort.");
			}
			if (m_PapaQuestDatabase == null) {
				LogIt.Error (this, "Papas Quest database not downloaded yet.");
				return;
			}
			// ToList makes a new list, so the removals below do not alter the database's own
			// collection.
			List<PapaQuestData> eligibleQuests = m_PapaQuestDatabase.GetPapaQuestsForCohort (specificCohort).ToArray ().ToList ();

			// remove the currently active quest and any ineligible quests
			for (int index = eligibleQuests.Count - 1; index >= 0; index--) {
				// The loop walks backwards so RemoveAt never shifts an entry that has not been
				// visited yet. A quest is kept only when requiredLevel is below
				// highestLevelCompletedIndex + 2. For example, index 3 gives 5, so requiredLevel 4
				// stays and 5 is dropped.
				if (eligibleQuests [index].ID == saveService.playerData.activePapaQuestId || eligibleQuests [index].ID == FIRST_PAPAS_QUEST_KEY) {
					eligibleQuests.RemoveAt (index);
				} else {
					// Get the current level
					int userLevelIndex = saveService.playerData.highestLevelCompletedIndex + 2;

					// Check against required level
					if (eligibleQuests [index].requiredLevel >= userLevelIndex)
						eligibleQuests.RemoveAt (index);
				}
			}

			// The first quest is assigned only to a player who has never played one
			bool assignedFirstPapasQuest = false;
			// The played flag is set only when the first quest is actually assigned. A player
			// below its level therefore keeps the flag false and gets a quest from the normal
			// pool.
			if (!saveService.playerData.papaQuestFirstQuestPlayed) {
				PapaQuestData firstQuest = GetPapaQuestData (FIRST_PAPAS_QUEST_KEY, specificCohort);
				int userLevelIndex = saveService.playerData.highestLevelCompletedIndex + 2;
				if (firstQuest != null && firstQuest.requiredLevel < userLevelIndex) {
					DateTimeOffset utcNow = DateTimeOffset.UtcNow;
					// Duration is days plus hours. For example, 2 days and 6 hours puts expiration
					// 54 hours after now.
					TimeSpan questDuration = new TimeSpan (firstQuest.durationDays, firstQuest.durationHours, 0, 0);
					ActivePapaQuest active = new ActivePapaQuest (firstQuest.ID, specificCohort, (utcNow + questDuration));
                    Debug.Log(Time.frameCount + " Assigning new bonus mission an expiration date of " + active.expiration);
					saveService.playerData.papaQuestFirstQuestPlayed = true;
					SetCurrentQuestState (active, true);
					// Copies the saved progress into seen progress so the progress display starts
					// in step with the new quest.
					UpdateUserViewedProgress ();
					assignedFirstPapasQuest = true;
				}
			}

			if (!assignedFirstPapasQuest) {
				if (eligibleQuests.Count > 0) {
					// The integer overload of Random.Range excludes its upper bound, so the index
					// runs from 0 to Count - 1.
					PapaQuestData selected = eligibleQuests [Random.Range (0, eligibleQuests.Count)];
					if (selected.ID == FIRST_PAPAS_QUEST_KEY) {
						RerollQuest (null);
						return;
					}
					DateTimeOffset epoch = DateTimeOffset.UtcNow;
					TimeSpan questDuration = new TimeSpan (selected.durationDays, selected.durationHours, 0, 0);
					ActivePapaQuest active = new ActivePapaQuest (selected.ID, specificCohort, epoch + questDuration);
                    LogIt.Log(Time.frameCount + " Assigning new bonus mission an expiration date of " + active.expiration);
					SetCurrentQuestState (active, true);
					UpdateUserViewedProgress ();
				} else {
					// With nothing eligible the saved id becomes empty, so GetCurrentQuestState
					// returns null afterwards.
					ClearCurrentState ();
				}
			}
			// Log the Start event for Papa's Quest
			ActivePapaQuest activePapaQuest = GetCurrentQuestState ();
			// Every successful assignment stores a fresh 10-character id in PlayerPrefs and sends
			// a start event. An empty result is only reported as an error for players past level
			// index 25.
			if (activePapaQuest != null) {
				PlayerPrefs.SetString ("PapaQuestGUID", Guid.NewGuid().ToString().Substring(0, 10));
				Sony.Analytics.Quest_Event (QuestEffector.STARTED, activePapaQuest, string.Empty);
			} else if (saveService.playerData.highestLevelCompletedIndex > 25) {
				LogIt.Error (this, "No papas quest found");
			}
		}

		/// <summary>
		/// Maps the numeric cohort from older saves to its name, for example 3 to "B". Unknown
		/// values log an error and return the default cohort.
		/// </summary>
		public static string ConvertOldCohortIndexToCohortString(int oldCohortIndex){
			switch (oldCohortIndex) {
			case 4:
				return "C";
			case 3:
				return "B";
			case 2:
				return "A";
			case 1:
				return DefaultCohortName;
			case 0:
				return "ALL";
			default:
				LogIt.Error ("PapaQuestService", "oldCohortIndex " + oldCohortIndex + " is not recognized.");
				return DefaultCohortName;
			}
		}

		/// <summary>
		/// Returns null only when no quest id is saved. Otherwise it builds a new ActivePapaQuest
		/// from the save fields even when the database lacks the quest. When the quest is found it
		/// also replaces the static ActivePapaQuest.quest; when it is not found, the previous value
		/// stays.
		/// </summary>
		public ActivePapaQuest GetCurrentQuestState () {
			if (String.IsNullOrEmpty (saveService.playerData.activePapaQuestId)) {
				return null;
			}
			string activePapaQuestCohortName = saveService.playerData.activePapaQuestCohortName;
			if (String.IsNullOrEmpty (activePapaQuestCohortName)) {
				// backwards compatibility...
				activePapaQuestCohortName = ConvertOldCohortIndexToCohortString (saveService.playerData.activePapaQuestCohort);
			}

			PapaQuestData curQuest = GetPapaQuestData (
				                             saveService.playerData.activePapaQuestId,
				                             activePapaQuestCohortName);
			if (curQuest != null) {
				ActivePapaQuest.quest = curQuest;
			} else {
				LogIt.Log ("Papa Quest " + saveService.playerData.activePapaQuestId + " not found in cohort " + currentCohort + ".");
			}

			ActivePapaQuest current = new ActivePapaQuest (
				                          saveService.playerData.activePapaQuestId,
				                          activePapaQuestCohortName,
				                          saveService.playerData.activePapaQuestExpiration,
				                          saveService.playerData.activePapaQuestPlannedReward,
				                          saveService.playerData.activePapaQuestProgress,
				                          saveService.playerData.activePapaQuestExtentions,
				                          saveService.playerData.activePapaQuestPlayerHasSeen,
										  saveService.playerData.activePapaQuestPaidToWin);

			return current;
		}

		/// <summary>
		/// Copies every field of the quest into player data, but not the seen progress, which
		/// UpdateUserViewedProgress owns. shouldSync is passed straight to Save.
		/// </summary>
		public void SetCurrentQuestState (ActivePapaQuest active, bool shouldSync = false) {
			saveService.playerData.activePapaQuestId = active.papaQuestId;
			saveService.playerData.activePapaQuestCohortName = active.questCohort;
			saveService.playerData.activePapaQuestExpiration = active.expiration;
			saveService.playerData.activePapaQuestProgress = active.progress;
			saveService.playerData.activePapaQuestExtentions = active.extentions;
			saveService.playerData.activePapaQuestPlayerHasSeen = active.playerHasSeen;
			saveService.playerData.activePapaQuestPlannedReward = active.plannedReward;
			saveService.playerData.activePapaQuestPaidToWin = active.paidToWin;
			saveService.Save (shouldSync);
		}

		/// <summary>
		/// The result of GetCurrentQuestState is discarded; the call is made so that
		/// ActivePapaQuest.quest is current before the amount is read.
		/// </summary>
		public float GetUserViewedProgress () {
			GetCurrentQuestState ();
			float user = 0f;
			if (saveService == null || saveService.playerData == null) {
				LogIt.Error (this, "missing playerData");
			} else {
				user = saveService.playerData.activePapaQuestSeenProgress;
			}
			float total = 0f;
			if (ActivePapaQuest.quest == null) {
				LogIt.Error (this, "null quest");
			} else {
				total = (float)ActivePapaQuest.quest.amount;
			}

			// When the amount is zero, total becomes the seen value, or 1 if that is also zero, so
			// the result is 1 or 0 instead of a division by zero. With seen 5 and amount 20 it
			// returns 0.25.
			if (total == 0f) {
				LogIt.Error (this, "divide by zero attempt");
				total = (user == 0f) ? 1f : user;
			}

			return user / total;
		}

		/// <summary>
		/// Marks the current progress as seen, which the progress display compares against.
		/// </summary>
		public void UpdateUserViewedProgress () {
			saveService.playerData.activePapaQuestSeenProgress = saveService.playerData.activePapaQuestProgress;
			saveService.Save (false);
		}

		public bool HasUserViewedFTUE () {
			return saveService.playerData.papaQuestFtueSeen;
		}

		public void UserViewedFTUE () {
			saveService.playerData.papaQuestFtueSeen = true;
			saveService.Save (false);
		}

		/// <summary>
		/// The new expiration is now plus the given hours, not the old expiration plus hours. The
		/// extension count rises by one and the save is synced.
		/// </summary>
		public void ExtendTime (float hours) {
			saveService.playerData.activePapaQuestExtentions++;
			saveService.playerData.activePapaQuestExpiration = DateTimeOffset.UtcNow.AddHours (hours);
			saveService.Save (true);
		}

		/// <summary>
		/// The reward is drawn from the quest's reward tiers, weighted by the player's highest
		/// completed level index. It returns null when there is no quest, no player data or no
		/// tiers.
		/// </summary>
		public RewardData GetReward () {
			ActivePapaQuest curActive = GetCurrentQuestState ();
			if (curActive == null) {
				LogIt.Error (this, "Why are we trying to GetReward() from a null currentQuest?");
				return null;
			}
			if (saveService == null || saveService.playerData == null) {
				LogIt.Error (this, "Cannot GetReward() without playerData");
				return null;
			}
			if (ActivePapaQuest.quest == null || ActivePapaQuest.quest.rewardTiers == null) {
				LogIt.Error (this, "Cannot find reward tiers for quest");
				return null;
			}
			return RewardSystem.GetWeightedRandomRewardFromPools (
				saveService.playerData.highestLevelCompletedIndex,
				ActivePapaQuest.quest.rewardTiers.ToArray ()
			);
		}

		public Sprite GetIcon (string target) {
			return m_iconDatabase.GetIcon(target);
		}

		public Sprite GetIcon (BoosterTouple target) {
			return m_iconDatabase.GetIcon (target);
		}


		#region cheats
		[ContextMenu("Display Papa Quest State")]
	    public void DisplayCurrentState() {
			ActivePapaQuest current = GetCurrentQuestState();
			if (current != null) {
				LogIt.Log (current.ToString ());
			}
		}

		[ContextMenu("Display Papa Quest Time Remaining")]
		public void DisplayTimeRemaining () {
			ActivePapaQuest current = GetCurrentQuestState();
			if (current != null) {
				LogIt.Log (current.TimeRemaining());
			}
		}

		[ContextMenu("Force Expiration")]
		public void ForceExpiration () {
			ActivePapaQuest restoreMe = GetCurrentQuestState();
			restoreMe.expiration = DateTimeOffset.UtcNow;
			SetCurrentQuestState (restoreMe, false);
		}

		[ContextMenu("Display Papa Quest Cohort")]
		public void DisplayCohort() {
			Debug.Log("Cohort : " + currentCohort);
		}

		[ContextMenu("Clear Papa Quest State")]
		public void ClearCurrentState() {
			SetCurrentQuestState(
				new ActivePapaQuest (string.Empty, DefaultCohortName, DateTimeOffset.Now),
				false
			);
		}

		[ContextMenu("Complete Papa Quest State")]
		public void CompleteCurrentQuestCheat() {
			ActivePapaQuest restoreMe = GetCurrentQuestState();
			restoreMe.progress = ActivePapaQuest.quest.amount;
			SetCurrentQuestState (restoreMe, false);
		}
		#endregion cheats

		/// <summary>
		/// Coins are removed only when the instance inventory holds enough. For example, a cost of
		/// 10 with 9 coins returns false and changes nothing.
		/// </summary>
		public bool SpendCoins(int count, CoinEffector cause) {
			if (m_coinInventory.coinCount >= count) {
				MivilinInventory.RemoveCoins (count, cause, null);
				return true;
			}
			return false;
		}
	}
}
