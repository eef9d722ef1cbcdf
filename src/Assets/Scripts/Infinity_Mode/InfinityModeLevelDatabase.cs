/*
 * Serves levels for the endless playlist by difficulty. The static constructor reads a level count
 * for each difficulty from a JSON resource and fills one shuffle bag per difficulty with the level
 * numbers 1..count. GetInfinityLevel maps the player's progress to a difficulty through a fixed
 * 20-step cycle. GetLevelData then draws from that difficulty's bag and skips numbers already in
 * the caller's played lists. GetLoadedLevelData builds the resource path, records the pick in
 * loadedInfinityLevelInfo as "Difficulty,level" and loads it; that string can later be passed back
 * to GetInfinityLevel to reload the same level.
 */
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{

    public static class InfinityModeLevelDatabase
    {

        /// <summary>
        /// Resources path, without extension, of the JSON text asset that holds the level count for
        /// each difficulty.
        /// </summary>
        public const string infinityLevelsInfoResourcesLoadPath = "LannodexLevelData/EndlessPlaylist/InfinityLevelsInfo";

        /// <summary>
        /// Set by GetLoadedLevelData to "Difficulty,level" (for example "Hard,12") for every level
        /// it tries to load. It is written before the load happens, so it changes even when loading
        /// fails.
        /// </summary>
        public static string loadedInfinityLevelInfo;

        /// <summary>
        /// Last value returned by GetInfinityLevel, null included; read back by
        /// GetCurrentInfinityLevelData.
        /// </summary>
        private static ILevelData m_currentLevelData;

        /// <summary>
        /// One bag per difficulty, each level number added once; built once in the static
        /// constructor and shared by every caller.
        /// </summary>
        private static readonly Dictionary<InfinityLevelDifficulty, ShuffleBag<int>> shuffleBags;

        /// <summary>
        /// Runs once, before the class is first used. If the JSON asset is missing, Resources.Load
        /// returns null and reading .text throws, which surfaces as a TypeInitializationException
        /// on any later use of the class.
        /// </summary>
        static InfinityModeLevelDatabase()
        {
            shuffleBags = new Dictionary<InfinityLevelDifficulty, ShuffleBag<int>>();

            TextAsset jsonInfo = Resources.Load<TextAsset>(infinityLevelsInfoResourcesLoadPath);
            InfinityLevelsJsonInfo levelInfo = JsonUtility.FromJson<InfinityLevelsJsonInfo>(jsonInfo.text);
            int easyLevelsCount = levelInfo.easyLevelsCount;
            int mediumLevelsCount = levelInfo.mediumLevelsCount;
            int hardLevelsCount = levelInfo.hardLevelsCount;
            shuffleBags.Add(InfinityLevelDifficulty.Easy, new ShuffleBag<int>(easyLevelsCount));
            shuffleBags.Add(InfinityLevelDifficulty.Medium, new ShuffleBag<int>(mediumLevelsCount));
            shuffleBags.Add(InfinityLevelDifficulty.Hard, new ShuffleBag<int>(hardLevelsCount));

            // Level numbers start at 1 to match the level_N asset names, so a count of 3 adds 1, 2
            // and 3, each with weight 1.
            for (int i = 0; i < easyLevelsCount; i++)
            {
                shuffleBags[InfinityLevelDifficulty.Easy].Add(i + 1, 1);
            }
            for (int i = 0; i < mediumLevelsCount; i++)
            {
                shuffleBags[InfinityLevelDifficulty.Medium].Add(i + 1, 1);
            }
            for (int i = 0; i < hardLevelsCount; i++)
            {
                shuffleBags[InfinityLevelDifficulty.Hard].Add(i + 1, 1);
            }
        }

        /// <summary>
        /// Segments that GetLoadedLevelData joins into paths such as
        /// LannodexLevelData/EndlessPlaylist/HardLevels/level_4.
        /// </summary>
        const string InfinityLevelsPath = "LannodexLevelData/EndlessPlaylist/";
        const string EasyLevelsPath = "EasyLevels/";
        const string MediumLevelsPath = "MediumLevels/";
        const string HardLevelsPath = "HardLevels/";

        /// <summary>
        /// Returns a new level for the step after highestInfinityLevelPlayed. When
        /// currentInfinityLevelInfo holds a "Difficulty,level" string, it reloads that exact level
        /// instead and leaves levelsPlayed untouched. levelsPlayed must hold a list for every
        /// difficulty the cycle can pick, or the dictionary lookup in GetLevelData throws.
        /// </summary>
        public static ILevelData GetInfinityLevel(int highestInfinityLevelPlayed, ref Dictionary<InfinityLevelDifficulty, List<int>> levelsPlayed, string currentInfinityLevelInfo = "")
        {
            ILevelData levelData = null;
            if (string.IsNullOrEmpty(currentInfinityLevelInfo))
            {
                // Maps progress onto a 20-step cycle: 23 gives 23 % 20 + 1 = 4, which picks
                // Medium. In one cycle Easy comes at steps 1 and 10, Medium at 2, 4, 7, 11, 14 and
                // 17, and Hard at the other twelve. A negative value yields 0 or less and falls
                // through to the final else, which picks Easy.
                int highestInfinityLevelPlayedMod = (highestInfinityLevelPlayed % 20) + 1;
                if (highestInfinityLevelPlayedMod == 1)
                {
                    levelData = GetLevelData(InfinityLevelDifficulty.Easy, ref levelsPlayed);
                }
                else if (highestInfinityLevelPlayedMod == 2)
                {
                    levelData = GetLevelData(InfinityLevelDifficulty.Medium, ref levelsPlayed);
                }
                else if (highestInfinityLevelPlayedMod == 3)
                {
                    levelData = GetLevelData(InfinityLevelDifficulty.Hard, ref levelsPlayed);
                }
                else if (highestInfinityLevelPlayedMod == 4)
                {
                    levelData = GetLevelData(InfinityLevelDifficulty.Medium, ref levelsPlayed);
                }
                else if (highestInfinityLevelPlayedMod == 5)
                {
                    levelData = GetLevelData(InfinityLevelDifficulty.Hard, ref levelsPlayed);
                }
                else if (highestInfinityLevelPlayedMod == 6)
                {
                    levelData = GetLevelData(InfinityLevelDifficulty.Hard, ref levelsPlayed);
                }
                else if (highestInfinityLevelPlayedMod == 7)
                {
                    levelData = GetLevelData(InfinityLevelDifficulty.Medium, ref levelsPlayed);
                }
                else if (highestInfinityLevelPlayedMod == 8)
                {
                    levelData = GetLevelData(InfinityLevelDifficulty.Hard, ref levelsPlayed);
                }
                else if (highestInfinityLevelPlayedMod == 9)
                {
                    levelData = GetLevelData(InfinityLevelDifficulty.Hard, ref levelsPlayed);
                }
                else if (highestInfinityLevelPlayedMod == 10)
                {
                    levelData = GetLevelData(InfinityLevelDifficulty.Easy, ref levelsPlayed);
                }
                else if (highestInfinityLevelPlayedMod == 11)
                {
                    levelData = GetLevelData(InfinityLevelDifficulty.Medium, ref levelsPlayed);
                }
                else if (highestInfinityLevelPlayedMod == 12)
                {
                    levelData = GetLevelData(InfinityLevelDifficulty.Hard, ref levelsPlayed);
                }
                else if (highestInfinityLevelPlayedMod == 13)
                {
                    levelData = GetLevelData(InfinityLevelDifficulty.Hard, ref levelsPlayed);
                }
                else if (highestInfinityLevelPlayedMod == 14)
                {
                    levelData = GetLevelData(InfinityLevelDifficulty.Medium, ref levelsPlayed);
                }
                else if (highestInfinityLevelPlayedMod == 15)
                {
                    levelData = GetLevelData(InfinityLevelDifficulty.Hard, ref levelsPlayed);
                }
                else if (highestInfinityLevelPlayedMod == 16)
                {
                    levelData = GetLevelData(InfinityLevelDifficulty.Hard, ref levelsPlayed);
                }
                else if (highestInfinityLevelPlayedMod == 17)
                {
                    levelData = GetLevelData(InfinityLevelDifficulty.Medium, ref levelsPlayed);
                }
                else if (highestInfinityLevelPlayedMod == 18)
                {
                    levelData = GetLevelData(InfinityLevelDifficulty.Hard, ref levelsPlayed);
                }
                else if (highestInfinityLevelPlayedMod == 19)
                {
                    levelData = GetLevelData(InfinityLevelDifficulty.Hard, ref levelsPlayed);
                }
                else if (highestInfinityLevelPlayedMod == 20)
                {
                    levelData = GetLevelData(InfinityLevelDifficulty.Hard, ref levelsPlayed);
                }
                else
                {
                    levelData = GetLevelData(InfinityLevelDifficulty.Easy, ref levelsPlayed);
                }
            }
            else
            {
                // Expects the format that GetLoadedLevelData writes. Enum.Parse throws on an
                // unknown difficulty name and int.Parse throws on a non-numeric level; with no
                // comma the result stays null.
                string[] infoPart = currentInfinityLevelInfo.Split(',');
                if (infoPart.Length > 1)
                {
                    string strDifficulty = infoPart[0];
                    string strLevel = infoPart[1];
                    levelData = GetLoadedLevelData((InfinityLevelDifficulty)Enum.Parse(typeof(InfinityLevelDifficulty), strDifficulty), int.Parse(strLevel));
                }
            }

            // Stored even when null, in which case GetCurrentInfinityLevelData logs an error.
            m_currentLevelData = levelData;
            return levelData;
        }

        /// <summary>
        /// Returns the level most recently produced by GetInfinityLevel. It logs and returns null
        /// if none was produced or the last attempt gave null.
        /// </summary>
        public static ILevelData GetCurrentInfinityLevelData()
        {
            if (m_currentLevelData == null)
            {
                LogIt.Error("InfinityModeLevelDatabase", "The current level data value is not assigned.");
                return null;
            }
            return m_currentLevelData;
        }

        /// <summary>
        /// Picks a level number from the difficulty's bag that is not yet in levelsPlayed, loads it
        /// and records it as played. The list is changed in place, so the caller's dictionary
        /// carries the history from one call to the next.
        /// </summary>
        private static ILevelData GetLevelData(InfinityLevelDifficulty difficulty, ref Dictionary<InfinityLevelDifficulty, List<int>> levelsPlayed)
        {
            ILevelData levelData = null;

            // Clear all played levels when all levels were played
            if (shuffleBags[difficulty].Size == levelsPlayed[difficulty].Count)
            {
                levelsPlayed[difficulty].Clear();
            }

            // Prevent the loop if played level is already equal to the total number of levels in the bag.
            int totalIteration = shuffleBags[difficulty].Size + 10;
            // Caps the redraws at bag size plus 10. With 5 levels and 1, 2 and 3 already played,
            // up to 15 more draws are tried to reach 4 or 5 before the list is cleared.
            int currentIteration = 0;

            int randomLevel = shuffleBags[difficulty].Next();

            // Get the next bag level if it has already been selected.
            while (levelsPlayed[difficulty].Contains(randomLevel))
            {
                randomLevel = shuffleBags[difficulty].Next();

                currentIteration++;
                if (currentIteration >= totalIteration)
                {
                    // Clearing the list lets the last drawn number pass the check below, so a
                    // level is still chosen even when every draw hit a played number.
                    levelsPlayed[difficulty].Clear();
                    break;
                }
            }

            if (!levelsPlayed[difficulty].Contains(randomLevel))
            {
                if (shuffleBags[difficulty] != null)
                {
                    levelData = GetLoadedLevelData(difficulty, randomLevel);
                }

                // Recorded as played even if loading returned null, so a level whose asset fails
                // to load is still skipped until the list is cleared.
                levelsPlayed[difficulty].Add(randomLevel);
            }

            LogIt.Log("Loaded Infinity level :" + randomLevel + "---- Difficulty:" + difficulty.ToString());
            return levelData;
        }

        /// <summary>
        /// Builds the Resources path from difficulty and level, so Medium and 7 give
        /// LannodexLevelData/EndlessPlaylist/MediumLevels/level_7. It loads that path with a new
        /// LannodexLevelLoader and returns null if the loader reports failure.
        /// </summary>
        private static ILevelData GetLoadedLevelData(InfinityLevelDifficulty difficulty, int level)
        {
            string loadPath = InfinityLevelsPath;

            if (difficulty == InfinityLevelDifficulty.Easy)
            {
                loadPath = loadPath + EasyLevelsPath;
            }
            else if (difficulty == InfinityLevelDifficulty.Medium)
            {
                loadPath = loadPath + MediumLevelsPath;
            }
            else if (difficulty == InfinityLevelDifficulty.Hard)
            {
                loadPath = loadPath + HardLevelsPath;
            }

            // Written before the load so a caller can keep it and pass it back to GetInfinityLevel
            // to reload the same level.
            loadedInfinityLevelInfo = difficulty.ToString() + "," + level;
            loadPath = loadPath + "level_" + level;
            ILevelData levelData;
            ILevelLoader levelLoader = new LannodexLevelLoader();
            if (levelLoader.TryLoadFromResourcesPath(loadPath, out levelData))
            {
                return levelData;
            }
            return null;
        }
    }
}
