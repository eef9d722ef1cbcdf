namespace QuameVio.Lannodex
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// All the missions.
	/// </summary>
	public class MissionDatabase : ScriptableObject
	{
		[SerializeField]
		MissionInfo[] m_missions;

		public MissionInfo[] GetAllMissionInfo()
		{
			MissionInfo[] mReturn = new MissionInfo[m_missions.Length];
			m_missions.CopyTo(mReturn, 0);
			return mReturn;
		}

		public MissionInfo GetMissionInfo(string missionId)
		{
			if (m_missions == null || m_missions.Length <= 0)
			{
				Debug.LogWarning("MissionDatabase doesn't seem to have any MissionInfos.");
				return null;
			}

			for (int i = 0; i < m_missions.Length; i++)
			{
				if (m_missions[i].missionId == missionId)
				{
					return m_missions[i];
				}
			}

			Debug.LogWarning("Cannot find MissionInfo for " + missionId);
			return null;
		}

		public MissionInfo GetMissionInfoBasedOnPlayerLevel(int playerLevel)
		{
			// Given that playerLevel is "the level that the player is about to play",
			// we want missions to fire before then; therefore they should start between
			// (playerLevel) and (playerLevel + 2).

			// In other words we are saying that the missions' levelnumbers should be
			// within a two-wide window, "opening" above playerLevel.

			int levelNumberWindowTop = playerLevel + 2;
			int levelNumberWindowBottom = playerLevel + 1;

			var allMissions = GetAllMissionInfo();
			for (int i = 0; i < allMissions.Length; i++)
			{
				if (levelNumberWindowTop > allMissions[i].startBeforeLevelNumber && 
					levelNumberWindowBottom < allMissions[i].mivilinUnlockLevelNumber)
				{
					LogIt.Log(Time.frameCount + " returning MissionInfo " + allMissions[i] + " because we are in the middle of that mission.");
					return allMissions[i];
				}
			}

			return null;
		}
	}

	/// <summary>
	/// Information about one mission.
	/// </summary>
	[Serializable]
	public class MissionInfo
	{
		public string missionId;
		public int startBeforeLevelNumber;
		public string missionGiverMivilinId;
		public string missionStartBlurb;
		public string unlocksMivilinId;
		public int mivilinUnlockLevelNumber;
		public string dialogueIdOnComplete;

		public override string ToString() 
		{
			return "[MissionInfo. missionId " + missionId + 
				", startBeforeLevelNumber " + startBeforeLevelNumber + 
				", mivilinUnlockLevelNumber " + mivilinUnlockLevelNumber + 
				"]";
		}
	}
}
