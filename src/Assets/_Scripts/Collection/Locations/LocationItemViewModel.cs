/*
 * Supplies the data for one location tile. The constructor copies the name id, lock state,
 * current-location flag, thumbnail name and required level from the location data and save data.
 * The seen and first-seen flags are instead read live from the player's save inventories.
 * GoToLocation throttles clicks and raises LocationClickedEvent. If the location is not already
 * current, it then switches the current location, records it as seen, saves, and signals the
 * collection state machine.
 */
using System;
using System.Linq;
using QuameVio.Popups;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Collection;
using QuameVio.Windowing;
using UnityEngine;

public class LocationItemViewModel : BaseViewModel, ILocationItemViewModel
{
	private string m_locationNameLocalizationId;

	private bool m_locationIsLocked;

	private bool m_isCurrentLocation;

	private string m_thumbnailFailename;

	public event Action LocationClickedEvent;

	private int m_unlockLevelNumber;

	private bool m_isComingSoonObject;

	/// <summary>
	/// Frame of the last accepted click, static so the throttle in GoToLocation applies across
	/// every tile.
	/// </summary>
	private static int lastClickedFrame = 0;

	public LocationItemViewModel(CollectionLocationData locationData, PlayMakerFSM collectionFsm, bool isComingSoonObject)
	{
		m_locationData = locationData;
		m_collectionFsm = collectionFsm;
		LocationNameLocalizationId = m_locationData.NameLocalizationId;
		// Locked is the negation of CollectionLocationDatabase.IsUnlocked, checked against the
		// current player data.
		LocationIsLocked = !CollectionLocationDatabase.IsUnlocked(locationData,LannodexSaveService.Instance.playerData);
		IsCurrentLocation = GetIsCurrentLocation();
		ThumbnailFilename = m_locationData.ThumbnailFilename;
		UnlockLevelNumber = m_locationData.RequiredLevelNumber;
		m_isComingSoonObject = isComingSoonObject;
	}

	public string LocationNameLocalizationId
	{
		get
		{
			return m_locationNameLocalizationId;
		}
		private set
		{
			SetProperty(ref m_locationNameLocalizationId, value);
		}
	}

	public bool LocationIsLocked
	{
		get
		{
			return m_locationIsLocked;
		}
		private set
		{
			// m_locationData is assigned before the constructor first reaches this setter, so its
			// Id is available for the log.
			LogIt.Garth(this, "Setting LocationisLocked for " + m_locationData.Id + " to " + value );
			SetProperty(ref m_locationIsLocked, value);
		}
	}

	public bool IsCurrentLocation
	{
		get
		{
			return m_isCurrentLocation;
		}
		private set
		{
			SetProperty(ref m_isCurrentLocation, value);
		}
	}

	public string ThumbnailFilename
	{
		get
		{
			return m_thumbnailFailename;
		}
		private set
		{
			 SetProperty(ref m_thumbnailFailename, value);
		}
	}

	public bool IsLocationSeen
	{
		get
		{
			return LannodexSaveService.Instance.playerData.locationsSeenInventory.Contains(m_locationData.Id);
		}
	}

	public bool IsLocationSeenFirstTime
	{
		get
		{
			return LannodexSaveService.Instance.playerData.locationsSeenFirstTimeInventory.Contains(m_locationData.Id);
		}

		// The assigned value is ignored: any assignment, true or false, adds the id to the
		// first-seen list once, with no duplicates.
		set
		{
			if(!LannodexSaveService.Instance.playerData.locationsSeenFirstTimeInventory.Contains(m_locationData.Id))
			{
				LannodexSaveService.Instance.playerData.locationsSeenFirstTimeInventory.Add(m_locationData.Id);
			}
		}
	}

	public int UnlockLevelNumber
	{
		get
		{
			return m_unlockLevelNumber;
		}
		private set
		{
			SetProperty(ref m_unlockLevelNumber, value);
		}
	}

	public bool IsComingSoon => m_isComingSoonObject;

	public void GoToLocation()
	{
		// Clicks within 50 frames of the last accepted one are dropped; if a click was accepted at
		// frame 100, frames up to 149 are ignored and 150 is accepted. With the initial value 0,
		// clicks before frame 50 are also dropped.
		if (Time.frameCount < lastClickedFrame + 50)
		{
			LogIt.Log ( "LocationItemViewModel", "Clicking way too early." );
			return;
		}

		lastClickedFrame = Time.frameCount;

		// The event is raised before the current-location check, so listeners run even when the
		// tapped location is already current.
		if (LocationClickedEvent != null)
		{
			LocationClickedEvent();
		}

		if (LannodexSaveService.Instance.playerData.CurrentCollectionLocationId == m_locationData.Id)
		{
			return;
		}

		NewPopupService.Instance.CloseAllPopups();

		LannodexSaveService.Instance.Save();
		
		LannodexSaveService.Instance.playerData.CurrentCollectionLocationId = m_locationData.Id;

		if (!LannodexSaveService.Instance.playerData.locationsSeenInventory.Contains(m_locationData.Id))
		{
			LannodexSaveService.Instance.playerData.locationsSeenInventory.Add(m_locationData.Id);
		}

		LannodexSaveService.Instance.Save();

		// This is the same event name that LocationFTUEButton sends to the collection state
		// machine.
		m_collectionFsm.SendEvent(m_eventName);
	}

	private bool GetIsCurrentLocation()
	{
		// With no save data or no id, the result is false, so the tile renders as not current
		// instead of throwing.
		if(LannodexSaveService.Instance == null || LannodexSaveService.Instance.playerData == null)
		{
			LogIt.Error(this, "cannot find playerData" );
			return false;
		}

		var locationId = m_locationData.Id;
		if(string.IsNullOrEmpty(locationId))
		{
			LogIt.Error(this, "missing locationId" );
			return false;
		}
		
		var currentCollectionLocationId = LannodexSaveService.Instance.playerData.CurrentCollectionLocationId;
		return locationId == currentCollectionLocationId;
	}

	private readonly PlayMakerFSM m_collectionFsm;

	private CollectionLocationData m_locationData;

	private const string m_eventName = "LocationBackgroundChange";
}
