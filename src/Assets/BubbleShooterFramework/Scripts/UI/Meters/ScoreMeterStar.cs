/*
 * Fires the animator trigger the first time the star is activated; later calls do nothing because
 * isActive stays set.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter {
	public class ScoreMeterStar : MonoBehaviour {
		public string activeParameter;
		public Animator animator;

		public bool isActive { get; private set; }

		public void Activate() {
			if (isActive) {
				return;
			}

			isActive = true;
			animator.SetTrigger(activeParameter);
		}
	}
}
