/*
 * Drives a score bar with three star markers. Setting fillAmount updates the bar image and
 * activates each star whose threshold it meets. Each threshold setter moves its star to that point
 * between startPosition and endPosition. Set the thresholds before the first fill, because each
 * one starts at 0 and any fill would meet it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter {
	public class ScoreMeter : MonoBehaviour, IScoreMeter {
		public ImageFillMeter imageFillMeter;
		public ScoreMeterStar star1;
		public ScoreMeterStar star2;
		public ScoreMeterStar star3;

		public Transform startPosition;
		public Transform endPosition;

		private float m_fillAmount;
		/// <summary>
		/// This setter only activates stars, so lowering the fill leaves stars that are already
		/// active turned on.
		/// </summary>
		public float fillAmount {
			get { return m_fillAmount; }
			set {
				m_fillAmount = Mathf.Clamp01(value);
				imageFillMeter.fillAmount = m_fillAmount;
				if (m_fillAmount >= star1Fill && !star1.isActive) {
					star1.Activate();
				}
				if (m_fillAmount >= star2Fill && !star2.isActive) {
					star2.Activate();
				}
				if (m_fillAmount >= star3Fill && !star3.isActive) {
					star3.Activate();
				}
			}
		}

		private float m_star1Fill;
		public float star1Fill {
			get { return m_star1Fill; }
			set {
				m_star1Fill = value;
				SetPositionOnMeter(star1.transform, m_star1Fill);
			}
		}
		private float m_star2Fill;
		public float star2Fill {
			get { return m_star2Fill; }
			set {
				m_star2Fill = value;
				SetPositionOnMeter(star2.transform, m_star2Fill);
			}
		}
		private float m_star3Fill;
		public float star3Fill {
			get { return m_star3Fill; }
			set {
				m_star3Fill = value;
				SetPositionOnMeter(star3.transform, m_star3Fill);
			}
		}

		/// <summary>
		/// Normalized times magnitude is the full start-to-end offset, so 0.5 lands halfway;
		/// percent is not clamped.
		/// </summary>
		private void SetPositionOnMeter(Transform t, float percent) {
			t.position = startPosition.position + (percent) * ((endPosition.position - startPosition.position).normalized) * (endPosition.position - startPosition.position).magnitude;
		}
	}
}
