/*
 * Holds every NPC's MivilinData in three editor-filled lists (main Lannodex entries, decorations,
 * other NPCs) and answers lookups by id through a dictionary built lazily from those lists.
 * Instance makes a runtime copy of the NpcDatabase resource on first access, so later changes go
 * to that copy and not to the loaded asset. Most queries read the private npcDictionary property,
 * which rebuilds itself whenever it is null or empty, so callers need no setup call before
 * querying. GetUnlockedNpcIds merges the level-based results with the player's saved unlocks, and
 * the object can be written to or overwritten from JSON.
 */
using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;
using UnityEngine;

namespace QuameVio.Lannodex
{
	//data for each npc is stored in this class for fast lookup via dictionary
	//and accessibility via the editor


	public class MivilinDatabase : ScriptableObject
	{
		/// <summary>
		/// Cached copy of the resource asset. It stays null until Instance succeeds, so a failed
		/// load is tried again on the next access.
		/// </summary>
		private static MivilinDatabase MInstance;
		/// <summary>
		/// Id-to-data lookup filled only by the npcDictionary getter. It is null until the first
		/// query.
		/// </summary>
		private Dictionary<string, MivilinData> m_npcDictionary = null;
		/// <summary>
		/// These three lists are what the dictionary is built from. Ids should be unique across all
		/// of them, because on a duplicate the later list wins: other NPCs beat decorations, and
		/// decorations beat mivilin entries.
		/// </summary>
		public List<MivilinData> mivilinDataList = new List<MivilinData>();
		public List<MivilinData> decorationDataList = new List<MivilinData>();
		public List<MivilinData> otherNpcsList = new List<MivilinData>();

		public DefaultAnimationData DefaultMaleMivilinAnimationData = new DefaultAnimationData();
		public DefaultAnimationData DefaultFemaleMivilinAnimationData = new DefaultAnimationData();

		public static MivilinDatabase Instance
		{
			get
			{
				if (MInstance == null)
				{
					// Loads the asset named NpcDatabase from a Resources folder. If it is missing,
					// the getter logs, returns null and caches nothing.
					MivilinDatabase origData = Resources.Load<MivilinDatabase>("NpcDatabase");
					if (origData == null)
					{
						LogIt.Error("MivilinDatabase", "error loading from Resources.");
						return null;
					}
					// Instantiate clones the asset, so runtime edits and LoadFromJson change the
					// clone and not the loaded resource.
					MInstance = Instantiate<MivilinDatabase>(origData);
					if (MInstance == null)
					{
						LogIt.Error("MivilinDatabase", "error Instantiating MInstance.");
					}
				}
				return MInstance;
			}
		}

		/// <summary>
		/// Read-only wrappers over the live lists. Callers cannot add or remove entries, but later
		/// changes to a list show through the wrapper.
		/// </summary>
		public ReadOnlyCollection<MivilinData> GetAllLannodex()
		{
			return mivilinDataList.AsReadOnly();
		}

		public ReadOnlyCollection<MivilinData> GetAllDecorations()
		{
			return decorationDataList.AsReadOnly();
		}

		public ReadOnlyCollection<MivilinData> GetAllOtherNpcs()
		{
			return otherNpcsList.AsReadOnly();
		}

		/// <summary>
		/// Concatenates the lists in the order mivilin, decorations, others. For example, counts 3,
		/// 2 and 1 give a six-slot array with decorations starting at index 3 and others at index
		/// 5. Unlike the dictionary, this array keeps duplicate ids.
		/// </summary>
		public MivilinData[] GetAllNpcs()
		{
			var allNpcs = new MivilinData[mivilinDataList.Count + decorationDataList.Count + otherNpcsList.Count];

			mivilinDataList.CopyTo(allNpcs, 0);
			decorationDataList.CopyTo(allNpcs, mivilinDataList.Count);
			otherNpcsList.CopyTo(allNpcs, decorationDataList.Count + mivilinDataList.Count);

			return allNpcs;
		}

		public bool TryGetData(string npcId, out MivilinData dataToGet)
		{
			// An empty id is rejected at once. The out parameter still gets a fresh MivilinData,
			// so it is always assigned.
			if (string.IsNullOrEmpty(npcId))
			{
				LogIt.Error("MivilinDatabase", "Should not be attempting to TryGetData a null or empty npcId");
				dataToGet = new MivilinData();
				return false;
			}

			// Reading npcDictionary builds it if needed, so this branch fails only when all three
			// lists are empty.
			if (npcDictionary != null
				&& npcDictionary.Count > 0)
			{
				return npcDictionary.TryGetValue(npcId, out dataToGet);
			}
			else
			{
				LogIt.Error("MivilinDatabase", "TryGetData cannot find any Lannodex");
				dataToGet = new MivilinData();
				return false;
			}
		}

		/// <summary>
		/// Returns ids whose required level is at or below completedLevelNumber. It skips empty
		/// ids, the excluded id, entries with ignoreRequiredLevel set and PURCHASEONLY entries. For
		/// example, with 5 an entry needing level 5 is included and one needing 6 is not.
		/// </summary>
		public List<string> GetCollectedNpcIds(int completedLevelNumber, string excludeThisNpcId = null)
		{
			var returnList = new List<string>();
			foreach (var mivilinData in npcDictionary.Values)
			{
				if (mivilinData.requiredLevelNumberCompleted <= completedLevelNumber
					&& !string.IsNullOrEmpty(mivilinData.mivilinId)
					&& mivilinData.mivilinId != excludeThisNpcId
					&& !mivilinData.ignoreRequiredLevel
					&& !(mivilinData.mivilinUnlockType == UnlockType.PURCHASEONLY))
				{
					returnList.Add(mivilinData.mivilinId);
				}
			}
			return returnList;
		}

		/// <summary>
		/// Purchasable decorations whose unlock location is unlocked.
		/// </summary>
		public List<string> GetBuyableNpcIds(List<string> unlockedLocationIds)
		{
			var returnList = new List<string>();
			foreach (MivilinData npcData in npcDictionary.Values)
			{
				// Only decorations with a positive price and a PURCHASEONLY unlock type reach the
				// location check.
				if (npcData.npcType != NpcType.DECORATION
					|| npcData.price <= 0
					|| npcData.mivilinUnlockType != UnlockType.PURCHASEONLY)
				{
					continue;
				}
				// List.Contains is a linear scan. A null unlockedLocationIds throws as soon as a
				// qualifying decoration is reached.
				if (unlockedLocationIds.Contains(npcData.npcUnlockLocation))
				{
					returnList.Add(npcData.mivilinId);
				}
			}
			return returnList;
		}

		/// <summary>
		/// Counts every entry in all three lists whose required level is at or below the given
		/// number. Unlike GetCollectedNpcIds it applies no other filter, so decorations,
		/// purchase-only and level-ignoring entries are counted too.
		/// </summary>
		public int GetCollectedNpcCount(int highestLevelNumberCompleted)
		{
			if (npcDictionary == null ||
				npcDictionary.Count == 0)
			{
				LogIt.Error("MivilinDatabase", "GetUnlockedNpcCount has no Lannodex");
				return 0;
			}
			int count = 0;

			foreach (MivilinData data in npcDictionary.Values)
			{
				if (data.requiredLevelNumberCompleted <= highestLevelNumberCompleted)
				{
					count += 1;//this flow is admittedly a poorly named function. We have to collect them eventually.
				}
			}
			return count;
		}

		/// <summary>
		/// Searches our database for an NPC with the supplied id
		/// </summary>
		/// <param name="npcId">Npc identifier.</param>
		public bool NpcExists(string npcId)
		{
			// Null or empty ids return false before the lookup, because a null key would make
			// ContainsKey throw.
			if (npcDictionary == null ||
				string.IsNullOrEmpty(npcId))
			{
				return false;
			}

			if (npcDictionary.ContainsKey(npcId))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Gets the animData if the npcId can be found in the dictionary hash table.
		/// </summary>
		/// <returns>The animation data, or null if the npcId is unknown.</returns>
		/// <param name="npcId">Npc identifier.</param>
		public CollectionNpcAnimationData? GetAnimData(string npcId)
		{
			MivilinData npcData;
			// Returns the entry's animation data as a nullable so that an unknown id gives null. A
			// null npcId throws from TryGetValue.
			if (npcDictionary.TryGetValue(npcId, out npcData) == true)
			{
				return npcData.npcAnimationData;
			}
			return null;
		}

		/// <summary>
		/// Gets the localized token of the data that was requested via npcId.
		/// </summary>
		/// <returns>The name.</returns>
		/// <param name="npcId">Npc identifier.</param>
		public string GetLocalizedName(string npcId)
		{
			MivilinData tempData = new MivilinData();
			if (npcDictionary.TryGetValue(npcId, out tempData) == true)
			{
				// prettyName is used as the localization text id. When no text exists the raw
				// prettyName is returned, with a warning for golden gift boxes and an error log
				// for all other types. An unknown npcId returns null.
				if (QuameVio.Frameworks.Localization.Localization.HasTextId(tempData.prettyName))
				{
					return QuameVio.Frameworks.Localization.Localization.GetText(tempData.prettyName);
				}
				else
				{
					if (tempData.npcType == NpcType.GOLDENGIFTBOX)
					{
						LogIt.Warn("Golden gift boxes dont have names");
						return tempData.prettyName;
					}
					LogIt.Error("MivilinDatabase", "GetName can't find localized text for " + tempData.prettyName);
					return tempData.prettyName;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the icon name of the data that was requested via npcId.
		/// </summary>
		/// <returns>The icon name.</returns>
		/// <param name="npcId">Npc identifier.</param>
		public string GetBubbleIconName(string npcId)
		{
			MivilinData tempData = new MivilinData();
			if (npcDictionary.TryGetValue(npcId, out tempData) == true)
			{
				if (!string.IsNullOrEmpty(tempData.bubbleIconName))
				{
					return tempData.bubbleIconName;
				}
				else
				{
					// Entries with no icon fall back to RainbowBox unless their type is DEFAULT.
					// DEFAULT entries log an error and return prettyName instead.
					if (tempData.npcType != NpcType.DEFAULT)
					{
						return "RainbowBox";
					}
					LogIt.Error("MivilinDatabase", "GetName can't find icon text for " + tempData.prettyName);
					return tempData.prettyName;
				}
			}
			return null;
		}

		public NpcType GetNpcType(string mivilinId)
		{
			MivilinData tempData;
			if (npcDictionary.TryGetValue(mivilinId, out tempData) == true)
			{
				return tempData.npcType;
			}
			// An unknown id logs an error and falls back to NpcType.OTHER, which callers cannot
			// tell apart from a real OTHER entry.
			LogIt.Error(this, "Mivilin does not exist in the dictionary. MivilinId:" + mivilinId);
			return NpcType.OTHER;
		}

		public UnlockType GetNpcUnlockType(string npcId)
		{
			MivilinData tempData;
			if (npcDictionary.TryGetValue(npcId, out tempData) == true)
			{
				return tempData.mivilinUnlockType;
			}
			// An unknown id falls back to the MISSION unlock type.
			LogIt.Error(this, "NPC does not exist in the dictionary. npcId:" + npcId);
			return UnlockType.MISSION;
		}

		public string GetNpcDecorationUnlockLocation(string decorationId)
		{
			MivilinData tempData;
			if (npcDictionary.TryGetValue(decorationId, out tempData) == true)
			{
				return tempData.npcUnlockLocation;
			}
			// An unknown id returns string.Empty rather than null.
			LogIt.Error(this, "Decoration does not exist in the dictionary. Decoration Id:" + decorationId);
			return string.Empty;
		}

		/// <summary>
		/// Gets the unlocked NPC identifiers based on the highest level completed index.
		/// </summary>
		/// <returns>The unlocked NPC identifiers.</returns>
		/// <param name="data">Data.</param>
		public HashSet<string> GetUnlockedNpcIds(LannodexPlayerData data)
		{
			LogIt.Error("MivilinDatabase", "GetUnlockedNpcIds is getting called.");
			try {
				if(data == null) {
					LogIt.Error("MivilinDatabase", "Cannot get default placemat npc positions of a null data");
					return new HashSet<string>();
				}

				// Starts from a copy of the saved ids, so adding the level rewards leaves
				// data.unlockedNPCs unchanged.
				HashSet<string> unlockedNpcIds = (data.unlockedNPCs == null) ? new HashSet<string>() : new HashSet<string>(data.unlockedNPCs);
				// Converts the zero-based index to a level number. An index of 4 means level 5 is
				// completed, so entries requiring up to 5 are included.
				int highestLevelCompletedNumber = data.highestLevelCompletedIndex + 1;

				// The id in missionNpcNotYetAwarded is passed as the exclusion, so that NPC is
				// left out even when its level requirement is met.
				List<string> collectedNpcIdsViaLevelCompletion = GetCollectedNpcIds(highestLevelCompletedNumber, data.missionNpcNotYetAwarded);

				if (collectedNpcIdsViaLevelCompletion == null){
					LogIt.Error("MivilinDatabase", "null collectedNpcIdsViaLevelCompletion");
				}else {
					for(int i = 0; i < collectedNpcIdsViaLevelCompletion.Count; i++) {
						var npcId = collectedNpcIdsViaLevelCompletion[i];
						if(string.IsNullOrEmpty(npcId)) {
							LogIt.Error("MivilinDatabase", "Received null npcId");
							continue;
						}
						// HashSet.Add returns false for an id already in the saved set. That case
						// is only logged as a warning, and the set is unchanged.
						bool addedNewNpcId = unlockedNpcIds.Add(npcId);
						if(!addedNewNpcId) {
							LogIt.Warn("MivilinDatabase", "Double adding npcId " + npcId);
						}
					}
				}

				return unlockedNpcIds;
			}catch(System.Exception e) {
				LogIt.Error("MivilinDatabase", "GetUnlockedNpcIds received " + e + ": " + e.Message);
				return new HashSet<string>();
			}
		}



		#region Serialization

		public void SaveToJson(string filename)
		{
			// JsonUtility writes the public fields, meaning the three lists and the default
			// animation data. The private dictionary and the static instance are not written.
			var json = JsonUtility.ToJson(this);
			// The .json extension is appended here, but LoadFromJson reads the filename exactly as
			// given, so it needs the full name with the extension.
			File.WriteAllText(filename + ".json", json);
		}

		public void LoadFromJson(string filename)
		{
			var json = File.ReadAllText(filename);
			// Overwrites fields on this instance in place. The cached dictionary is not cleared,
			// so if it was already built it keeps the old entries.
			JsonUtility.FromJsonOverwrite(json, this);
		}

		#endregion Serialization

		/// <summary>
		/// Cached npc dictionary. If there is no data when this getter is called, it will load it so there is
		/// always going to be some dictionary data after this is called.
		/// </summary>
		/// <value>The npc dictionary.</value>
		private Dictionary<string, MivilinData> npcDictionary
		{
			get
			{
				// Rebuilds whenever the dictionary is null or empty. With all three lists empty,
				// every access rebuilds and returns an empty dictionary.
				if (m_npcDictionary == null
					|| m_npcDictionary.Count <= 0)
				{
					if (m_npcDictionary == null)
					{
						m_npcDictionary = new Dictionary<string, MivilinData>();
					}
					else
					{
						UnityEngine.Debug.LogWarning("This is very unexpected");
						// A dictionary that exists but is empty is cleared and reused.
						m_npcDictionary.Clear();
					}

					if (mivilinDataList != null
						&& mivilinDataList.Count > 0)
					{
						for (int i = 0; i < mivilinDataList.Count; i++)
						{
							// Assigning through the indexer makes a duplicate id overwrite the
							// earlier entry instead of throwing. A null mivilinId does throw.
							m_npcDictionary[mivilinDataList[i].mivilinId] = mivilinDataList[i];
						}
					}

					if (decorationDataList != null
						&& decorationDataList.Count > 0)
					{
						for (int i = 0; i < decorationDataList.Count; i++)
						{
							m_npcDictionary[decorationDataList[i].mivilinId] = decorationDataList[i];
						}
					}

					if (otherNpcsList != null
						&& otherNpcsList.Count > 0)
					{
						for (int i = 0; i < otherNpcsList.Count; i++)
						{
							m_npcDictionary[otherNpcsList[i].mivilinId] = otherNpcsList[i];
						}
					}
				}

				return m_npcDictionary;
			}
		}

		public int2 GetTileSize(string npcTypeId)
		{
			MivilinData npcData = new MivilinData();
			// An unknown id logs an error and returns int2.zero.
			if (npcDictionary.TryGetValue(npcTypeId, out npcData))
			{
				return npcData.tileSize;
			}
			LogIt.Error(this, "Could not GetTileSize(" + npcTypeId + ")");
			return int2.zero;
		}
	}
}
