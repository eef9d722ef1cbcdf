/*
 * Toggle that flips a left/right direction on each left or right click, mirrors its image to
 * match, and raises DirectionChangedEvent when the direction changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;


namespace QuameVio.BubbleShooter.LevelEditor {

	public class LeftRightButton : MonoBehaviour, IPointerClickHandler {

		public event Action<bool> DirectionChangedEvent;

		public Image image;

		private bool m_isRight;


		public bool isRight {
			get {
				return m_isRight;
			}
			set {
				var oldValue = m_isRight;
				m_isRight = value;
				if (oldValue != m_isRight && DirectionChangedEvent != null) {
					DirectionChangedEvent (m_isRight);
				}
				// The x scale is negative for left and positive for right, keeping its size: a
				// scale of 2 becomes -2 for left and stays 2 for right.
				float scaleXSign = !m_isRight ? -1f : 1f;
				image.rectTransform.localScale = new Vector3 (Mathf.Abs (image.rectTransform.localScale.x) * scaleXSign, image.rectTransform.localScale.y, image.rectTransform.localScale.z);
			}
		}



		private void OnLeftClick (PointerEventData eventData) {
			isRight = !isRight;
		}


		private void OnRightClick (PointerEventData eventData) {
			isRight = !isRight;
		}


		/// <summary>
		/// Other buttons, such as the middle button, are ignored.
		/// </summary>
		public virtual void OnPointerClick (PointerEventData eventData) {
			if (eventData.button == PointerEventData.InputButton.Left) {
				OnLeftClick (eventData);
			} else if (eventData.button == PointerEventData.InputButton.Right) {
				OnRightClick (eventData);
			}
		}
	}
}
