/*
 * Reads integer and string values from Unity's RemoteSettings, falling back to local per-key
 * defaults given at construction. Each lookup returns the resolved value through its out parameter
 * and reports separately whether the remote settings contain the key.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio
{
    public class UnityRemoteSettings
    {
        private readonly Dictionary<string, string> _stringDefaults;
        private readonly Dictionary<string, int> _integerDefaults;

        /// <summary>
        /// Null dictionaries are replaced with empty ones, so later TryGetValue calls never
        /// dereference null.
        /// </summary>
        public UnityRemoteSettings(Dictionary<string, string> stringDefaults, Dictionary<string, int> integerDefaults)
        {
            _stringDefaults = stringDefaults;
            _integerDefaults = integerDefaults;
            if (_stringDefaults == null)
            {
                _stringDefaults = new Dictionary<string, string>();
            }
            if (_integerDefaults == null)
            {
                _integerDefaults = new Dictionary<string, int>();
            }
        }

        /// <summary>
        /// Returns true only when the key exists remotely; on false, remoteValue still holds the
        /// local default or, without one, the library's own default.
        /// </summary>
        public bool TryGetInt(string key, out int remoteValue)
        {
            if(string.IsNullOrEmpty(key))
            {
                LogIt.Error(this, "Cannot TryGetInt a null or empty key.");
                remoteValue = 0;
                return false;
            }

            // With a local default of 5 for a key missing remotely, remoteValue is 5 and the
            // method returns false.
            int defaultValue = 0;
            bool foundDefaultValue = _integerDefaults.TryGetValue(key, out defaultValue);

            if(foundDefaultValue)
            {
                remoteValue = RemoteSettings.GetInt(key, defaultValue);
                return RemoteSettings.HasKey(key);
            }
            remoteValue = RemoteSettings.GetInt(key);

            return RemoteSettings.HasKey(key);
        }

        public bool TryGetString(string key, out string remoteValue)
        {
            if (string.IsNullOrEmpty(key))
            {
                LogIt.Error(this, "Cannot TryGetInt a null or empty key.");
                remoteValue = null;
                return false;
            }

            string defaultValue = null;
            bool foundDefaultValue = _stringDefaults.TryGetValue(key, out defaultValue);

            if (foundDefaultValue)
            {
                remoteValue = RemoteSettings.GetString(key, defaultValue);
                return RemoteSettings.HasKey(key);
            }

            remoteValue = RemoteSettings.GetString(key);
            return RemoteSettings.HasKey(key);
        }
    }
}
