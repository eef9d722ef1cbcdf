/*
 * Stores quest definitions grouped into cohorts as a Unity asset and resolves them by cohort name
 * and quest ID. PapaQuestData is a serializable record with no logic of its own. PapaQuestDatabase
 * picks the first cohort whose name matches and either returns that cohort's list or hands the ID
 * search to PapaQuestCohort.GetMissionInfo. The asset can be written to and read back from an
 * encrypted JSON file, and loading overwrites this instance's fields in place.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QuameVio.Lannodex
{
    [System.Serializable]
    public class PapaQuestData
    {
        public string ID;
        public string blurbID;
        public bool drawer;
        public PapaMissionType missionType;
        public List<string> superType = new List<string>();
        public List<int> superSelect = new List<int>();
        public List<QuameVio.BubbleShooter.BubbleColorMask> color = new List<BubbleShooter.BubbleColorMask>();
        public int requiredLevel;
        public string questIcon;
        public string rewardIcon;

        public int amount;
        public List<int> rewardTiers = new List<int>();

        public int durationDays;
        public int durationHours;
        public int extentionHours;
        public int baseExtentionCost;
        public int basePayToWinCost;
    }

    public class PapaQuestDatabase : ScriptableObject
    {
        public List<PapaQuestCohort> cohorts = new List<PapaQuestCohort>();
        
        /// <summary>
        /// Returns the cohort's own list rather than a copy, so a caller's edits change the asset;
        /// on failure it returns a new empty list instead of null.
        /// </summary>
        public List<PapaQuestData> GetPapaQuestsForCohort(string cohortName)
        {
            if (cohorts == null || string.IsNullOrEmpty(cohortName))
            {
                LogIt.Error(this, "missing cohorts or cohortName");
                return new List<PapaQuestData>();
            }

            for (int i = 0; i < cohorts.Count; ++i)
            {
                if (cohorts[i].name != cohortName)
                {
                    continue;
                }

                return cohorts[i].papaMissions;
            }

            LogIt.Error(this, "Could not find cohortName " + cohortName);
            return new List<PapaQuestData>();
        }

        [System.Obsolete("Use GetPapaQuestsForCohort(string) instead.")]
        public List<PapaQuestData> papaMissions(int currentCohort)
        {
            if (cohorts == null || cohorts.Count <= 0)
            {
                Debug.LogWarning("MissionDatabase doesn't seem to have any Cohorts.");
                return null;
            }

            // An index at or past Count returns null with a warning; otherwise the cohort's list
            // itself is returned.
            if (cohorts.Count <= currentCohort)
            {
                Debug.LogWarning("MissionDatabase doesn't seem to contain Cohort " + currentCohort + ".");
                return null;
            }

            return cohorts[currentCohort].papaMissions;
        }

        // The cohort defaults to CONTROL.
        public PapaQuestData GetMissionInfo(string papaMissionId, string cohortName = "CONTROL")
        {
            if (string.IsNullOrEmpty(papaMissionId))
            {
                LogIt.Error(this, "missing papaMissionId");
                return null;
            }            
            
            if (cohorts == null || cohorts.Count <= 0)
            {
                LogIt.Error(this, "Missing cohorts");
                return null;
            }

            for (int i = 0; i < cohorts.Count; ++i)
            {
                if (cohorts[i].name != cohortName)
                    continue;
                
                PapaQuestData missionData = cohorts[i].GetMissionInfo(papaMissionId);
                
                // A missing ID in a non-CONTROL cohort retries once in CONTROL, and that call
                // stops there because its cohortName is CONTROL. An unknown cohort name skips this
                // fallback and reaches the error at the end.
                if (missionData == null)
                {
                    LogIt.Error(this, "Could not find papaMissionId " + papaMissionId + " for cohortName " + cohortName);
                    
                    // Backup plans...
                    if (cohortName != "CONTROL")
                        return GetMissionInfo(papaMissionId, "CONTROL");

                    return null;
                }
                
                // Success!
                return missionData;
            }
            
            LogIt.Error(this, "GetMissionInfo could not find cohortName " + cohortName);
            return null;
        }

        public void SaveToJson(string filename)
        {
            // JsonUtility serializes the asset's serializable fields, here the cohorts list,
            // before the text is encrypted.
            string jsonString = JsonUtility.ToJson(this);
            jsonString = Encryption.Encrypt(jsonString);

            // Appends .json to filename, while LoadFromJson reads filename as given, so saving "X"
            // pairs with loading "X.json".
            System.IO.File.WriteAllText(filename + ".json", jsonString);
        }

        public void LoadFromJson(string filename)
        {
            string jsonString = System.IO.File.ReadAllText(filename);
            jsonString = Encryption.Decrypt(jsonString);

            // Replaces this asset's field values instead of creating a new object, so the
            // decrypted text must follow the layout SaveToJson writes.
            JsonUtility.FromJsonOverwrite(jsonString, this);
        }

        [ContextMenu("Test JSON Load")]
        public void TestLoadFromJson() {
            LoadFromJson("PapaQuestDatabase.json");
        }
    }
}
