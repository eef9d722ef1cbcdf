/*
 * Closes all popups, makes the serialized location id the player's current collection location,
 * records it as seen, and sends the CollectionController state machine the background-change
 * event.
 */
using QuameVio.Popups;
using QuameVio.Lannodex;
using UnityEngine;

public class LocationFTUEButton : MonoBehaviour
{
	[SerializeField]
	private string m_locationID;

	private const string EventName = "LocationBackgroundChange";

	public void OnClick()
	{
		NewPopupService.Instance.CloseAllPopups();

		LannodexSaveService.Instance.playerData.CurrentCollectionLocationId = m_locationID;

		// The Contains check keeps duplicate ids out of the seen list.
		if (!LannodexSaveService.Instance.playerData.locationsSeenInventory.Contains(m_locationID))
		{
			LannodexSaveService.Instance.playerData.locationsSeenInventory.Add(m_locationID);
		}

		GameObject.Find("CollectionController").GetComponent<PlayMakerFSM>().SendEvent(EventName);
	}
}
