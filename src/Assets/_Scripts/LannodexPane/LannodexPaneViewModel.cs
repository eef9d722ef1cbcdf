/*
 * Builds the list behind the collection pane from the mivilin database and saved player data,
 * marking each entry as unlocked, stored in inventory or not yet seen, then records every unlocked
 * id as seen. The constructor does all of this at once, so the list reflects save data as it was
 * at construction. The class also forwards placement requests to the callback given to the
 * constructor. It chains two first-time help popups, so closing the store popup opens the place
 * popup.
 */
using System;
using System.Collections.Generic;
using QuameVio.ExampleProject;
using QuameVio.Frameworks;
using QuameVio.Music;
using QuameVio.Popups;
using QuameVio.Services;
using QuameVio.Lannodex;
using QuameVio.Utils;
using QuameVio.Windowing;
using UnityEngine;

public class LannodexPaneViewModel : BaseViewModel, ILannodexPaneViewModel
{
    /// <summary>
    /// One pane entry. isSeenByPlayer is false only for an unlocked entry whose id was not yet in
    /// the saved seen list.
    /// </summary>
    public class LannodexItemData
    {
        public string mivilinId = string.Empty;
        public bool isUnlocked = false;
        public bool isStored = false;
        public MivilinData mivilinData = null;
        public bool isSeenByPlayer;
    }

    private MivilinDatabase m_mivilinDb = null;
    private List<LannodexItemData> m_lannodexList = null;
    private HashSet<string> m_unlockedLannodexList = null;
    private string m_recentlyUnlockedMivilinId = string.Empty;
    private bool m_shouldBadge = false;
    /// <summary>
    /// Placement callback from the constructor. It may be null, in which case PlaceMivilin does
    /// nothing.
    /// </summary>
    private event Action<Vector3, string> NpcPlaceAction = null;

    public LannodexPaneViewModel(MivilinDatabase _mivilinDatabase, bool _shouldBadge, Action<Vector3, string> _npcPlaceActionEvent)
    {
        NpcPlaceAction = _npcPlaceActionEvent;
        // Set through the property so SetProperty receives the change. The database must be set
        // before CreateLannodexList reads it.
        MivilinDb = _mivilinDatabase;
        m_shouldBadge = _shouldBadge;
        CreateLannodexList();
    }

    private MivilinDatabase MivilinDb
    {
        get { return m_mivilinDb; }
        set { SetProperty(ref m_mivilinDb, value, nameof(MivilinDb)); }
    }

    public List<LannodexItemData> LannodexList
    {
        get { return m_lannodexList; }
    }

    public string RecentlyUnlockedMivilinId
    {
        get { return m_recentlyUnlockedMivilinId; }
    }

    public bool ShouldBadge
    {
        get { return m_shouldBadge; }
    }

    private void CreateLannodexList()
    {
        m_lannodexList = new List<LannodexItemData>();

        InitializeLannodex();
    }

    private void InitializeLannodex()
    {
        var tempLannodexSaveService = LannodexSaveService.Instance;
        var tempAllNpcArray = MivilinDb.GetAllLannodex();
        // A set, so an id listed twice in the database is recorded once in the seen list.
        m_unlockedLannodexList = new HashSet<string>();
        PlacematPlayerData tempPlacematPlayerData = tempLannodexSaveService.playerData.placematPositions;
        // Ids collected up to the highest completed level index plus one also count as unlocked,
        // even when they are missing from the saved unlocked list.
        List<string> tempCollectedIdsList = MivilinDb.GetCollectedNpcIds(tempLannodexSaveService.playerData.highestLevelCompletedIndex + 1);
        for (int index = 0; index < tempAllNpcArray.Count; index++)
        {
            if (tempAllNpcArray[index].npcType == NpcType.Mivilin && MivilinDb.NpcExists(tempAllNpcArray[index].mivilinId))
            {
                bool shouldUnlockMivilin = false;
                bool isSeenByPlayer = true;
                if (tempLannodexSaveService.playerData.unlockedNPCs.Contains(tempAllNpcArray[index].mivilinId) || tempCollectedIdsList.Contains(tempAllNpcArray[index].mivilinId))
                {
                    shouldUnlockMivilin = true;
                    // When several unlocked entries are unseen, the last one in database order
                    // becomes the recently unlocked id. With A seen and B and C unseen, it is C.
                    if (!tempLannodexSaveService.playerData.lannodexSeenInventory.Contains(tempAllNpcArray[index].mivilinId))
                    {
                        m_recentlyUnlockedMivilinId = tempAllNpcArray[index].mivilinId;
                        isSeenByPlayer = false;
                    }
                    m_unlockedLannodexList.Add(tempAllNpcArray[index].mivilinId);
                }
                bool isStored = false;
                for (int innerIndex = 0; innerIndex < tempPlacematPlayerData.npcs.Length; innerIndex++)
                {
                    // An entry counts as stored when any placemat record with its id has the
                    // location INVENTORY. The first match ends the search.
                    if (tempPlacematPlayerData.npcs[innerIndex].npcId == tempAllNpcArray[index].mivilinId && tempPlacematPlayerData.npcs[innerIndex].location == "INVENTORY")
                    {
                        isStored = true;
                        break;
                    }
                }

                LannodexItemData tempLannodexItemData;
                tempLannodexItemData = new LannodexItemData()
                {
                    mivilinId = tempAllNpcArray[index].mivilinId,
                    isStored = isStored,
                    isUnlocked = shouldUnlockMivilin,
                    mivilinData = tempAllNpcArray[index],
                    isSeenByPlayer = isSeenByPlayer
                };

                m_lannodexList.Add(tempLannodexItemData);
            }
        }
        // Replacing the seen list with every unlocked id means an entry shows as unseen only on
        // the first build after it is unlocked. The save is written immediately.
        tempLannodexSaveService.playerData.lannodexSeenInventory = new List<string>(m_unlockedLannodexList);
        tempLannodexSaveService.Save(false);
    }

    public void PlaceMivilin(Vector3 position, string npcId)
    {
        if (NpcPlaceAction != null)
        {
            NpcPlaceAction(position, npcId);
        }
    }

    public void InfoButtonClicked()
    {
        var popup = NewPopupService.Instance.GetPopup<FtueStoreMivilinPopUp>("FtueStoreMivilinPopUp");
        if (popup != null)
        {
            // Removing the handler before adding it keeps exactly one subscription, even when the
            // info button is pressed repeatedly.
            popup.CloseEvent -= FtueStoreMivilinPopUpOnCloseEvent;
            popup.CloseEvent += FtueStoreMivilinPopUpOnCloseEvent;

            NewPopupService.Instance.OpenAndGoToFrontOfQueue(popup);
        }
    }

    private void FtueStoreMivilinPopUpOnCloseEvent()
    {
        var popup = NewPopupService.Instance.GetPopup<FtueStoreMivilinPopUp>("FtueStoreMivilinPopUp");

        if (popup != null)
        {
            popup.CloseEvent -= FtueStoreMivilinPopUpOnCloseEvent;
            NewPopupService.Instance.ClosePopup(popup);
        }

        // The place popup opens after the store popup closes, even when the store popup could not
        // be found.
        OpenFtuePlacePopup();
    }

    private void OpenFtuePlacePopup()
    {
        var popup = NewPopupService.Instance.GetPopup<FtuePlaceMivilinPopup>("FtuePlaceMivilinPopUp");
        if (popup != null)
        {
            popup.CloseEvent -= FtuePlaceMivilinPopupOnCloseEvent;
            popup.CloseEvent += FtuePlaceMivilinPopupOnCloseEvent;

            NewPopupService.Instance.OpenAndGoToFrontOfQueue(popup);
        }
    }

    private void FtuePlaceMivilinPopupOnCloseEvent()
    {
        var popup = NewPopupService.Instance.GetPopup<FtuePlaceMivilinPopup>("FtuePlaceMivilinPopUp");

        if (popup != null)
        {
            // The chain ends here. The handler is removed before the popup is closed.
            popup.CloseEvent -= FtuePlaceMivilinPopupOnCloseEvent;
            NewPopupService.Instance.ClosePopup(popup);
        }
    }
}
