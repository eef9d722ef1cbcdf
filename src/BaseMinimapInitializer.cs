/*
 * Builds the minimap system once, after the first scene has loaded. It creates one model backed by
 * the save-service singleton. It adds a persistent "MinimapService" object carrying the event
 * service, then instantiates the manager prefab from Resources beneath that object. Both
 * components are initialized with the same model instance, so they share one view of the player's
 * minimap state.
 */
using UnityEngine;
using QuameVio.MinimapEvent;
using QuameVio.Lannodex;

public class BaseMinimapInitializer
{
    /// <summary>
    /// A players levels left cannot change after game start. Moved into static because game might reload in
    /// minimap gameplay levels. GameInit may not do anything cheesy/enterprisey.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    public static void CreateManagerAndService( )
    {
        IMinimapModel minimapModel = null;
        minimapModel = new QuameVio.Minimap.LannodexMinimapModel(QuameVio.Lannodex.LannodexSaveService.Instance);

        GameObject minimapServiceGO = new GameObject("MinimapService");
        GameObject.DontDestroyOnLoad(minimapServiceGO);
        LannodexMinimapEventService minimapEventService = minimapServiceGO.AddComponent<LannodexMinimapEventService>();
        QuameVio.MinimapEvent.MinimapEventManager minimapPrefab = Resources.Load<QuameVio.MinimapEvent.MinimapEventManager>("MinimapEventManager");
        // If the prefab or its instance is missing, the method returns early. The "MinimapService"
        // object and its event service still exist, but neither component's Init has run.
        if (minimapPrefab == null)
        {
            LogIt.Error("MinimapEventManager", "null prefab");
            return;
        }
        QuameVio.MinimapEvent.MinimapEventManager minimapManager = GameObject.Instantiate(minimapPrefab);
        if (minimapManager == null)
        {
            LogIt.Error("MinimapEventManager", "null Instance");
            return;
        }
        // Unity applies DontDestroyOnLoad only to root objects, so the call comes before
        // SetParent. Once parented, the manager survives scene loads as a child of the persistent
        // service object.
        GameObject.DontDestroyOnLoad(minimapManager.gameObject);
        minimapManager.transform.SetParent(minimapServiceGO.transform);
        minimapManager.Init(minimapModel);
        minimapEventService.Init(minimapModel);
        LogIt.Log("MinimapEventManager", "MinimapEventManager Instance created.");
    }
}
