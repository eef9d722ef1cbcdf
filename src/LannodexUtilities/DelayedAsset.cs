// A reference to an asset under a Resources folder that is loaded only when asked (Load) and can be released (Unload),
// so a scene does not hold the asset in memory until it is shown. The Editor sets the path and the asset's type name.
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace QuameVio.BubbleShooter
{
    [Serializable]
    public class DelayedAsset
    {
        [SerializeField]
        private string m_resourcePath;

        [SerializeField]
        private string m_assetTypeName = "UnityEngine.Object";

        private Object m_asset;

        public Object Load()
        {
            if (m_asset == null)
            {
                Type assetType = typeof(Object).Assembly.GetType(m_assetTypeName) ?? typeof(Object);
                m_asset = Resources.Load(m_resourcePath, assetType);
                if (m_asset == null)
                {
                    LogIt.Error("DelayedAsset", "Cannot load " + m_assetTypeName + " from Resources path " + m_resourcePath);
                }
            }
            return m_asset;
        }

        public void Unload()
        {
            if (m_asset != null)
            {
                Resources.UnloadAsset(m_asset);
                m_asset = null;
            }
        }
    }
}
