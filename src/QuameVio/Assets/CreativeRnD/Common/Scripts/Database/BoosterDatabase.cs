/*
 * Holds the configured booster entries in a ScriptableObject asset and answers lookups by booster
 * type or by unlock level. Every query first calls Init, which builds two dictionaries from the
 * array once and then reuses them. Prices come from game constants rather than the entries.
 * Missing data falls back to fixed values: int.MaxValue for cost, -1 for required level, empty
 * strings for text, and locked for lock checks.
 */
namespace QuameVio.Lannodex
{
    using QuameVio.Frameworks.Localization;
    using System.Collections.Generic;
    using UnityEngine;

    public class BoosterDatabase : ScriptableObject
    {
        public BoosterData[] boosters;

        private Dictionary<BoosterType, BoosterData> m_boosterDictionary;

        private Dictionary<int, BoosterType> m_boostersByUnlock;

        public int GetCoinCost(BoosterType boost)
        {
            this.Init();
            // The key is the uppercased enum name, so a booster value named Foo reads the constant
            // BOOSTERPRICE_FOO.
            var constKey = "BOOSTERPRICE_" + boost.ToString().ToUpper();
            int price = 0;

            if (GameConstants.TryGetInt(constKey, out price))
            {
                return price;
            }

            // No such price.
            LogIt.Error("BoosterDatabase", "Cannot GetCoinCost for " + boost);
            // A missing price is reported as the highest possible int cost.
            return int.MaxValue;
        }

        public string GetLocalizedName(BoosterType boost)
        {
            this.Init();
            BoosterData bData;

            if (m_boosterDictionary.TryGetValue(boost, out bData))
            {
                return Localization.GetText(bData.nameLocalizationId);
            }

            // No such booster.
            LogIt.Error("BoosterDatabase", "Cannot find bData for " + boost);
            return string.Empty;
        }

        public int GetRequiredLevelToComplete(BoosterType boost)
        {
            this.Init();
            BoosterData bData;

            if (m_boosterDictionary.TryGetValue(boost, out bData))
            {
                return bData.levelNumberCompletedToUnlock;
            }

            // No such booster.
            LogIt.Error("BoosterDatabase", "Unable to find bData for " + boost);
            return -1;
        }

        /// <summary>
        /// Runs the build at most once per asset instance while boosters is set, because a non-null
        /// dictionary marks the build as done.
        /// </summary>
        private void Init()
        {
            if (boosters == null)
            {
                return;
            }

            if (m_boosterDictionary != null)
            {   
                return;
            }

            m_boosterDictionary = new Dictionary<BoosterType, BoosterData>();
            m_boostersByUnlock = new Dictionary<int, BoosterType>();
            // An empty array logs an error but still leaves empty dictionaries behind, so later
            // lookups simply report the booster as missing.
            if (boosters == null || boosters.Length <= 0)
            {
                LogIt.Error("BoosterDatabase", "Received null or empty boosters");
            }

            for (int i = 0; i < boosters.Length; i++)
            {
                BoosterData b = boosters[i];
                // Entries typed None are skipped, so None can never be found in either map.
                if (b.boosterType == BoosterType.None)
                {
                    LogIt.Error("BoosterDatabase", "Encountered BoosterType.None");
                    continue;
                }
                
                // Duplicates overwrite earlier entries. If two boosters share an unlock level,
                // only the later one is returned by GetBoosterTypeByUnlockLevel.
                m_boosterDictionary[b.boosterType] = b;
                m_boostersByUnlock[b.levelNumberCompletedToUnlock] = b.boosterType;
            }
        }

        public string GetLocalizedDescription(BoosterType boost)
        {
            this.Init();
            BoosterData bData;

            if (m_boosterDictionary.TryGetValue(boost, out bData))
            {
                return Localization.GetText(bData.descriptionLocalizationId);
            }
            // Unlike the name lookup, a missing description returns an empty string without
            // logging.
            return string.Empty;
        }

        public bool HasBoosterData(BoosterType booster)
        {
            this.Init();
            return m_boosterDictionary.ContainsKey(booster);
        }

        public bool BoosterIsLocked(BoosterType booster, int highestLevelNumberCompleted)
        {
            this.Init();
            BoosterData bData = new BoosterData();

            if (m_boosterDictionary.TryGetValue(booster, out bData))
            {
                // Example: with an unlock level of 10, a highest completed level of 9 gives locked
                // and 10 gives unlocked.
                return highestLevelNumberCompleted < bData.levelNumberCompletedToUnlock;
            }

            // No such booster.
            LogIt.Error("BoosterDatabase", "Cannot find bData for " + booster);
            // Unknown boosters are treated as locked.
            return true;
        }

        public BoosterType GetBoosterTypeByUnlockLevel(int unlockLevel)
        {
            this.Init();

            BoosterType bType;
            // If no booster unlocks at that level, the result is BoosterType.None.
            if (!m_boostersByUnlock.TryGetValue(unlockLevel, out bType))
            {
                bType = BoosterType.None;
            }

            return bType;
        }
    }
}
