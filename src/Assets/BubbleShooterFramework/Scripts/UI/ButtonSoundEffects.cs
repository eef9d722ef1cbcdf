/*
 * Plays one optional clip through the shared AudioManager when a pointer presses this UI element
 * and another when it is released; an unassigned clip skips that sound.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace QuameVio.BubbleShooter {
	public class ButtonSoundEffects : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
		/// <summary>
		/// Keeps clips saved under the old clickSfx field name assigned to m_downSfx.
		/// </summary>
		[FormerlySerializedAs("clickSfx")]
		public AudioClip m_downSfx;
		public AudioClip m_upSfx;

		public void OnPointerDown(PointerEventData eventData) {
			if (m_downSfx) {
				AudioManager.instance.PlaySoundEffect(m_downSfx);
			}
		}
		public void OnPointerUp(PointerEventData eventData) {
			if (m_upSfx) {
				AudioManager.instance.PlaySoundEffect(m_upSfx);
			}
		}
	}
}
