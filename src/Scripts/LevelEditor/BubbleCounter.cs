/*
 * Keeps an integer count shown in an input field, changed by plus and minus buttons or by typing,
 * and raises ValueChanged whenever the number actually changes. Listeners are added in OnEnable
 * and removed in OnDisable, so a disabled counter ignores its buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using System;


namespace QuameVio.BubbleShooter.LevelEditor {
	public class BubbleCounter : MonoBehaviour {

		public event Action<int> ValueChanged;

		public InputField valueInputField;
		public Button plusButton;
		public Button minusButton;

		[SerializeField]
		private int m_value;

		public int value {
			get {
				return m_value;
			}
			// ValueChanged fires only on a real change, but the field text is rewritten every
			// time, which puts the number back after a rejected edit.
			set {
				var oldValue = m_value;
				m_value = value;
				if (oldValue != m_value && ValueChanged != null) {
					ValueChanged (m_value);
				}
				valueInputField.text = m_value.ToString ();
			}
		}

		/// <summary>
		/// Shows the serialized starting value before any edit or button press.
		/// </summary>
		private void Awake () {
			valueInputField.text = m_value.ToString ();
		}


		private void OnEnable () {
			plusButton.onClick.AddListener (OnPlusButtonClicked);
			minusButton.onClick.AddListener (OnMinusButtonClicked);
			valueInputField.onEndEdit.AddListener (OnCountInputEditEnded);
		}


		private void OnDisable () {
			if (plusButton) {
				plusButton.onClick.RemoveListener (OnPlusButtonClicked);
			}
			if (minusButton) {
				minusButton.onClick.RemoveListener (OnMinusButtonClicked);
			}
			if (valueInputField) {
				valueInputField.onEndEdit.RemoveListener (OnCountInputEditEnded);
			}
		}


		private void OnPlusButtonClicked () {
			this.value++;
		}


		private void OnMinusButtonClicked () {
			this.value--;
		}


		private void OnCountInputEditEnded (string text) {
			int value;
			// Text that does not parse as an int, such as "abc" or an empty field, writes the
			// current value back so the field again shows the last good number.
			if (int.TryParse (text, out value)) {
				this.value = value;
			} else {
				this.value = this.m_value;
			}
		}
	}
}
