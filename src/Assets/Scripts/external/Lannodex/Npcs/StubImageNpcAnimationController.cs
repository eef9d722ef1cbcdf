/*
 * Stands in for a real NPC animation controller. Each BaseNpcAnimationController override logs a
 * warning naming this object instead of animating. SetSkin logs an error instead.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Placeholder for a animation controller blueprint.
	/// </summary>
	public class StubImageNpcAnimationController : BaseNpcAnimationController
	{
		[SerializeField]
		private Image m_stubImage;
		public override void Hit()
		{
			Debug.LogWarning("Need actual animations for " + this.name);
		}

		public override void Idle()
		{
			Debug.LogWarning("Need actual animations for " + this.name);
		}

		public override void LoopSuperMivilinAnim(string animClipName)
		{
			Debug.LogWarning("Need actual animations for " + this.name);
		}

		public override void Miss()
		{
			Debug.LogWarning("Need actual animations for " + this.name);
		}

		public override void PlaySuperMivilinAnim(string animClipName, Action finishedCallback)
		{
			Debug.LogWarning("Need actual animations for " + this.name);
			// Invokes the callback at once, so a caller waiting for the super animation to end
			// continues straight away instead of waiting on an animation that never plays.
			if (finishedCallback != null)
			{
				finishedCallback();
			}
		}

		public override void Super()
		{
			Debug.LogWarning("Need actual animations for " + this.name);
		}

		public override void Win()
		{
			Debug.LogWarning("Need actual animations for " + this.name);
		}

        public override void Lose(Action finishedCallback = null)
		{
			Debug.LogWarning("Need actual animations for " + this.name);
		}

		public override void SetSkin(string skinName)
		{
			// Logged as an error rather than a warning, unlike the other overrides.
			Debug.LogError("StubImageNpcANimationController.SetSkin does nothing.");
		}
	}
}
