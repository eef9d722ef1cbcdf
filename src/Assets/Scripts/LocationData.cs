/*
 * Indexes location entries by id from a ScriptableObject container in Resources, behind a
 * singleton built on first access. The constructor skips entries with empty ids, lets a repeated
 * id keep its last entry, and takes the first valid id as the default. Path lookups log and return
 * null for empty or unknown ids. IsValidLocationId returns false without logging.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LocationData
{
    public string locationId;
    public string BackgroundResourcesPath;
    public string serverFileName;
}

public class LocationDataContainer : ScriptableObject
{
    public LocationData[] locations;
}

public class LocationDatabase
{
    private static LocationDatabase m_instance;

    // This is the specific path and filename that LocationDataContainer was built to be loaded at. Do not rename this without changing this script.
    private const string dataContainerResourcesPath = "LocationDataContainer";

    /// <summary>
    /// Filled only by the constructor. It stays empty when the container is null or has no entries,
    /// so every lookup then fails.
    /// </summary>
    private Dictionary<string, LocationData> m_locationDictionary = new Dictionary<string, LocationData>();

    public LocationDatabase(LocationDataContainer locationData)
    {
        if (locationData == null)
        {
            LogIt.Error(GetType().Name, "null locationData");
            return;
        }

        if (locationData.locations.Length <= 0)
        {
            LogIt.Error(GetType().Name, "empty locationData");
            return;
        }

        for (int i = 0; i < locationData.locations.Length; i++)
        {
            LocationData ld = locationData.locations[i];

            if (string.IsNullOrEmpty(ld.locationId))
            {
                LogIt.Error(GetType().Name, "null ld.locationId");
                continue;
            }

            // Set only once, from the first entry with a non-empty id. For example, ids "", "a",
            // "b" give "a" as the default.
            if (string.IsNullOrEmpty(defaultLocationId))
            {
                defaultLocationId = ld.locationId;
            }

            // Indexer assignment rather than Add, so a repeated id overwrites the earlier entry
            // instead of throwing.
            m_locationDictionary[ld.locationId] = ld;
        }

        if (m_locationDictionary.Count <= 0)
        {
            LogIt.Error(GetType().Name, "empty m_locationDictionary");
        }
    }

    public static LocationDatabase instance
    {
        get
        {
            // Built once. If construction only logged errors, the empty instance is kept and never
            // rebuilt.
            if (m_instance == null)
            {
                m_instance = CreateSingletonInstance();
                if (m_instance == null)
                {
                    LogIt.Error(typeof(LocationDatabase).Name, "CreateSingletonInstance returned null");
                }
            }
            return m_instance;
        }
    }

    private static LocationDatabase CreateSingletonInstance()
    {
        // Resources.Load returns null when no LocationDataContainer exists at that path. The
        // constructor then logs and leaves the database empty.
        LocationDataContainer locationDataContainer = Resources.Load<LocationDataContainer>(dataContainerResourcesPath);
        LocationDatabase db = new LocationDatabase(locationDataContainer);
        return db;
    }

    /// <summary>
    /// Remains null when no entry has a non-empty id.
    /// </summary>
    public string defaultLocationId { get; private set; }

    public string GetServerFileName(string locationId)
    {
        if (string.IsNullOrEmpty(locationId))
        {
            LogIt.Error(GetType().Name, "GetServerFileName received a null or empty locationId");
            return null;
        }

        LocationData ld;
        if (m_locationDictionary.TryGetValue(locationId, out ld))
        {
            return ld.serverFileName;
        }
        else
        {
            LogIt.Error(GetType().Name, "Could not find server path for locationId " + locationId);
            return null;
        }
    }

    public List<string> GetLocationIdList()
    {
        // Returns a fresh copy of the keys, so changing the list does not affect the dictionary.
        return new List<string>(m_locationDictionary.Keys);
    }

    public string GetResourcesPath(string locationId)
    {
        if (string.IsNullOrEmpty(locationId))
        {
            LogIt.Error(GetType().Name, "GetResourcesPath received a null or empty locationId");
            return null;
        }

        LocationData ld;
        if (m_locationDictionary.TryGetValue(locationId, out ld))
        {
            return ld.BackgroundResourcesPath;
        }
        else
        {
            LogIt.Error(GetType().Name, "Could not find resources path for locationId " + locationId);
            return null;
        }
    }

    public bool IsValidLocationId(string locationId)
    {
        if (string.IsNullOrEmpty(locationId))
        {
            return false;
        }
        // Keys match case-sensitively, using the dictionary's default string comparer.
        return m_locationDictionary.ContainsKey(locationId);
    }
}
