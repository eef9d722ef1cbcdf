/*
 * Holds the collection locations as a Unity ScriptableObject. It is loaded from Resources on first
 * access and then overwritten from JSON if DownloadManager has a local file for m_cdnFilename.
 * Queries match location ids against m_locations. A location is unlocked when the player's
 * highestLevelCompletedIndex plus one reaches the location's RequiredLevelNumber. The order of
 * m_locations sets the order for next and previous lookups and picks the fallback entry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuameVio.ServerService;

namespace QuameVio.Lannodex.Collection
{
	public class CollectionLocationDatabase : ScriptableObject
    {
        /// <summary>
        /// Order matters: GetNextLocation and GetPrevLocation step through this array, and its
        /// first entry is the last-resort fallback.
        /// </summary>
        [SerializeField] private CollectionLocationData[] m_locations;

        public const string INVENTORYLOCATION = "INVENTORY";
        public const string DEFAULTLOCATION = "villageLocation";

        //------------------------------------------------------------------------------
        #region Cdn
        //------------------------------------------------------------------------------

        [SerializeField] private string m_cdnFilename = "CollectionLocationDatabase.json";

        #endregion

        /// <summary>
        /// Being private, it blocks direct construction; the instance comes from Resources in
        /// Instance.
        /// </summary>
        private CollectionLocationDatabase()
		{
			// deliberately left blank to prevent direct instantiation of objects.
		} 
		
        private static CollectionLocationDatabase MInstance;

        public static CollectionLocationDatabase Instance
        {
            get 
            { 
			    // If loading fails, the error is logged and null is returned; MInstance stays
			    // null, so the next access tries again.
			    if (MInstance == null)
			    {
                    MInstance = Resources.Load<CollectionLocationDatabase>("CollectionLocationDatabase");
                    if (MInstance == null)
                    {
                        LogIt.Error(nameof(CollectionLocationDatabase), "Unable to load CollectionLocationDatabase from Resources.");
                    }
                    else
                    {
                        // default CollectionLocationDatabase loaded correctly, now check the cdn for 
                        string latestJson = Instance.GetLatestJson();
                        if (!string.IsNullOrEmpty(latestJson))
                        {
                            Instance.LoadJson(latestJson);
                        }
                    }
			    }
                return MInstance; 
            }
        }

        private string GetLatestJson()
        {
            if (string.IsNullOrEmpty(m_cdnFilename))
            {
                LogIt.Error(this, "Cannot GetLatestJson of a null or empty filename");
                return null;
            }

            string localPath = DownloadManager.Instance.GetLocalPath(m_cdnFilename);
            if (string.IsNullOrEmpty(localPath))
            {
                LogIt.Warn(this, "DownloadManager does not have a local path for m_cdnFilename " + m_cdnFilename);
                return null;
            }

            return File.ReadAllText(localPath);
        }

        public void LoadJson(string json)
        {
            // FromJsonOverwrite writes only the serialized fields present in the JSON onto this
            // asset, such as m_locations; fields absent from the JSON keep their values.
            JsonUtility.FromJsonOverwrite(json, this);
        }

        public string ToJson()
        {
            return JsonUtility.ToJson(this);
        }


		/// <summary>
		/// First collects the unlocked locations in array order, then returns the one after
		/// currentLocation, wrapping to the start. With unlocked [a, b, c], b gives c and c gives
		/// a. If currentLocation is locked or unknown, it logs and returns the first unlocked id,
		/// or m_locations[0] when nothing is unlocked.
		/// </summary>
		public string GetNextLocation(string currentLocation, LannodexPlayerData pData)
        {
            if (m_locations == null || m_locations.Length <= 0)
            {
                LogIt.Error(this, "Missing m_locations");
                return null;
            }

            List<CollectionLocationData> unlockedLocations = new List<CollectionLocationData>();
            for (int i = 0; i < m_locations.Length; i++) 
            {
                if (IsUnlocked(m_locations[i], pData)) 
                {
                    unlockedLocations.Add(m_locations[i]);
                }
            }

            for (int i = 0; i < unlockedLocations.Count; i++) 
			{
			    CollectionLocationData tempLocation = unlockedLocations[i];
                if (tempLocation.Id == currentLocation) 
				{
					if (i + 1 < unlockedLocations.Count) 
					{
						CollectionLocationData foundLocation = unlockedLocations[i + 1];
						return foundLocation.Id;
					}
                    else 
					{
						CollectionLocationData foundLocation = unlockedLocations[0];
						return foundLocation.Id;
					}
				}
			}

            LogIt.Error(this, "Unable to find location following " + currentLocation);
			if (unlockedLocations.Count > 0)
			{
				return unlockedLocations[0].Id;
			}
			return m_locations[0].Id;
		}

        public static bool IsUnlocked(CollectionLocationData location, LannodexPlayerData pData)
        {
            if (pData == null)
			{
                LogIt.Error(nameof(CollectionLocationDatabase), "unable to find player data");
                return false;
			}

            // For example, an index of 9 becomes 10, which unlocks every location whose
            // RequiredLevelNumber is 10 or less. With null pData, every location reads as locked.
            int currentHighestCompletedLevel = pData.highestLevelCompletedIndex + 1;
			if (currentHighestCompletedLevel >= location.RequiredLevelNumber) 
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ids come back in m_locations order, which matches the order GetNextLocation cycles
        /// through.
        /// </summary>
        public List<string> GetAllUnlockedLocationIds(LannodexPlayerData pData)
        {
            List<string> ret = new List<string>();
            for (int i = 0; i < m_locations.Length; i++)
            {
                if (IsUnlocked(m_locations[i], pData)) 
                {
                    ret.Add(m_locations[i].Id);
                }
            }
            return ret;
        }

		/// <summary>
		/// Walks the full list, ignoring unlock state. When currentLocation is first or not found,
		/// currentIndex stays 0 and an empty string is returned.
		/// </summary>
		public string GetPrevLocation(string currentLocation)
		{
			string prevLocation = string.Empty;
			
			int currentIndex = 0;
			for(int i=0; i<m_locations.Length; i++)
			{
				if(m_locations[i].Id == currentLocation)
				{
					currentIndex = i;
					break;
				}
			}
			
			if(currentIndex > 0)
			{
				return m_locations.ElementAt(currentIndex-1).Id;
			}
			
			return prevLocation;
		}

		/// <summary>
		/// Returns null for an empty id or an unknown id; on duplicate ids the first match wins.
		/// </summary>
		public CollectionLocationData? GetLocationData(string locationId)
		{
			if (string.IsNullOrEmpty(locationId))
			{
				LogIt.Error(this, "Cannot find LocationData for a null or empty locationId");
				return null;
			}

			for (int i = 0; i < m_locations.Length; i++)
			{
				if (m_locations[i].Id == locationId)
				{
					return m_locations[i];
				}
			}

			LogIt.Error(this, "Cannot find LocationData for locationId " + locationId);
			return null;
		}

		/// <summary>
		/// Returns a new array, so reordering or replacing its slots does not affect m_locations.
		/// </summary>
		public CollectionLocationData[] GetAllLocations()
		{
			if (m_locations == null)
			{
				LogIt.Error(this, "null m_locations");
				return null;
			}

			CollectionLocationData[] ret = new CollectionLocationData[m_locations.Length];
			if (m_locations.Length > 0)
			{
				m_locations.CopyTo(ret, 0);
			}
			return ret;
		}
    }
}
