/*
 * Spreads one fill value across several Images, each covering an equal consecutive slice, like one
 * long bar. With the transition on, Update moves a shown value toward the target so the gap closes
 * over about transitionDuration seconds; otherwise the images update at once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter {
	public class UIMultipleImagerFillMeter : MonoBehaviour {
		[SerializeField]
		private Image[] images = default(Image[]);

		public bool hasTransitionEffect = true;
		public float transitionDuration = 0.5f;

		private float m_fillAmount;
		public float fillAmount {
			get { return m_fillAmount; }
			set {
				if (m_fillAmount != value) {
					m_fillAmount = value;
					if (hasTransitionEffect) {
						float dAmount = fillAmount - pseudoAmount;
						// The rate is per second: a gap of 0.6 over 0.5 seconds gives 1.2 per
						// second.
						m_increment = dAmount / transitionDuration;
					}
					else {
						for (int i = 0; i < images.Length; i++) {
							// With 3 images and 0.5, the slices of 1/3 give 1.5, 0.5 and -0.5,
							// clamped to full, half and empty.
							images[i].fillAmount = Mathf.Clamp01((m_fillAmount - (i * (1.0f / images.Length))) / (1.0f / images.Length));
						}
					}
				}
			}
		}

		private float m_pseudoAmount;
		public float pseudoAmount {
			get { return m_pseudoAmount; }
			private set {
				// Clamping stops each step at fillAmount, so Update's inequality check ends the
				// transition without overshooting.
				if (value >= m_pseudoAmount) {
					m_pseudoAmount = Mathf.Min(value, fillAmount);
				}
				else {
					m_pseudoAmount = Mathf.Max(value, fillAmount);
				}
				for (int i = 0; i < images.Length; i++) {
					images[i].fillAmount = Mathf.Clamp01((m_pseudoAmount - (i * (1.0f / images.Length))) / (1.0f / images.Length));
				}
			}
		}

		private float m_increment;

		#region Unity events
		private void Update() {
			if (hasTransitionEffect && pseudoAmount != fillAmount) {
				pseudoAmount += m_increment * Time.deltaTime;
			}
		}
		#endregion

		public void SetInitialValue(int value) {
			pseudoAmount = value;
		}
	}
}
