/*
 * Serializable record that holds a version string alongside the player data stored as a string.
 */
using System;
using FullInspector;

namespace QuameVio.MultiData {
    [Serializable]
    public class SaveEntry {
        public string version;
        public string playerDataString;
    }
    
}
