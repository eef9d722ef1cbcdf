/*
 * Gives game code level data by number through a static in-memory cache filled from downloaded
 * files or from bundled resources. GetLevelData checks the cache, then the download manager's
 * copy, then resources, and caches whatever it finds under a key built from the level number and
 * an optional structure-group constant. SyncLevelsFromServer goes through every playable level,
 * finds any version-specific downloaded .txt or .bytes file, and reloads it into the same cache
 * under the unversioned key. After a sync, later GetLevelData calls return the server data instead
 * of reading the resources again.
 */
using System.Collections.Generic;
using UnityEngine;
using QuameVio.BubbleShooter;
using QuameVio.ServerService;
using Application = UnityEngine.Application;
using Exception = System.Exception;
using System;
using System.Text;
using System.IO;

namespace QuameVio.Lannodex
{
    public static class LevelDatabase
    {
        /// <summary>
        /// Keyed by "level_" + number + structure group, for example "level_12_b" for level 12 with
        /// group "_b", or "level_12" with no group; shared by every caller.
        /// </summary>
        private static readonly Dictionary<string, ILevelData> m_loadedLevels = new Dictionary<string, ILevelData>();

        public static ILevelData GetLevelData(int levelNumber)
        {
            ILevelData lData = null;

            string structureGroup = string.Empty;
            // Any group suffix comes only from the constants; when they are not loaded the key is
            // just "level_" plus the number.
            if(GameConstants.ConstantsLoaded && GameConstants.TryGetString("LEVEL_STRUCTURE_GROUP", out structureGroup))
            {
            }

            string levelFileName = "level_" + levelNumber + structureGroup;

            if (m_loadedLevels.TryGetValue(levelFileName, out lData))
            {
                Validate(lData);
                return lData;
            }

            // The download manager's copy is tried before resources, so a downloaded level
            // replaces the bundled one of the same key.
            if (TryGetFromDisk(levelFileName, out lData))
            {
                m_loadedLevels[levelFileName] = lData;
                Validate(lData);
                return lData;
            }

            // Resources are looked up without the group suffix, but the result is cached under the
            // suffixed key.
            if(TryGetFromResources(levelNumber, out lData))
            {
                // just loaded from resources - save it to m_loadedLevels
                m_loadedLevels[levelFileName] = lData;
                Validate(lData);
                return lData;
            }

            LogIt.Error("LevelDatabase", "Unable to find level for levelNumber " + levelNumber);
            return null;
        }

        private static void Validate(ILevelData lData)
        {
            // do nothing
        }

        /// <summary>
        /// Only levels 1 to MaxLevelNumber are synced; files for higher numbers stay unread.
        /// </summary>
        public static void SyncLevelsFromServer()
        {
            StringBuilder levelFileKeyString = new StringBuilder();
            StringBuilder localLevelPathString = new StringBuilder();

            int maxLevelNumber = MaxPlayableLevel.MaxLevelNumber;
            string structureGroup = string.Empty;
            if (GameConstants.ConstantsLoaded)
            {
                GameConstants.TryGetString("LEVEL_STRUCTURE_GROUP", out structureGroup);
            }

            // An empty version becomes "0.0.0", and a string that Version cannot parse, such as
            // "1" with a single part, falls back to 0.0.0. In both cases the major version is 0
            // and no suffix is added.
            string strVersion = Application.version.Trim();
            if (string.IsNullOrEmpty(strVersion))
            {
                LogIt.Error("LevelDatabase", "Unexpected appVersionString " + strVersion);
                strVersion = "0.0.0";
            }

            Version appVersion;
            try
            {
                appVersion = new Version(strVersion);
            }
            catch (Exception e)
            {
                LogIt.Error("LevelDatabase", "Unable to parse appVersionString " + strVersion + ". Received " + e + ": " + e.Message);
                appVersion = new Version(0, 0, 0);
            }

            // Only major and minor go into the suffix: app version "1.10.3" gives "_1.10", so
            // level 7 looks for "level_7_1.10.txt" and "level_7_1.10.bytes".
            string versionSuffix = string.Empty;
            if (appVersion.Major != 0)
            {
                versionSuffix = "_" + appVersion.Major +
                                "." + appVersion.Minor;
            }

            // the initiator of updates to the database
            for (int levelNumber = 1; levelNumber <= maxLevelNumber; levelNumber++)
            {
                // check for version specific file
                levelFileKeyString = new StringBuilder();
                String levelFileKey = levelFileKeyString.Append("level_")
                    .Append(levelNumber)
                    .Append(structureGroup).ToString();

                // build the proposed local txt file path
                localLevelPathString = new StringBuilder();
                String localLevelPath = localLevelPathString.Append(levelFileKey)
                    .Append(versionSuffix)
                    .Append(".txt").ToString();

                string path = DownloadManager.GetLocalPath(localLevelPath);
                if (!string.IsNullOrEmpty(path))
                {
                    UpdateLevelDataFromServer(path, levelFileKey);
                }

                // clean out the string builder
                localLevelPathString = new StringBuilder();

                localLevelPath = localLevelPathString.Append(levelFileKey)
                    .Append(versionSuffix)
                    .Append(".bytes").ToString();

                // Both extensions are checked; if both exist, the .bytes pass runs second and its
                // result overwrites the cache entry.
                path = DownloadManager.GetLocalPath(localLevelPath);
                if (!string.IsNullOrEmpty(path))
                {
                    UpdateLevelDataFromServer(path, levelFileKey);
                }
            }
        }

        /// <summary>
        /// Reloads a downloaded level by its versioned file name without extension, for example
        /// "level_7_1.10". It stores the result under the unversioned fileKey so GetLevelData's
        /// cache lookup finds it. Missing files, names not starting with "level_", or failed loads
        /// leave the cache unchanged.
        /// </summary>
        private static void UpdateLevelDataFromServer(string path, string fileKey)
        {
            if (!File.Exists(path))
            {
                LogIt.Warn("LevelDatabase", "Level data does not exist in path :" + path);
                return;
            }

            if (string.IsNullOrEmpty(path))
            {
                LogIt.Error("LevelDatabase", "null path received");
                return;
            }

            string fileName = null;
            try
            {
                fileName = Path.GetFileNameWithoutExtension(path);
            }
            catch (Exception e)
            {
                LogIt.Error("LevelDatabase", "Got " + e + ": " + e.Message);
                return;
            }

            if (!fileName.StartsWith("level_"))
            {
                LogIt.Error("LevelDatabase", "filename is " + fileName);
                return;
            }

            ILevelData newLevel = null;
            if (TryGetFromDisk(fileName, out newLevel))
            {
                if (newLevel == null)
                {
                    LogIt.Error("LevelDatabase", "got null newLevel");
                    return;
                }
                m_loadedLevels[fileKey] = newLevel;
            }
        }

        /// <summary>
        /// Succeeds only when the loader reports success and gives a non-null level; otherwise
        /// lData is null.
        /// </summary>
        private static bool TryGetFromResources(int levelNumber, out ILevelData lData)
        {
            // since the file name loaded from disk needs to reflect the levelNumber,
            // use the levelNumber to build the file name
            string levelFileName = "level_" + levelNumber;

            ILevelData levelData;
            if (LevelLoader.Instance.TryLoadFromResources(levelFileName, out levelData))
            {
                lData = levelData;
                return lData != null;
            }

            lData = null;
            return false;
        }

        /// <summary>
        /// Resolves the singleton on every access instead of keeping a reference.
        /// </summary>
        private static IDownloadManager DownloadManager
        {
            get
            {
                return ServerService.DownloadManager.Instance;
            }
        }

        /// <summary>
        /// Logs every attempt and, like TryGetFromResources, returns true only for a non-null
        /// result from the loader.
        /// </summary>
        private static bool TryGetFromDisk(string levelFileName, out ILevelData lData)
        {
            LogIt.Log("LevelDatabase", "TryGetFromDisk(" + levelFileName + ", out ILevelData)");

            ILevelData levelData;
            if (LevelLoader.Instance.TryLoadFromDownloadManager(levelFileName, out levelData))
            {
                lData = levelData;
                return lData != null;
            }

            lData = null;
            return false;
        }
    }
}
