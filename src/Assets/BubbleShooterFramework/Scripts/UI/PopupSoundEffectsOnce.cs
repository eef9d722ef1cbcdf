/*
 * Wraps the base popup sound hooks so each of the four intro and outro sounds can be limited to
 * its first playback. Each hook checks its serialized Once flag and its Done flag. The Done flag
 * is set after every base call, even while Once is off, so a sound that has already played is
 * suppressed if Once is turned on later.
 */
using QuameVio.Popups;
using UnityEngine;

namespace QuameVio.BubbleShooter {
	public class PopupSoundEffectsOnce : PopupSoundEffects {
		[SerializeField]
		private bool introStartSfxOnce = false;
		[SerializeField]
		private bool introEndSfxOnce = false;
		[SerializeField]
		private bool outroStartSfxOnce = false;
		[SerializeField]
		private bool outroEndSfxOnce = false;

		/// <summary>
		/// These flags are not serialized and are never reset, so they last for the lifetime of
		/// this instance.
		/// </summary>
		private bool introStartSfxDone = false;
		private bool introEndSfxDone = false;
		private bool outroStartSfxDone = false;
		private bool outroEndSfxDone = false;

		protected override void OnIntroStart(IPopup popup) {
			if (introStartSfxOnce && introStartSfxDone) {
				return;
			}

			base.OnIntroStart(popup);
			introStartSfxDone = true;
		}
		protected override void OnIntroEnd(IPopup popup) {
			if (introEndSfxOnce && introEndSfxDone) {
				return;
			}

			base.OnIntroEnd(popup);
			introEndSfxDone = true;
		}
		protected override void OutroStart(IPopup popup) {
			if (outroStartSfxOnce && outroStartSfxDone) {
				return;
			}

			base.OutroStart(popup);
			outroStartSfxDone = true;
		}
		protected override void OutroEnd(IPopup popup) {
			if (outroEndSfxOnce && outroEndSfxDone) {
				return;
			}

			base.OutroEnd(popup);
			outroEndSfxDone = true;
		}
	}
}
