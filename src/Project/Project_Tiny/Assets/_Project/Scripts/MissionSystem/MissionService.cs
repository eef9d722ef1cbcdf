namespace QuameVio.Lannodex
{
	using System;
	using UnityEngine;

	/// <summary>
	/// Knows about the current mission and allows for the changing to 
	/// a new mission if the current mission is finished and if 
	/// the player qualifies for a new mission.
	/// </summary>
	public class MissionService : MonoBehaviour, IMissionService
	{
		[SerializeField]
		private MissionDatabase m_missionDatabase;

		public event Action<string> MivilinUnlocked;

		private LannodexSaveService SaveService
		{
			get
			{
				return LannodexSaveService.Instance;
			}
		}

		public bool missionIsInProgress
		{
			get
			{
				// This method should match GetCurrentMissionInfo.

				if (SaveService == null || SaveService.playerData == null)
				{
					LogIt.Error(this, "missing playerData");
					return false;
				}

				MissionInfo mi = GetCurrentMissionInfo();
				if (mi == null)
				{
					// Because we don't have a mission, we know it's not in progress.
					return false;
				}

				if (!string.IsNullOrEmpty(SaveService.playerData.currentMissionId) && mi.missionId != SaveService.playerData.currentMissionId)
				{
					// This is a consistency check between two complimentary methods
					// (the one we are in and GetCurrentMissionInfo).
					LogIt.Warn(this, "Mismatched mission ids. playerData: "
						+ SaveService.playerData.currentMissionId
						+ ". MissionService: "
						+ mi.missionId);
				}

				if (!string.IsNullOrEmpty(SaveService.playerData.missionNpcNotYetAwarded) && 
					mi.unlocksMivilinId != SaveService.playerData.missionNpcNotYetAwarded)
				{
					LogIt.Error(this, "Mismatched npc ids");
				}


				int playerLevel = SaveService.playerData.highestLevelCompletedIndex + 1;
				if (mi.startBeforeLevelNumber < playerLevel && playerLevel < mi.mivilinUnlockLevelNumber)
				{
					// We are in the middle of completing current mission's parameters.
					return true;
				}

				if (!string.IsNullOrEmpty(SaveService.playerData.currentMissionId) ||
					!string.IsNullOrEmpty(SaveService.playerData.missionNpcNotYetAwarded))
				{
					// Either we've just completed that mission, or we've
					// just accepted a mission but not yet played the first
					// level of it.
					return true;
				}

				// No current mission.
				return false;
			}
		}

		public MissionInfo GetMissionJustEnding()
		{
			// Returns null if not at the end of a Mission.

			int playerLevel = SaveService.playerData.highestLevelCompletedIndex + 1;

			MissionInfo[] allMissions = m_missionDatabase.GetAllMissionInfo();
			for (int i = 0; i < allMissions.Length; i++)
			{
				if (playerLevel == allMissions[i].mivilinUnlockLevelNumber)
				{
					return allMissions[i];
				}
			}

			return null;
		}

		public bool HasMoreMissions()
		{
			int playerLevel = SaveService.playerData.highestLevelCompletedIndex + 1;

			var allMissions = m_missionDatabase.GetAllMissionInfo();
		


			for (int i = 0; i < allMissions.Length; i++)
			{
				if (playerLevel < allMissions[i].mivilinUnlockLevelNumber)
				{
					LogIt.Log(Time.frameCount + " No missions remaining after level " + playerLevel + ".");

					return true;
				}
			}

			return false;
		}



		public MissionInfo GetCurrentMissionInfo()
		{
			// Returns null if no [remaining] missions available.

			if(!SaveService.playerData.smurfetteFtueLevelPlayed)
			{
				return m_missionDatabase.GetMissionInfo("FindSmurfette");
			}


			// Find missions so that for each, the player level is before
			// the last level to be played before starting the mission (StartBeforeLevelNumber)
			// and after the last level to be played before the appropriate NPC is unlocked
			// (UnlockAtLevelNumber).

			int highestLevelNumberPlayed = SaveService.playerData.highestLevelCompletedIndex + 1;
			int playerLevel = SaveService.playerData.highestLevelCompletedIndex + 2;
			var allMissions = m_missionDatabase.GetAllMissionInfo();

			MissionInfo missionStartedButNotFinished = null;
			MissionInfo missionThatUnlocksMivilin = null;

			for (int i = 0; i < allMissions.Length; i++)
			{
				if (playerLevel > allMissions[i].startBeforeLevelNumber &&
					highestLevelNumberPlayed < allMissions[i].mivilinUnlockLevelNumber)
				{
					return allMissions[i];
				}

				if (playerLevel == allMissions[i].startBeforeLevelNumber)
				{
					// The last level played is the level immediately before the level where
					// you get this mission.
					missionStartedButNotFinished = allMissions[i];
				}

				if (highestLevelNumberPlayed == allMissions[i].mivilinUnlockLevelNumber)
				{
					// This means we just crossed the threshold where we are playing
					// the level where the Mivilin is unlocked.
					missionThatUnlocksMivilin = allMissions[i];
				}
			}

			if (missionStartedButNotFinished != null && missionThatUnlocksMivilin == null)
			{
				LogIt.Log(Time.frameCount + " Returing aboutToStartMission " + missionStartedButNotFinished + " because justCompletedMission is null");
				return missionStartedButNotFinished;
			}

			if (missionStartedButNotFinished == null && missionThatUnlocksMivilin != null)
			{
				LogIt.Log(Time.frameCount + " Returing justCompletedMission " + missionThatUnlocksMivilin + " because aboutToStartMission is null");
				return missionThatUnlocksMivilin;
			}


			if (missionStartedButNotFinished == null && missionThatUnlocksMivilin == null)
			{
				// Need to make sure that we are not at the _end_ of our MissionInfo sequence.
				int maxPlayableLevelNumber = MaxPlayableLevel.MaxLevelNumber;
				if (highestLevelNumberPlayed < maxPlayableLevelNumber)
				{
					LogIt.Error("MissionService", "GetCurrentMissionInfo could not find an available mission");
				}
				return null;
			}

			if (missionThatUnlocksMivilin != null)
			{
				if (SaveService.playerData.missionNpcNotYetAwarded == missionThatUnlocksMivilin.unlocksMivilinId)
				{
					LogIt.Log(Time.frameCount + " returning justCompletedMission " + missionThatUnlocksMivilin + " because the npcIds match");
					return missionThatUnlocksMivilin;
				}
			}

			if (string.IsNullOrEmpty(SaveService.playerData.missionNpcNotYetAwarded))
			{
				LogIt.Log(Time.frameCount + " returning aboutToStartMission " + missionStartedButNotFinished + " because we have no npcId to unlock");
				return missionStartedButNotFinished;
			}


			// This could mean we have stored a missionId in the playerData but
			// we have now crossed the unlockLevelNumber.
			if (!string.IsNullOrEmpty(SaveService.playerData.currentMissionId))
			{
				if (missionStartedButNotFinished != null && SaveService.playerData.currentMissionId == missionStartedButNotFinished.missionId)
				{
					LogIt.Log(Time.frameCount + " returning aboutToStartMission " + missionStartedButNotFinished + " because missionIds match");
					return missionStartedButNotFinished;
				}

				if (missionThatUnlocksMivilin != null && SaveService.playerData.currentMissionId == missionThatUnlocksMivilin.missionId)
				{
					LogIt.Log(Time.frameCount + " returning justCompletedMission " + missionThatUnlocksMivilin + " because missionIds match");
					return missionThatUnlocksMivilin;
				}
			}

			return missionStartedButNotFinished;
		}

		public void AcceptMission(string missionId)
		{
			if (string.IsNullOrEmpty(missionId))
			{
				LogIt.Error("MissionService", "Cannot accept a null or empty string for a missionId.");
				return;
			}

			if (!string.IsNullOrEmpty(SaveService.playerData.currentMissionId))
			{
				LogIt.Error("MissionService", "We should not be accepting missionId " + 
					missionId + " if the player is already on currentMissionId " + 
					SaveService.playerData.currentMissionId);
				return;
			}

			MissionInfo mi = m_missionDatabase.GetMissionInfo(missionId);
			if (mi == null)
			{
				LogIt.Error("MissionService", "Cannot find MissionInfo for " + missionId);
				return;
			}

			SaveService.playerData.currentMissionId = missionId;

			SaveService.Save(false);
		}

		public void CompleteCurrentMission()
		{
			string currentMissionId = SaveService.playerData.currentMissionId;
			if (string.IsNullOrEmpty(currentMissionId))
			{
				// There was no currentMission to complete.

				SaveService.playerData.missionNpcNotYetAwarded = null;
				SaveService.playerData.MissionNpcDialogNotYetSpoken = null;

				return;
			}

			MissionInfo mi = m_missionDatabase.GetMissionInfo(currentMissionId);
			if (mi != null)
			{
				string newMivilinUnlockedId = mi.unlocksMivilinId;
				UnlockMivilin(newMivilinUnlockedId);
				SaveService.playerData.currentMissionId = null;

				SaveService.Save(false);

				if (MivilinUnlocked != null)
				{
					MivilinUnlocked(newMivilinUnlockedId);
				}
			}
		}

		private void UnlockMivilin(string unlockedMivilinId)
		{
			if (string.IsNullOrEmpty(unlockedMivilinId))
			{
				Debug.LogError("Why are we trying to unlock a null or empty mivilin id?");
			}
			else if (!string.IsNullOrEmpty(SaveService.playerData.missionNpcNotYetAwarded)
				&& SaveService.playerData.missionNpcNotYetAwarded != unlockedMivilinId)
			{
				LogIt.Error("MissionService", "We are attempting to unlock mivilin " + unlockedMivilinId
					+ " but the player is unlocking npcId " + SaveService.playerData.missionNpcNotYetAwarded);
			}

			SaveService.playerData.missionNpcNotYetAwarded = null;
			SaveService.playerData.MissionNpcDialogNotYetSpoken = null;
		}
	}
}
