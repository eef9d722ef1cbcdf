using System;
using System.Collections.Generic;
using System.IO;
using QuameVio;
using UnityEngine;

/**
 * Description: A custom scriptible object which holds rewards
 */
[Serializable]
public class RewardData : IComparer<RewardData>
{
    [NonSerialized] public bool parentDrawer;
    [NonSerialized] public bool drawer;

    public string id;
    public int pool;
    public int requiredLevel;
    public int weight;
    public bool guaranteed;
    public bool oneshot;
    public List<BoosterTouple> boosters = new List<BoosterTouple>();
    public string icon;

    public RewardData()
    {
    }

    // Copy constructor
    public RewardData(RewardData other)
    {
        parentDrawer = other.parentDrawer;
        drawer = other.drawer;

        id = other.id;
        pool = other.pool;
        requiredLevel = other.requiredLevel;
        weight = other.weight;
        guaranteed = other.guaranteed;
        oneshot = other.oneshot;
        icon = other.icon;
        boosters = new List<BoosterTouple>(other.boosters);
    }

    public int Compare(RewardData a, RewardData b)
    {
        if (a != null && b != null) return string.Compare(a.id, b.id, StringComparison.Ordinal);
        return 0;
    }

    public override string ToString() => $"[RewardData (id {id})]";
}

[Serializable]
public class BoosterTouple : IComparer<BoosterTouple>
{
    public BoosterType booster;
    public int quantity;
    public string NPCID;
    public string iconOverride;

    public BoosterTouple()
    {
    }

    public BoosterTouple(BoosterType _booster, int _quantity, string _npcId = null, string _iconOverride = null)
    {
        booster = _booster;
        quantity = _quantity;
        NPCID = _npcId;
        iconOverride = _iconOverride;
    }

    public int Compare(BoosterTouple a, BoosterTouple b)
    {
        if (a != null && b != null) return a.booster.CompareTo(b.booster);
        return 0;
    }
}

[Serializable]
public class RewardDataVersion
{
    [NonSerialized] public bool drawer;
    public string version = "1.12";
    public List<RewardData> rewards = new List<RewardData>();

    public RewardDataVersion()
    {
        version = "UNVERSIONED";
        rewards = new List<RewardData>();
    }

    public RewardData GetReward(string rewardID)
    {
        if (rewards == null || rewards.Count <= 0)
        {
            LogIt.Warn("MissionDatabase doesn't seem to have any MissionInfos.");
            return null;
        }

        for (int i = 0; i < rewards.Count; i++)
        {
            if (rewards[i].id == rewardID)
            {
                return rewards[i];
            }
        }

        LogIt.Warn("Cannot find MissionInfo for " + (rewardID));
        return null;
    }

    public void Sort()
    {
        Sort(rewards);

        bool dirty = true;
        while (dirty)
        {
            dirty = false;
            for (int i = 1; i < rewards.Count; i++)
            {
                if (rewards[i].pool > rewards[i - 1].pool)
                {
                    RewardData temp = rewards[i - 1];
                    rewards[i - 1] = rewards[i];
                    rewards[i] = temp;
                    dirty = true;
                }
            }
        }
    }

    public void Sort<T>(List<T> listing) where T : IComparer<T>
    {
        bool dirty = true;
        while (dirty)
        {
            dirty = false;
            for (int i = 1; i < listing.Count; i++)
            {
                if (listing[i].Compare(listing[i], listing[i - 1]) > 0)
                {
                    T temp = listing[i - 1];
                    listing[i - 1] = listing[i];
                    listing[i] = temp;
                    dirty = true;
                }
            }
        }
    }
}

public class RewardDatabase : ScriptableObject
{
    public List<RewardDataVersion> versions = new List<RewardDataVersion>();
    public RewardDataVersion currentVersionData { get; private set; }

    public RewardData GetReward(string rewardID)
    {
        if (currentVersionData == null)
        {
            return null;
        }

        RewardData data = currentVersionData.GetReward(rewardID);
        if (data != null)
        {
            return data;
        }

        LogIt.Warn("Cannot find RewardData for " + rewardID);
        return null;
    }

    private void OnEnable()
    {
        SetCurrentVersionData();
    }

    private void SetCurrentVersionData()
    {
        if (versions == null || versions.Count == 0)
        {
            currentVersionData = null;
            return;
        }

        System.Version appVer = null;

        try
        {
            appVer = new System.Version(Application.version);
        }
        catch (Exception)
        {
            appVer = null;
        }

        if (appVer == null)
        {
            currentVersionData = versions[0];
            return;
        }

        System.Version currVer = null;
        RewardDataVersion currData = null;
        foreach (RewardDataVersion model in versions)
        {
            System.Version tempVer;
            if (!System.Version.TryParse(model.version, out tempVer))
            {
                continue;
            }
            if (tempVer > appVer)
            {
                continue;
            }

            if (currVer == null)
            {
                currVer = tempVer;
                currData = model;
            }
            else if (tempVer > currVer)
            {
                currVer = tempVer;
                currData = model;
            }
        }

        currentVersionData = currData;
    }

    public void SaveToJson(string filename)
    {
        string jsonData = JsonUtility.ToJson(this);
        jsonData = Encryption.Encrypt(jsonData);

        File.WriteAllText(filename + ".json", jsonData);
    }

    public void LoadFromJson(string filename)
    {
        string jsonData = File.ReadAllText(filename);
        jsonData = Encryption.Decrypt(jsonData);

        JsonUtility.FromJsonOverwrite(jsonData, this);
        SetCurrentVersionData();
    }

#if !UNITY_SWITCH && !UNITY_XBOXONE
    [ContextMenu("Test JSON Load")]
    public void TestLoadFromJson()
    {
        LoadFromJson("RewardDatabaseVersioned.json");
    }
#endif
}
