// The CDN's last-modified time of each downloaded file, kept in PlayerPrefs so a restart knows which local copies are current.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace QuameVio.ServerService
{
    public class FileTimestamps
    {
        private const string PlayerPrefsKey = "CdnFileTimestamps";

        // filename -> last modified on the CDN, in Unix seconds
        private Dictionary<string, long> m_timestamps = new Dictionary<string, long>();

        /// <summary>
        /// Replaces the in-memory map with the saved one, so entries set earlier survive only
        /// because SetTimestamp already saved them; with no saved JSON the map is emptied.
        /// </summary>
        public void Initialize()
        {
            string json = PlayerPrefs.GetString(PlayerPrefsKey, string.Empty);
            if (string.IsNullOrEmpty(json))
            {
                m_timestamps = new Dictionary<string, long>();
                return;
            }

            m_timestamps = JsonConvert.DeserializeObject<Dictionary<string, long>>(json);
        }

        public List<string> GetFilenames()
        {
            // A copy of the keys, so the caller can change timestamps while walking the list.
            return new List<string>(m_timestamps.Keys);
        }

        public bool HasTimestamp(string filename)
        {
            return m_timestamps.ContainsKey(filename);
        }

        /// <summary>
        /// An unknown filename gives default(DateTimeOffset); HasTimestamp tells that case apart
        /// from a stored time.
        /// </summary>
        public DateTimeOffset GetTimestamp(string filename)
        {
            long seconds;
            if (m_timestamps.TryGetValue(filename, out seconds))
            {
                // Times are kept as whole Unix seconds, so a time set with a fraction of a second
                // comes back without it and with a zero offset.
                return DateTimeOffset.FromUnixTimeSeconds(seconds);
            }
            return default(DateTimeOffset);
        }

        public void SetTimestamp(string filename, DateTimeOffset timestamp)
        {
            m_timestamps[filename] = timestamp.ToUnixTimeSeconds();
            // Each call serializes and saves the whole map at once, so every entry is on disk as
            // soon as it is set.
            PlayerPrefs.SetString(PlayerPrefsKey, JsonConvert.SerializeObject(m_timestamps));
            PlayerPrefs.Save();
        }
    }
}
