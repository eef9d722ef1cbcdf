/*
 * Plays an optional clip through the AudioManager at each of the four transition events of an
 * IPopup on the same object, subscribing in OnEnable and unsubscribing in OnDisable.
 */
using QuameVio.Popups;
using UnityEngine;

namespace QuameVio.BubbleShooter { 
	public class PopupSoundEffects : MonoBehaviour {
		[SerializeField]
		private AudioClip introStartSfx = default(AudioClip);
		[SerializeField]
		private AudioClip introEndSfx = default(AudioClip);
		[SerializeField]
		private AudioClip outroStartSfx = default(AudioClip);
		[SerializeField]
		private AudioClip outroEndSfx = default(AudioClip);

		private IPopup popup;

		#region Unity events
		private void Awake() {
			popup = GetComponent<IPopup>();
		}
		private void OnEnable() {
			// With no IPopup on the object nothing is subscribed and the component stays silent;
			// Awake runs before OnEnable, so popup has already been looked up here.
			if (popup != null) {
				popup.IntroStartEvent += OnIntroStart;
				popup.IntroEndEvent += OnIntroEnd;
				popup.OutroStartEvent += OutroStart;
				popup.OutroEndEvent += OutroEnd;
			}
		}
		private void OnDisable() {
			if (popup != null) {
				popup.IntroStartEvent -= OnIntroStart;
				popup.IntroEndEvent -= OnIntroEnd;
				popup.OutroStartEvent -= OutroStart;
				popup.OutroEndEvent -= OutroEnd;
			}
		}
		#endregion

		/// <summary>
		/// The handlers are virtual so a subclass can replace a sound; an unassigned clip skips
		/// playback.
		/// </summary>
		protected virtual void OnIntroStart(IPopup popup) {
			if (introStartSfx) {
				AudioManager.instance.PlaySoundEffect(introStartSfx);
			}
		}
		protected virtual void OnIntroEnd(IPopup popup) {
			if (introEndSfx) {
				AudioManager.instance.PlaySoundEffect(introEndSfx);
			}
		}
		protected virtual void OutroStart(IPopup popup) {
			if (outroStartSfx) {
				AudioManager.instance.PlaySoundEffect(outroStartSfx);
			}
		}
		protected virtual void OutroEnd(IPopup popup) {
			if (outroEndSfx) {
				AudioManager.instance.PlaySoundEffect(outroEndSfx);
			}
		}
	}
}
