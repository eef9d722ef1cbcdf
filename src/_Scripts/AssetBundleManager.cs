// Which variant of the art bundles ("hd" or "sd") is wanted, and which one to fall back to.
namespace QuameVio
{
    public static class AssetBundleManager
    {
        public static string preferredVariant;
        public static string fallbackVariant;
    }
}
