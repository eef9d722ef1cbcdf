/*
 * Resolves a background sprite for a location id by trying a downloaded asset bundle first, then
 * the Resources folder, and finally the default location's resource. The bundle is opened lazily
 * and cached in a static field that every call shares, and RemoveAllTexturesFromMemory unloads it.
 * Each returned sprite wraps the whole texture with a centered pivot.
 */
using QuameVio.ServerService;
using UnityEngine;

public static class BackgroundTextureDatabase
{
    private static AssetBundle bgTextureAssetBundle;
    private const string BackgroundTextureBundleFilename = "bgtextures";

    public static Sprite GetSpriteForLocation(string locationId)
    {
        Texture2D bgTexture = null;

        // The bundle is opened once and then reused. If no local path is found, the field stays
        // null, so later calls try to open it again.
        if (bgTextureAssetBundle == null)
        {
            var platform = QuameVio.AssetBundleUtility.GetPlatformForAssetBundles(Application.platform);
            var bundleName = new System.Text.StringBuilder(BackgroundTextureBundleFilename);
            // For a platform value of Android, the name becomes "bgtextures.Android.sd".
            bundleName.Append(".").Append(platform).Append(".sd");
            string path = DownloadManager.GetLocalPath(bundleName.ToString());
            if (!string.IsNullOrEmpty(path))
            {
                bgTextureAssetBundle = AssetBundle.LoadFromFile(path);
            }
        }
        if (bgTextureAssetBundle != null && TryGetFromBundle(bgTextureAssetBundle, locationId, out bgTexture))
        {
            return CreateSpriteWithTexture(bgTexture);
        }

        if (TryGetFromResources(locationId, out bgTexture))
        {
            return CreateSpriteWithTexture(bgTexture);
        }

        LogIt.Warn("BackgroundTextureDatabase", "Unable to find bgTexture");
        // This is the last fallback, and it can still return null.
        return GetDefaultBackgroundSprite();
    }

    public static Sprite GetDefaultBackgroundSprite()
    {
        var defaultId = LocationDatabase.instance.defaultLocationId;
        Texture2D bgTexture = null;
        // The default texture is looked up only in Resources, never in the bundle. Callers must
        // handle a null result.
        if (TryGetFromResources(defaultId, out bgTexture))
        {
            return CreateSpriteWithTexture(bgTexture);
        }

        LogIt.Warn("BackgroundTextureDatabase", "Unable to find bgTexture");
        return null;
    }

    private static Sprite CreateSpriteWithTexture(Texture2D bgTexture)
    {
        // The rect spans the full texture, so the sprite shows the whole image.
        var rect = new Rect(0, 0, bgTexture.width, bgTexture.height);
        var pivot = new Vector2(0.5f, 0.5f);
        var sprite = Sprite.Create(bgTexture, rect, pivot);
        sprite.name = bgTexture.name;
        bgTexture = null;
        return sprite;
    }

    public static void RemoveAllTexturesFromMemory()
    {
        if (bgTextureAssetBundle != null)
        {
            // Passing true also destroys assets already loaded from the bundle, so sprites built
            // from bundle textures lose their texture.
            bgTextureAssetBundle.Unload(true);
        }
    }

    private static bool TryGetFromResources(string locationId, out Texture2D bgTexture)
    {
        string fileName = LocationDatabase.instance.GetResourcesPath(locationId);
        bgTexture = Resources.Load<Texture2D>(fileName);
        return bgTexture != null;
    }

    private static bool TryGetFromBundle(AssetBundle bgBundle, string locationId, out Texture2D tex)
    {
        string fileName = LocationDatabase.instance.GetServerFileName(locationId);
        // An empty server filename is logged and treated as a miss, so the caller falls back to
        // Resources.
        if (!string.IsNullOrEmpty(fileName))
        {
            tex = bgBundle.LoadAsset<Texture2D>(fileName);
            return tex != null;
        }
        else
        {
            LogIt.Error("BackgroundTextureDatabase", "Empty filename in the location database for location id :" + locationId);
            tex = null;
            return false;
        }
    }

    private static IDownloadManager DownloadManager
    {
        get
        {
            return QuameVio.ServerService.DownloadManager.Instance;
        }
    }
}
