// One entry of the popup service's list: the popup's key, where its prefab is, and how it is cached and shown.
using System;
using System.Collections.Generic;

namespace QuameVio.Popups {
    [Serializable]
    public struct PopupConfig {
        public string Key;
        public string ResourcePath;
        public bool Cache;
        public List<string> CacheOnScenes;
        public bool HideDim;
        public bool DestroyOnHide;
    }
}
