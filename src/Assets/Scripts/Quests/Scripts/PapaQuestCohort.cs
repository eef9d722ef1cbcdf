/*
 * Holds one named cohort of quest definitions and looks them up by ID or reorders them.
 * GetMissionInfo scans papaMissions in order and returns the first entry whose ID matches. It logs
 * and returns null for an empty ID, a null or empty list, or no match, and in the no-match case
 * the error lists every ID via GetMissionIdsInThisCohort. Sort rearranges the same list in place,
 * so later lookups see the new order.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QuameVio.Lannodex
{
    [System.Serializable]
    public class PapaQuestCohort
    {
        public bool drawer;
        /// <summary>
        /// Defaults to CONTROL, the same name PapaQuestDatabase.GetMissionInfo uses as its default
        /// and fallback cohort.
        /// </summary>
        public string name = "CONTROL";
        public List<PapaQuestData> papaMissions = new List<PapaQuestData>();

        public PapaQuestCohort()
        {
        }

        public PapaQuestData GetMissionInfo(string papaMissionId)
        {
            if (string.IsNullOrEmpty(papaMissionId))
            {
                LogIt.Error(this, "Cannot GetMissioninfo for papaMissionId " + papaMissionId);
                return null;
            }

            if (papaMissions == null || papaMissions.Count <= 0)
            {
                LogIt.Warn(this, "Missing papaMissions");
                return null;
            }

            int i;

            for (i = 0; i < papaMissions.Count; ++i)
            {
                // Plain string equality, so case must match exactly, and a duplicate ID resolves
                // to its earliest entry.
                if (papaMissions[i].ID == papaMissionId)
                {
                    return papaMissions[i];
                }
            }

            string cohortString = GetMissionIdsInThisCohort();
            string count = (papaMissions != null) ? papaMissions.Count.ToString() : "null";
            LogIt.Error(this, "Could not find " + papaMissionId + " in papaMissions for cohort " + name + " which has papaMissionsCount " + count + ". papaMissionIdsInThisCohort: " + cohortString);

            return null;
        }

        private string GetMissionIdsInThisCohort()
        {
            if (papaMissions == null || papaMissions.Count <= 0)
            {
                return string.Empty;
            }

            string missionString = string.Empty;

            for (int i = 0; i < papaMissions.Count; ++i)
            {
                // Separators go between IDs but not after the last, so IDs a, b, c yield "a, b,
                // c".
                missionString += papaMissions[i].ID;

                if (i < papaMissions.Count - 1)
                {
                    missionString += ", ";
                }
            }

            return missionString;
        }

        public void Sort()
        {
            // By id, descending
            bool loop = true;
            while (loop)
            {
                loop = false;
                for (int i = 1; i < papaMissions.Count; ++i)
                {
                    // Each pass moves larger IDs forward until no swap occurs; string.Compare
                    // without options compares by the current culture.
                    if (string.Compare(papaMissions[i].ID, papaMissions[i - 1].ID) > 0)
                    {
                        PapaQuestData temp = papaMissions[i - 1];
                        papaMissions[i - 1] = papaMissions[i];
                        papaMissions[i] = temp;
                        loop = true;
                    }
                }
            }

            // Sort by level required
            loop = true;
            while (loop)
            {
                loop = false;
                for (int i = 1; i < papaMissions.Count; ++i)
                {
                    // Swapping only on a strictly greater level keeps equal levels in the ID order
                    // from the first pass: levels 2, 5, 2 with IDs a, b, c end as b (5), c (2), a
                    // (2).
                    if (papaMissions[i].requiredLevel > papaMissions[i - 1].requiredLevel)
                    {
                        PapaQuestData temp = papaMissions[i - 1];
                        papaMissions[i - 1] = papaMissions[i];
                        papaMissions[i] = temp;
                        loop = true;
                    }
                }
            }
        }
    }
}
