/*
 * A MonoBehaviour that hands out its own Transform through the explicit
 * IPlacematRepositionable.transform member and logs the frame number when the event system reports
 * a click on it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuameVio.Lannodex
{
	public class BasePlacematRepositionable : MonoBehaviour, IPlacematRepositionable, IPointerClickHandler
	{
		#region Output events
		public void OnPointerClick(PointerEventData eventData)
		{
			LogIt.Log(Time.frameCount + " BasePlacematRepositionable.OnPointerClick");
		}
		#endregion


		#region IPlacematReorderable
		Transform IPlacematRepositionable.transform
		{
			get { return transform; }
		}
		#endregion
	}
}
