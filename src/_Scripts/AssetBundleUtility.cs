// The folder name of a platform's asset bundles under StreamingAssets/AssetBundles.
using UnityEngine;

namespace QuameVio
{
    public static class AssetBundleUtility
    {
        public static string GetPlatformForAssetBundles(RuntimePlatform platform)
        {
            // Only Android and iPhone get folder names that differ from the enum name; every other
            // platform uses its RuntimePlatform name as written, for example WindowsPlayer.
            switch (platform)
            {
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                default:
                    return platform.ToString();
            }
        }
    }
}
