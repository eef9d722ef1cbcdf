// The popup service's list (its PopupConfig entries, as the PopupService prefab held them): each scene's builder
// registers the popups it opens, with the prefab builder of each, before the PopupService prefab is first loaded.
using System;
using System.Collections.Generic;
using QuameVio.Popups;
using StandIn;
using UnityEngine;

namespace Lannodex.Start
{
    public static class Popups
    {
        public static readonly List<PopupConfig> Configs = new List<PopupConfig>();

        /// <summary>The PopupService prefab (Resources "PopupService"): the list, the dim popup, the loading indicator, and the
        /// handler that opens the no-internet popup.</summary>
        public static void RegisterService()
        {
            Host.RegisterPrefab("PopupService", () =>
            {
                GameObject go = Make.Object("PopupService");
                NewPopupService service = go.AddComponent<NewPopupService>();
                go.AddComponent<QuameVio.Lannodex.NetworkServiceErrorHandler>();
                Make.Set(service, "m_popupConfigs", new List<PopupConfig>(Configs));
                Make.Set(service, "m_dimPopupPrefab", Make.Object("DimPopup", null, typeof(CanvasGroup), typeof(Animator), typeof(DimPopup)));
                Make.Set(service, "m_loadingIndicatorObject", Make.Object("LoadingIndicator", null, typeof(Animator)));
                return go;
            });
        }

        /// <summary>Registers popup `key` with its prefab builder under Resources path "Popups/key".</summary>
        public static void Register(string key, Func<GameObject> build, bool cache = true, bool hideDim = false)
        {
            string path = "Popups/" + key;
            Configs.RemoveAll(c => c.Key == key);
            Configs.Add(new PopupConfig { Key = key, ResourcePath = path, Cache = cache, CacheOnScenes = new List<string>(), HideDim = hideDim });
            Host.RegisterPrefab(path, build);
        }
    }
}
