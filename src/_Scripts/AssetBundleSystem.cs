/*
 * Keeps a single persistent component that loads asset bundles from disk and caches them by name
 * until they are unloaded. A static method run at startup creates the host object, keeps it across
 * scene loads and sets the bundle manager's preferred and fallback variants to "sd". Synchronous
 * lookups go through the cache first, prefer a downloaded ".hd" file on devices that are not
 * low-end, and otherwise use the ".sd" file under streaming assets for the current platform. The
 * coroutine loader only reads the ".sd" file. Unloading passes true, so objects already loaded
 * from a bundle are unloaded with it.
 */
using System.Collections.Generic;
using QuameVio;
using UnityEngine;


public class AssetBundleSystem : MonoBehaviour
{
	static AssetBundleSystem	m_instance = null;
	public static AssetBundleSystem Instance { get { return m_instance; } }

	// AssetBundleManager
	Dictionary<string, AssetBundle>			m_loadedBundles = new Dictionary<string, AssetBundle>();

	// Init
    [RuntimeInitializeOnLoadMethod]
    static void      CreateInstance()
    {
        GameObject assetBundleHome = new GameObject("AssetBundleSystem");
        m_instance = assetBundleHome.AddComponent<AssetBundleSystem>();
        GameObject.DontDestroyOnLoad(assetBundleHome);
        m_instance.Init();
        LogIt.Mukul("Creating AssetBundleSystem Object");
    }

    void            Init()
    {
        AssetBundleManager.preferredVariant = "sd";
        AssetBundleManager.fallbackVariant = "sd";
    }
   
	// Loading Asset Bundles
	public AssetBundle	GetAssetBundleManager(string _assetBundleName)
	{
		// Returns at once if the name is cached. A failed load leaves no entry, so the caller gets
		// null.
		LoadAssetBundle(_assetBundleName);
        
		if (m_loadedBundles.ContainsKey(_assetBundleName))
		{
			return m_loadedBundles[_assetBundleName];
		}

        return null;
	}

    // Unloading Asset Bundles
	public void			UnloadAssetBundleManagerIfLoaded(string _assetBundleName)
	{
		if (m_loadedBundles.ContainsKey(_assetBundleName))
		{
			m_loadedBundles[_assetBundleName].Unload(true);
		}

		// Remove has no effect when the name is absent, so calling this for a bundle that was
		// never loaded changes nothing.
		m_loadedBundles.Remove(_assetBundleName);
	}
	
	public void			UnloadAllLoadedBundles()
	{
		foreach (AssetBundle singleBundle in m_loadedBundles.Values)
		{
			if (singleBundle != null) { singleBundle.Unload(true); }
		}

		// A fresh dictionary replaces the old one, leaving the cache empty for later loads.
		m_loadedBundles = new Dictionary<string, AssetBundle>();
	}

	void			LoadAssetBundle(string _assetBundleName)
	{
		//If it is already loaded, than no need to reload.
        if (m_loadedBundles.ContainsKey(_assetBundleName))
        { return; }

        //Depending on whether we need HD version or not do a download
        bool enableHD = false;
        string path = string.Empty;
        if (!QualitySettingsManager.IsLowEndDevice)  
        {
            // An empty local path means no HD copy exists on the device, which leaves enableHD
            // false and drops to the SD path.
            path = QuameVio.ServerService.PriorityDownloadManager.Instance.GetLocalPath(_assetBundleName + ".hd");
            if(!string.IsNullOrEmpty(path))
            {
                enableHD = true;
            }
        }

        //Fallback SD version if there is no HD version.
        if(!enableHD)
        {
            string pathToManifest = System.IO.Path.Combine(Application.streamingAssetsPath, "AssetBundles");
            pathToManifest = System.IO.Path.Combine(pathToManifest, AssetBundleUtility.GetPlatformForAssetBundles(Application.platform));
            path = System.IO.Path.Combine(pathToManifest, _assetBundleName + ".sd");
        }

        //Load the asset bundle
        if(!string.IsNullOrEmpty(path))
        {
            AssetBundle bundle = AssetBundle.LoadFromFile(path);
            if(bundle != null)
            {
                // Only a successful load is cached. A null bundle is not stored, so the next
                // request tries the file again.
                m_loadedBundles[_assetBundleName] = bundle;
            }
        }
        else
        {
            LogIt.Error(this, "Unable to load asset bundle :" + _assetBundleName);
        }
	}

	public System.Collections.IEnumerator LoadAssetBundleRoutine(string _assetBundleName)
    {
		//Nothing to do if the asset bundle is already open...
		if (m_loadedBundles.ContainsKey(_assetBundleName))
		{ yield break; }

        string pathToManifest = System.IO.Path.Combine(Application.streamingAssetsPath, "AssetBundles");
        pathToManifest = System.IO.Path.Combine(pathToManifest, AssetBundleUtility.GetPlatformForAssetBundles(Application.platform));

        string assetBundlePath = System.IO.Path.Combine(pathToManifest, _assetBundleName + ".sd");

		AssetBundleCreateRequest assetBundleCreateRequest = AssetBundle.LoadFromFileAsync(assetBundlePath);
		// Yielding the request suspends the coroutine until the asynchronous load finishes.
		yield return assetBundleCreateRequest;
		AssetBundle tempAssetBundle = assetBundleCreateRequest.assetBundle;

		if (tempAssetBundle != null)
		{
			m_loadedBundles[_assetBundleName] = tempAssetBundle;
		}
   	}
}
