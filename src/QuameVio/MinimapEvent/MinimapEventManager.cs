/*
 * Serializable data for timed minimap events, grouped by cohort. A cohort owns a list of event
 * records, looks one up by exact ID and orders the list by required level and then ID. Each record
 * stores its start and end as text, parsed on first read with the invariant culture and cached. A
 * record also holds level files, localization text ids and download maps. The copy constructor
 * gives an independent copy, so edits to its collections do not reach the source.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using UnityEngine;
using QuameVio.Game;
using UnityEngine.Networking;

namespace QuameVio.MinimapEvent
{
    [Serializable]
    public class MinimapEventCohort
    {
        public bool drawer = false;
        public string name = "CONTROL";
        public List<MinimapEventData> minimapEvents = new List<MinimapEventData>();

        /// <summary>
        /// Linear search returning the first record whose ID matches exactly, case-sensitive. It
        /// returns null after logging an error for an empty ID or empty list, and null after a
        /// warning when nothing matches.
        /// </summary>
        public MinimapEventData GetMinimapEventData(string minimapEventId)
        {
            if (string.IsNullOrEmpty(minimapEventId))
            {
                LogIt.Error(this , "Cannot GetMinimapEventData a missing or null minimapEventId");
                return null;
            }
            if (minimapEvents == null || minimapEvents.Count <= 0)
            {
                string error = "minimapEvents doesn't seem to have any MinimapEventData for " + name + ". minimapEvents.Count: "; 
                error += minimapEvents != null? minimapEvents.Count.ToString() : "null";
                LogIt.Error(this, error);
                return null;
            }
            for (int i = 0; i < minimapEvents.Count; i++)
            {
                if (minimapEvents[i].ID == minimapEventId)
                {
                    return minimapEvents[i];
                }
            }
            //if the serverfile fails to load this is the console spam you'll receive, which is confusing, so we should reconsider this later on
            Debug.LogWarning("Cannot find Minimap event info for " + minimapEventId);

            return null;
        }

        /// <summary>
        /// Puts required level, then ID as backup, in descending order
        /// </summary>
        public void Sort()
        {
            // Two bubble sorts run in turn: first ID descending, then requiredLevel descending.
            // Swaps happen only on strictly greater neighbours, so the second pass keeps ID order
            // among equal levels. For example, {A,5},{B,5},{C,9} becomes C,B,A, then
            // C(9),B(5),A(5).
            bool complete = false;
            // Each pass repeats until one makes no swap. For n events this takes at most n passes.
            while (!complete)
            {
                complete = true;
                for (int i = 1; i < minimapEvents.Count; i++)
                {
                    // CompareOrdinal compares character codes, so "b" sorts above "B" and "9"
                    // above "10".
                    if (string.CompareOrdinal(minimapEvents[i].ID, minimapEvents[i - 1].ID) > 0)
                    {
                        MinimapEventData temp = minimapEvents[i - 1];
                        minimapEvents[i - 1] = minimapEvents[i];
                        minimapEvents[i] = temp;
                        complete = false;
                    }
                }
            }

            complete = false;
            while (!complete)
            {
                complete = true;
                for (int i = 1; i < minimapEvents.Count; i++)
                {
                    if (minimapEvents[i].requiredLevel > minimapEvents[i - 1].requiredLevel)
                    {
                        MinimapEventData temp = minimapEvents[i - 1];
                        minimapEvents[i - 1] = minimapEvents[i];
                        minimapEvents[i] = temp;
                        complete = false;
                    }
                }
            }
        }
    }

    [Serializable]
    public class MinimapEventData
    {
        public string ID;
        public string minVersion;
        public bool drawer;
        public int requiredLevel;
        public string rewardIcon;
        public string rewardDataId;
        public int hoursBeforeComingSoon;

        public string header_id = string.Empty;
        public string eventFtueBlurb_id = string.Empty;
        public string eventPreLevelBlurb_id = string.Empty;
        public string eventTimeRunningOutBlurb_id = string.Empty;
        public string facebookWinShare_id = string.Empty;
        public string facebookWinImage_id = string.Empty;
        /// <summary>
        /// Both dates are read with the invariant culture, which takes a slash date as month first.
        /// </summary>
        public string startDateTime = "mm/dd/yyyy hh:mm:ss";
        public string endDateTime = "mm/dd/yyyy hh:mm:ss";
        /// <summary>
        /// Five slots, each null until assigned.
        /// </summary>
        public string[] levelsFileList = new string[5];

        public Dictionary<string, string> filesToDownload = new Dictionary<string, string>();
        /// <summary>
        /// Each file key maps to its own list; the copy constructor duplicates each list.
        /// </summary>
        public Dictionary<string, List<string>> loadFilesBeforeSceneLoad = new Dictionary<string, List<string>>();

        /// <summary>
        /// Null until a parse succeeds.
        /// </summary>
        private DateTime? m_parsedStartTime;
        public DateTime? parsedStartTime
        {
            get
            {
                DateTime? time = m_parsedStartTime;
                // A failed parse leaves the cache null, so every later read parses again. After a
                // success, changes to startDateTime are no longer seen.
                if (time == null)
                {
                    DateTime parsedTime;
                    // With DateTimeStyles.None, text without an offset yields an unspecified-kind
                    // time taken as written.
                    if (DateTime.TryParse(startDateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedTime))
                    {
                        m_parsedStartTime = parsedTime;
                    }
                }
                return m_parsedStartTime;
            }
        }        

        private DateTime? m_parsedEndTime;
        public DateTime? parsedEndTime
        {
            get
            {
                DateTime? time = m_parsedEndTime;
                // Same caching rule as the start time: only a successful parse is kept.
                if (time == null)
                {
                    DateTime parsedTime;
                    if (DateTime.TryParse(endDateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedTime))
                    {
                        m_parsedEndTime = parsedTime;
                    }
                }
                return m_parsedEndTime;
            }
        }

        public MinimapEventData()
        {
            // Default Constructor
        }

        /// <summary>
        /// The source and all its collections must be non-null. The cached parsed times are not
        /// copied; the new record parses them again on first read.
        /// </summary>
        public MinimapEventData(MinimapEventData toDeepCopy)
        {
            this.ID = toDeepCopy.ID;
            this.minVersion = toDeepCopy.minVersion;
            this.drawer = toDeepCopy.drawer;
            this.requiredLevel = toDeepCopy.requiredLevel;

            this.header_id = toDeepCopy.header_id;
            this.eventFtueBlurb_id = toDeepCopy.eventFtueBlurb_id;
            this.eventPreLevelBlurb_id = toDeepCopy.eventPreLevelBlurb_id;
            this.eventTimeRunningOutBlurb_id = toDeepCopy.eventTimeRunningOutBlurb_id;
            this.facebookWinShare_id = toDeepCopy.facebookWinShare_id;
            this.facebookWinImage_id = toDeepCopy.facebookWinImage_id;

            this.rewardIcon = toDeepCopy.rewardIcon;
            this.rewardDataId = toDeepCopy.rewardDataId;

            this.startDateTime = toDeepCopy.startDateTime;
            this.endDateTime = toDeepCopy.endDateTime;

            // Clone gives a new array of immutable strings, so replacing a slot in one record
            // leaves the other untouched.
            this.levelsFileList = (string[])toDeepCopy.levelsFileList.Clone();

            this.hoursBeforeComingSoon = toDeepCopy.hoursBeforeComingSoon;

            filesToDownload = new Dictionary<string, string>(toDeepCopy.filesToDownload);

            loadFilesBeforeSceneLoad = new Dictionary<string, List<string>>();
            foreach (var fileName in toDeepCopy.loadFilesBeforeSceneLoad.Keys)
            {
                // A fresh list per key, so adding to one record's list does not change the
                // other's.
                loadFilesBeforeSceneLoad.Add(fileName, new List<string>(toDeepCopy.loadFilesBeforeSceneLoad[fileName]));
            }
        }

        public override string ToString()
        {
            //This is mostly put in for helping debugging minimap time zone issues as of 8/1/2018. Dump as much info as you like
            StringBuilder sb = new StringBuilder();
            sb.Append(Dump("Minimap Event ID:", this.ID));
            // A time that failed to parse is null and prints as nothing after the label.
            sb.Append(Dump("parsedStartTime:", this.parsedStartTime));
            sb.Append(Dump("parsedEndTime:", this.parsedEndTime));
            sb.Append(Dump("requiredLevel:", this.requiredLevel));
            return sb.ToString();
        }

        string Dump(string name, object value)
        {
            // One "name: value" line per call; a null value formats as empty.
            return string.Format("{0}: {1}\n", name, value);
        }
    }
}
