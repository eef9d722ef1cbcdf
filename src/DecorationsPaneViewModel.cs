/*
 * Builds a per-location catalogue of decorations for a placemat decorations pane and passes its UI
 * actions on to callbacks supplied by the caller. The constructor stores those callbacks. It then
 * runs InitializeData, which seeds every location with an empty list and a zero unseen count and
 * records which locations are unlocked. CreateUnlockedDecorationsList then fills the lists from
 * the decoration database, the save data and the placemat positions. Later calls read that
 * snapshot, mark a location's decorations as seen in the save, add purchased decorations to the
 * placemat model as inventory entries, and chain the two first-time-user popups.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Utilities;
using QuameVio.Lannodex;
using QuameVio.Windowing;
using UnityEngine;
using Action = System.Action;
using Collection = QuameVio.Lannodex.Collection;
using Popups = QuameVio.Popups;

public class DecorationsPaneViewModel : BaseViewModel, IDecorationsPaneViewModel
{
    #region Variables

    private MivilinDatabase m_mivilinDb;
    private List<string> m_unlockedDecorationsList;
    /// <summary>
    /// Keyed by location id, and every key is created in InitializeData; a decoration whose
    /// location is not a key is left out of the catalogue.
    /// </summary>
    private Dictionary<string, List<DecorationItemData>> m_allDecorations = new Dictionary<string, List<DecorationItemData>>();
    /// <summary>
    /// Holds, per location, the id of the last unseen unlocked decoration met while building the
    /// catalogue; later ones overwrite earlier ones.
    /// </summary>
    private Dictionary<string, string> m_recentlyUnlockedIdBasedOnLocations = new Dictionary<string, string>();
    /// <summary>
    /// Holds, per location, how many unlocked decorations are missing from the save's seen list; it
    /// is filled only during construction.
    /// </summary>
    private Dictionary<string, int> m_unseenNpcCount = new Dictionary<string, int>();
    private IPlacematViewModel m_placematViewModel;
    private List<string> m_unlockedLocations = new List<string>();

    #endregion

    #region Constructor

    /// <summary>
    /// The call order matters: InitializeData must run first, because CreateUnlockedDecorationsList
    /// increments counts under the keys it creates and checks those keys.
    /// </summary>
    public DecorationsPaneViewModel(MivilinDatabase _mivilinDatabase, IPlacematViewModel _placematViewModel, Action<Vector3, string> _npcPlaceAction, Action _openCoinShopAction, Action _tabClickedAction, Action _paneLoadedAction)
    {
        NpcPlaceAction = _npcPlaceAction;
        MivilinDb = _mivilinDatabase;
        OpenCoinShopEvent = _openCoinShopAction;
        TabClickedEvent = _tabClickedAction;
        PaneLoadedEvent = _paneLoadedAction;
        m_placematViewModel = _placematViewModel;
        InitializeData();
        CreateUnlockedDecorationsList();
    }
    

    private MivilinDatabase MivilinDb
    {
        get { return m_mivilinDb; }
        set { SetProperty(ref m_mivilinDb, value); }
    }

    /// <summary>
    /// Reads the placemat positions from the save on every access; they are used to count the
    /// stored copies of each decoration.
    /// </summary>
    private PlacematPlayerData Model
    {
        get { return LannodexSaveService.Instance.playerData.placematPositions; }
    }

    private event Action<Vector3, string> NpcPlaceAction;
    private event Action OpenCoinShopEvent;
    private event Action TabClickedEvent;
    private event Action PaneLoadedEvent;
    
    #endregion

    /// <summary>
    /// Rebuilds the three location collections from scratch, so nothing from an earlier pass
    /// survives.
    /// </summary>
    private void InitializeData()
    {
        m_allDecorations = new Dictionary<string, List<DecorationItemData>>();
        m_unseenNpcCount = new Dictionary<string, int>();
        m_unlockedLocations = new List<string>();
        
        //Addition of all the decorations bases on location wise
        var locationData = Collection.CollectionLocationDatabase.Instance.GetAllLocations();
        for (int i = 0; i < locationData.Length; i++)
        {
            m_allDecorations[locationData[i].Id] = new List<DecorationItemData>();
            m_unseenNpcCount[locationData[i].Id] = 0;
            Collection.CollectionLocationData? collectionLocationData = Collection.CollectionLocationDatabase.Instance.GetLocationData(locationData[i].Id);
            // A location counts as unlocked only when its data exists and the database reports it
            // unlocked for the current player data.
            bool isUnlocked = collectionLocationData.HasValue && Collection.CollectionLocationDatabase.IsUnlocked(collectionLocationData.Value, LannodexSaveService.Instance.playerData);
                                     
            if (isUnlocked)
            {
                m_unlockedLocations.Add(locationData[i].Id);
            }
        }
    }

    private void CreateUnlockedDecorationsList()
    {
        m_unlockedDecorationsList = new List<string>();
        m_recentlyUnlockedIdBasedOnLocations = new Dictionary<string, string>();
        
        LannodexSaveService save = LannodexSaveService.Instance;

        // Passes one more than the highest completed level index, so a player whose highest
        // completed index is 4 passes 5.
        List<string> collectedNpcIds = MivilinDb.GetCollectedNpcIds(save.playerData.highestLevelCompletedIndex + 1);
        List<string> buyableNpcIds = MivilinDb.GetBuyableNpcIds(Collection.CollectionLocationDatabase.Instance.GetAllUnlockedLocationIds(save.playerData));
        var decorations = new List<MivilinData>(MivilinDb.GetAllDecorations());

        for (int i = 0; i < decorations.Count; i++)
        {
            string decorationId = decorations[i].mivilinId;
            MivilinData mivilinData;
            MivilinDb.TryGetData(decorationId, out mivilinData);
            bool isBuyable = buyableNpcIds.Contains(decorationId);

            bool isSeenByPlayer = true;
            bool isUnlocked = false;
            // A decoration is unlocked when its id is in the save's unlocked list, in the
            // collected ids or in the buyable ids.
            if (save.playerData.unlockedNPCs.Contains(decorationId) || collectedNpcIds.Contains(decorationId) || isBuyable)
            {
                isUnlocked = true;
                if (!LannodexSaveService.Instance.playerData.decorationsSeenInventory.Contains(decorationId))
                {
                    // An empty unlock location falls back to villageLocation, and the increment
                    // relies on InitializeData having seeded that key with zero.
                    string unseenLocation = string.IsNullOrEmpty(mivilinData.npcUnlockLocation) ? "villageLocation" : mivilinData.npcUnlockLocation;
                    m_unseenNpcCount[unseenLocation]++;
                    m_recentlyUnlockedIdBasedOnLocations[unseenLocation] = decorationId;
                    isSeenByPlayer = false;
                }

                m_unlockedDecorationsList.Add(decorationId);
            }

            string location = mivilinData.npcUnlockLocation;
            if (string.IsNullOrEmpty(location))
            {
                location = "villageLocation";
            }

            // Counts stored copies. For example, with three placemat entries for this id, two of
            // them at INVENTORY and a type other than PURCHASEONLY, storedQuantity ends at 2 and
            // stored is true.
            bool stored = false;
            int storedQuantity = 0;
            if (m_allDecorations.ContainsKey(location))
            {
                for (int j = 0; j < Model.npcs.Length; j++)
                {
                    if (Model.npcs[j].npcId == decorationId)
                    {
                        if (Model.npcs[j].location == "INVENTORY")
                        {
                            if (mivilinData.mivilinUnlockType != UnlockType.PURCHASEONLY)
                            {
                                stored = true;
                                storedQuantity++;
                            }
                            else if (Model.npcs[j].npcId != Model.npcs[j].uniqueNpcId)
                            {
                                stored = true;
                                storedQuantity++;
                            }
                        }
                    }
                }

                int npcPrice = mivilinData.price;
                // An A/B test price, when present, replaces the database price; a result of 250,
                // for instance, is used in place of the stored price.
                int? abNpcItemPrice = NpcItemPriceABTesting.Instance.GetNpcPrice(decorationId);
                if (abNpcItemPrice.HasValue)
                {
                    npcPrice = abNpcItemPrice.Value;
                }
                
                DecorationItemData itemData = new DecorationItemData
                {
                    decorationId = decorationId,
                    isUnlocked = isUnlocked,
                    isStored = stored,
                    quantityStored = storedQuantity,
                    mivilinData = mivilinData,
                    isBuyable = isBuyable,
                    npcItemPrice = npcPrice,
                    isSeenByPlayer = isSeenByPlayer
                };

                m_allDecorations[location].Add(itemData);
            }
        }
    }

    #region Public Methods

    /// <summary>
    /// Raises the place callback given to the constructor; nothing happens if that callback was
    /// null.
    /// </summary>
    public void PlaceDecoration(Vector3 position, string npcId)
    {
        NpcPlaceAction?.Invoke(position, npcId);
    }

    public void OpenCoinShop()
    {
        OpenCoinShopEvent?.Invoke();
    }

    public void PaneLoaded()
    {
        PaneLoadedEvent?.Invoke();
    }

    /// <summary>
    /// Returns 0 for an unknown location, because TryGetValue leaves count at its default.
    /// </summary>
    public int GetUnseenNpcCountForLocation(string locationId)
    {
        int count = 0;
        m_unseenNpcCount.TryGetValue(locationId, out count);

        return count;
    }

    /// <summary>
    /// Returns an empty string when the location has no recently unlocked id, which includes after
    /// ClearRecentlyUnlockedId.
    /// </summary>
    public string GetRecentlyUnlockedId(string location)
    {
        string recentlyUnlockedId = string.Empty;
        if (!m_recentlyUnlockedIdBasedOnLocations.TryGetValue(location, out recentlyUnlockedId))
        {
            return string.Empty;
        }

        return recentlyUnlockedId;
    }

    public void ClearRecentlyUnlockedId(string locationId)
    {
        if (m_recentlyUnlockedIdBasedOnLocations.ContainsKey(locationId))
        {
            m_recentlyUnlockedIdBasedOnLocations.Remove(locationId);
        }
    }

    /// <summary>
    /// Unlocks the decoration in the save without duplicating its id, adds a new inventory entry to
    /// the placemat model, then asks for it to be placed at the given position; the catalogue built
    /// at construction is not refreshed.
    /// </summary>
    public void BuyDecoration(DecorationItemData itemData, Vector3 position)
    {
        if (!LannodexSaveService.Instance.playerData.unlockedNPCs.Contains(itemData.decorationId))
        {
            LannodexSaveService.Instance.playerData.unlockedNPCs.Add(itemData.decorationId);
        }
        AddNpcToModel(itemData);
        PlaceDecoration(position, itemData.decorationId);
    }

    /// <summary>
    /// Grows the placemat npc array by one: a null array becomes length 1, and an array of 3 is
    /// copied into a new array of 4 whose slot 3 takes the new entry.
    /// </summary>
    private void AddNpcToModel(DecorationItemData itemData)
    {
        NpcPlacematData[] npcs = m_placematViewModel.Model.Npcs;
        if (npcs == null)
        {
            npcs = new NpcPlacematData[1];
        }
        else
        {
            npcs = new NpcPlacematData[npcs.Length + 1];
            m_placematViewModel.Model.Npcs.CopyTo(npcs, 0);
        }

        MivilinData mivilinData;
        MivilinDb.TryGetData(itemData.decorationId, out mivilinData);
        string location = "INVENTORY";
        // The unique id is the decoration id followed by the first ten characters of a new GUID
        // string, so it never equals the bare decoration id.
        string randString = mivilinData.mivilinId + System.Guid.NewGuid().ToString().Substring(0, 10);
        // A new entry starts in INVENTORY at grid position zero.
        npcs[npcs.Length - 1] = new NpcPlacematData(randString, mivilinData.mivilinId, location, new int2(0));
        m_placematViewModel.Model.Npcs = npcs;
    }

    /// <summary>
    /// Removing the handler before adding it keeps exactly one subscription however often the info
    /// button is pressed.
    /// </summary>
    public void InfoButtonClicked()
    {
        FtueStoreMivilinPopUp popup = Popups.NewPopupService.Instance.GetPopup<FtueStoreMivilinPopUp>("FtueStoreMivilinPopUp");
        if (popup != null)
        {
            popup.CloseEvent -= FtueStoreMivilinPopUpOnCloseEvent;
            popup.CloseEvent += FtueStoreMivilinPopUpOnCloseEvent;
            Popups.NewPopupService.Instance.OpenAndGoToFrontOfQueue(popup);
        }
    }

    /// <summary>
    /// Returns null for a location with no entry; otherwise it returns the list this view model
    /// holds, not a copy.
    /// </summary>
    public List<DecorationItemData> GetDecorationsForLocation(string locationId)
    {
        List<DecorationItemData> result;
        if (m_allDecorations.TryGetValue(locationId, out result))
        {
            return result;
        }

        return null;
    }
    
    /// <summary>
    /// Marks every decoration of the location as seen in the save without duplicates, saves, then
    /// raises the tab callback; the unseen counts and isSeenByPlayer flags built at construction
    /// are not recomputed.
    /// </summary>
    public void HandleTabClickedEvent(string locationId)
    {
        List<DecorationItemData> decorationItemDatas = GetDecorationsForLocation(locationId);
        for (int i = 0; i < decorationItemDatas.Count; i++)
        {
            //Add All the Seen Decoration in Inventory to Avoid Showing the Red notification badge
            CollectionUtils.AddDistinct(LannodexSaveService.Instance.playerData.decorationsSeenInventory, decorationItemDatas[i].decorationId);
        }
        LannodexSaveService.Instance.Save(); 
    
        TabClickedEvent?.Invoke();
    }
    
    /// <summary>
    /// Reflects the unlock state computed when the view model was built.
    /// </summary>
    public bool IsLocationUnlocked(string locationId)
    {
        return m_unlockedLocations.Contains(locationId);
    }

    public string GetCurrentLocation()
    {
        return LannodexSaveService.Instance.playerData.CurrentCollectionLocationId;
    }

    public bool IsStoreFTUEShown()
    {
        return LannodexSaveService.Instance.playerData.shopFTUEPopupShown;
    }

    /// <summary>
    /// Closing the store popup unsubscribes from it, closes it and moves the tutorial on to the
    /// place popup.
    /// </summary>
    private void FtueStoreMivilinPopUpOnCloseEvent()
    {
        FtueStoreMivilinPopUp popup = Popups.NewPopupService.Instance.GetPopup<FtueStoreMivilinPopUp>("FtueStoreMivilinPopUp");
        if (popup != null)
        {
            popup.CloseEvent -= FtueStoreMivilinPopUpOnCloseEvent;
            Popups.NewPopupService.Instance.ClosePopup(popup);
        }
        OpenFtuePlacePopup();
    }

    private void OpenFtuePlacePopup()
    {
        FtuePlaceMivilinPopup popup = Popups.NewPopupService.Instance.GetPopup<FtuePlaceMivilinPopup>("FtuePlaceMivilinPopUp");
        if (popup != null)
        {
            popup.CloseEvent -= FtuePlaceMivilinPopupOnCloseEvent;
            popup.CloseEvent += FtuePlaceMivilinPopupOnCloseEvent;
            Popups.NewPopupService.Instance.OpenAndGoToFrontOfQueue(popup);
        }
    }

    /// <summary>
    /// Ends the popup chain: it unsubscribes from the place popup and closes it without opening
    /// another.
    /// </summary>
    private void FtuePlaceMivilinPopupOnCloseEvent()
    {
        FtuePlaceMivilinPopup popup = Popups.NewPopupService.Instance.GetPopup<FtuePlaceMivilinPopup>("FtuePlaceMivilinPopUp");
        if (popup != null)
        {
            popup.CloseEvent -= FtuePlaceMivilinPopupOnCloseEvent;
            Popups.NewPopupService.Instance.ClosePopup(popup);
        }
    }

    #endregion

    #region Custom Types

    /// <summary>
    /// One catalogue entry per decoration, combining unlock, seen and inventory state with the
    /// price chosen when the catalogue was built.
    /// </summary>
    public class DecorationItemData
    {
        public string decorationId = string.Empty;
        public bool isUnlocked;
        public bool isStored;
        public int quantityStored;
        public MivilinData mivilinData;
        public bool isBuyable;
        public int npcItemPrice;
        public bool isSeenByPlayer;
    }

    #endregion
}
