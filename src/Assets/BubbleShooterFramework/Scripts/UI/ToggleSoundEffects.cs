/*
 * Plays onSfx or offSfx through AudioManager when the Toggle on the same GameObject changes value,
 * and listens only while this component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter {
	public class ToggleSoundEffects : MonoBehaviour {
		private Toggle toggle;
		public AudioClip onSfx;
		public AudioClip offSfx;

		#region Unity events
		private void Awake() {
			toggle = GetComponent<Toggle>();
		}
		private void OnEnable() {
			toggle.onValueChanged.AddListener(OnClick);
		}
		private void OnDisable() {
			// Unity's bool test skips the removal if the Toggle is missing or already destroyed.
			if (toggle) {
				toggle.onValueChanged.RemoveListener(OnClick);
			}
		}
		#endregion

		private void OnClick(bool isOn) {
			if (isOn) {
				if (onSfx) {
					AudioManager.instance.PlaySoundEffect(onSfx);
				}
			}
			else {
				if (offSfx) {
					AudioManager.instance.PlaySoundEffect(offSfx);
				}
			}
		}
	}
}
