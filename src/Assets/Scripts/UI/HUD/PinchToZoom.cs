/*
 * Scales a RectTransform uniformly with two-finger pinches while no popup is open. Update turns
 * the change in distance between the first two touches into a multiplier on a target scale and
 * clamps that target to the min/max range. It then eases the actual scale toward the target and
 * re-clamps the scroll view's normalized position. ForceZoom overrides the target and suspends
 * pinching until UnforceZoom or the move to gameplay. The Zooming event reports when a pinch
 * starts and when it ends.
 */
using System;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class PinchToZoom : MonoBehaviour
	{
		#region Editor Fields
		[SerializeField]
		private RectTransform m_transformToScale;
		
		[SerializeField]
		public float m_minScale = 1f;
		
		[SerializeField]
		public float m_maxScale = 3f;
		
		[SerializeField]
		public float m_scaleSpeedFactor = 3f;

		[SerializeField]
		public StandaloneInputModule m_inputToDisable;

		[SerializeField]
		public ScrollRect m_scrollRectToDisable;

		[SerializeField]
		private CollectionHudManager m_collectionHudManager;
		#endregion

		#region fields
		/// <summary>
		/// The desired scale. The transform's real scale only eases toward it in Update.
		/// </summary>
		[SerializeField]
		private float m_targetScale;

		/// <summary>
		/// While this is true, touches are ignored and the target is not clamped to the maximum,
		/// though it is still kept at or above the minimum.
		/// </summary>
		private bool m_forcingZoom = false;

		private float? m_distanceLastFrame = null;

		private bool PinchToZoomActive;

		public event Action<bool> Zooming;
		#endregion

		private IPopupService m_popupService
		{
			get { return NewPopupService.Instance; }
		}

		#region Properties
		public float minScale
		{
			get { return m_minScale; }
			set { m_minScale = value; }
		}

		public float maxScale
		{
			get { return m_maxScale; }
			set { m_maxScale = value; }
		}

		public float targetScale
		{
			get { return m_targetScale; }
			set { m_targetScale = value; }
		}
		#endregion

		#region Unity CallBacks
		private void OnEnable()
		{
			m_collectionHudManager.GoingToGameplayStarted += HandleGoingToGameplayStarted;
		}

		private void OnDisable()
		{
			if (m_collectionHudManager != null)
			{
				m_collectionHudManager.GoingToGameplayStarted -= HandleGoingToGameplayStarted;
			}
		}
		#endregion

		#region Unity Methods

		internal void ForceZoom(float forcedScale)
		{
			m_forcingZoom = true;
			m_targetScale = forcedScale;
		}

		public void UnforceZoom()
		{
			m_forcingZoom = false;
		}

		private void HandleGoingToGameplayStarted()
		{
			m_forcingZoom = false;
			// Halves the target but never goes below the minimum. For example, 2.4 becomes 1.2,
			// while 1.5 with a minimum of 1 becomes 1.
			m_targetScale = Mathf.Max(0.5f * m_targetScale, m_minScale);
		}

		private void Update()
		{
			if (!m_forcingZoom)
			{
				if (Input.touchCount >= 2 && m_popupService.activePopup == null)
				{
					// Zooming fires true once when a pinch begins and fires false only after every
					// finger is lifted. Dropping from two touches to one keeps the pinch active.
					if (!PinchToZoomActive)
					{
						PinchToZoomActive = true;
						if (Zooming != null)
						{
							Zooming(PinchToZoomActive);
						}
					}
					// The first frame of a pinch only records the distance, because the stored
					// distance is reset whenever fewer than two touches are down.
					if (m_distanceLastFrame == null)
					{
						m_distanceLastFrame = GetDistanceBetweenTouches();
					}
					else
					{
						float? newDistance = GetDistanceBetweenTouches();
						if (newDistance == null)
						{
							LogIt.Error("PinchToZoom", "null newDistance");
							return;
						}
						if (m_distanceLastFrame != null)
						{
							float totalDistanceMoved = newDistance.Value - m_distanceLastFrame.Value;
							// The distance change is divided by the average screen side, computed
							// in integer math. On a 1920x1080 screen that average is 1500, so
							// fingers spreading 150 px multiply the target by 1.1.
							float relativeDistanceMoved = totalDistanceMoved/((Screen.width + Screen.height)/2);
							m_targetScale *= 1 + relativeDistanceMoved;
							Debug.Log(Time.frameCount + " Multiplied localScale by " + (1 + relativeDistanceMoved) + ". It is now " + m_transformToScale.localScale);
						}
						m_distanceLastFrame = newDistance;
					}
				}
				else
				{
					m_distanceLastFrame = null;
					if (Input.touchCount <= 0 && PinchToZoomActive)
					{
						PinchToZoomActive = false;
						if (Zooming != null)
						{
							Zooming(PinchToZoomActive);
						}
					}
				}
			}
			// If the range is inverted, the target is pinned to the midpoint of min and max
			// instead of being clamped.
			if (m_minScale > m_maxScale)
			{
				if (!m_forcingZoom)
				{
					LogIt.Error("PinchToZoom", "m_minScale should always be less than m_maxScale");
					m_targetScale = 0.5f * (m_minScale + m_maxScale);
				}
			}
			else
			{
				if (!m_forcingZoom)
				{
					m_targetScale = Mathf.Clamp(m_targetScale, m_minScale, m_maxScale);
				}
			}
			// Exponential easing: with a factor of 3 at 60 fps, the scale closes about 5% of the
			// remaining gap each frame.
			float scale = Mathf.Lerp(m_transformToScale.localScale.x, m_targetScale,
				m_scaleSpeedFactor * Time.deltaTime);
			if (m_transformToScale.localScale != scale * Vector3.one)
			{
				m_transformToScale.localScale = scale * Vector3.one;
				// Assigning velocity replaces any scroll momentum with a near-zero value.
				m_scrollRectToDisable.velocity = new Vector2(0.00001f, 0.000001f);
				// Forces a layout pass so the normalized positions read below reflect the new
				// content size before they are clamped to 0..1.
				Canvas.ForceUpdateCanvases();
				m_scrollRectToDisable.horizontalNormalizedPosition = Mathf.Clamp(
					m_scrollRectToDisable.horizontalNormalizedPosition, 0,
					1);
				m_scrollRectToDisable.verticalNormalizedPosition = Mathf.Clamp(
					m_scrollRectToDisable.verticalNormalizedPosition, 0,
					1);
			}
			m_targetScale = Mathf.Max(m_targetScale, m_minScale);
		}

		private float? GetDistanceBetweenTouches()
		{
			if (Input.touchCount < 2)
			{
				LogIt.Error("PinchToZoom", "Can only get distance between two touches.");
				return null;
			}
			// Only touch indices 0 and 1 are used; any further touches are ignored.
			var t1 = Input.GetTouch(0);
			var t2 = Input.GetTouch(1);
			return Vector2.Distance(t1.position, t2.position);
		}

		#endregion
	}
}
