/*
 * Shows an integer in a Text, either formatted at once or counting toward a new value over
 * transitionDuration seconds. Setting amount stores the target and a per-second rate. Update
 * advances a float shown value, whose setter clamps it at the target and writes it through
 * Localization.ConvertFloat.
 */
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter {
	public class UITextInteger : MonoBehaviour, IUITextInteger {
		[SerializeField]
		private Text text = default(Text);
		[SerializeField]
		private string format = "N0";

		[SerializeField]
		private bool m_hasTransitionEffect = true;
		[SerializeField]
		private float m_transitionDuration = 0.5f;

		private int m_amount;
		public int amount {
			get { return m_amount; }
			set {
				if (m_amount != value) {
					m_amount = value;
					if (hasTransitionEffect) {
						float dAmount = amount - pseudoAmount;
						// Going from a shown 100 to 400 over 0.5 seconds gives 600 per second, so
						// a 30 fps frame adds about 20.
						m_increment = dAmount / transitionDuration;
					}
					else {
						text.text = m_amount.ToString(format);
					}
				}
			}
		}

		public bool hasTransitionEffect {
			get { return m_hasTransitionEffect; }
			set { m_hasTransitionEffect = value; }
		}
		public float transitionDuration {
			get { return m_transitionDuration; }
			set { m_transitionDuration = value; }
		}

		private float m_pseudoAmount;
		private float pseudoAmount {
			get { return m_pseudoAmount; }
			set {
				if (value >= m_pseudoAmount) {
					m_pseudoAmount = Mathf.Min(value, amount);
				}
				else {
					m_pseudoAmount = Mathf.Max(value, amount);
				}

				text.text = Localization.ConvertFloat(m_pseudoAmount, format);
			}
		}

		private float m_increment;

		#region Unity events
		private void Update() {
			if (hasTransitionEffect && pseudoAmount != amount) {
				pseudoAmount += m_increment * Time.deltaTime;
			}
		}
		#endregion

		/// <summary>
		/// Goes through the same clamping setter as Update, so the start value is bounded by the
		/// current amount.
		/// </summary>
		public void SetInitialValue(int value) {
			pseudoAmount = value;
		}
	}
}
