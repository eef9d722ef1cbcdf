using System;
using System.Collections.Generic;
using System.IO;
using QuameVio.ServerService;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// A/B test of the bubble count of story levels. The player's cohort is the game constant LEVEL_DATA_GROUP; the
    /// counts come from the CDN file LevelBubbleCounts.csv (row 0: "level" then cohort names; then one row per level
    /// number), in the layout of NpcItemPrices.csv. Without a count for the level, the level file's own count is used.
    /// </summary>
    public class ABTesting : MonoBehaviour
    {
        private const string CSV_FILENAME = "LevelBubbleCounts.csv";
        private const string DefaultCohort = "CONTROL";

        private static ABTesting m_instance;
        private List<string> m_header;
        private Dictionary<int, Dictionary<string, int>> m_bubbleCounts = new Dictionary<int, Dictionary<string, int>>();

        public static ABTesting Instance
        {
            get { return m_instance; }
        }

        private string cohort
        {
            get
            {
                string value;
                if (GameConstants.TryGetString(GameConstants.Keys.LevelDataGroup, out value) && !string.IsNullOrEmpty(value))
                {
                    return value;
                }
                return DefaultCohort;
            }
        }

        /// <summary>
        /// The bubble count of this level number for the player's cohort, or null to keep the level's own count.
        /// </summary>
        public int? GetBubbles(int levelNumber)
        {
            Dictionary<string, int> counts;
            if (!m_bubbleCounts.TryGetValue(levelNumber, out counts))
            {
                return null;
            }
            int count;
            if (counts.TryGetValue(cohort, out count) || counts.TryGetValue(DefaultCohort, out count))
            {
                return count;
            }
            return null;
        }

        void Start()
        {
            if (PriorityDownloadManager.Instance == null)
            {
                LogIt.Warn(this, "No download manager; levels keep their own bubble counts.");
                return;
            }
            PriorityDownloadManager.Instance.GetLocalPathAsync(new DownloadRequest(CSV_FILENAME, HandleDownloadCallback));
        }

        void HandleDownloadCallback(CdnResult cdnResult)
        {
            if (!cdnResult.Success || string.IsNullOrEmpty(cdnResult.LocalPath) || !File.Exists(cdnResult.LocalPath))
            {
                LogIt.Warn(this, "No " + CSV_FILENAME + "; levels keep their own bubble counts. " + cdnResult.Error);
                return;
            }
            try
            {
                m_bubbleCounts.Clear();
                fgCSVReader.LoadFromFile(cdnResult.LocalPath, ReadCSV);
            }
            catch (Exception e)
            {
                LogIt.Error(this, e.Message);
            }
        }

        void ReadCSV(int lineIndex, List<string> line)
        {
            if (lineIndex == 0)
            {
                m_header = new List<string>(line);
                return;
            }
            int levelNumber;
            if (line.Count == 0 || !int.TryParse(line[0], out levelNumber))
            {
                return;
            }
            var counts = new Dictionary<string, int>();
            for (int j = 1; j < m_header.Count && j < line.Count; ++j)
            {
                int count;
                if (!string.IsNullOrEmpty(m_header[j]) && int.TryParse(line[j], out count))
                {
                    counts[m_header[j]] = count;
                }
            }
            m_bubbleCounts[levelNumber] = counts;
        }

        [RuntimeInitializeOnLoadMethod]
        static void CreateInstance()
        {
            var instanceGameObject = new GameObject("ABTesting");
            m_instance = instanceGameObject.AddComponent<ABTesting>();
            DontDestroyOnLoad(instanceGameObject);
        }
    }
}
