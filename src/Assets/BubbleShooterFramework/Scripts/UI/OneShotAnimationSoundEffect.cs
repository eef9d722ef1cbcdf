/*
 * Plays an optional clip through the AudioManager each time the sibling one-shot animation raises
 * its start event, listening only while this component is enabled.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter {
	public class OneShotAnimationSoundEffect : MonoBehaviour {
		[SerializeField]
		private AudioClip sfx;

		private IOneShotAnimation anim;

		#region Unity events
		private void Awake() {
			anim = GetComponent<IOneShotAnimation>();
		}

		private void OnEnable() {
			anim.StartEvent += OnStart;
		}

		private void OnDisable() {
			anim.StartEvent -= OnStart;
		}
		#endregion

		private void OnStart(IOneShotAnimation x) {
			if (sfx) {
				AudioManager.instance.PlaySoundEffect(sfx);
			}
		}
	}
}
