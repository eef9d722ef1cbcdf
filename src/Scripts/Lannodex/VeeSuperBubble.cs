/*
 * Defines a super bubble that, on activation, schedules pops in a V shape widening up-left and
 * up-right over four rows from its own position, each row later than the one below. It also
 * schedules its own pop. Its pop animation plays a sound and a pooled effect, then waits 1.5 s
 * before the base sequence.
 */
namespace QuameVio.Lannodex
{
	using BubbleShooter;
	using System.Collections;
	using UnityEngine;

    public class VeeSuperBubble : BaseSuperBubble
    {
		[SerializeField] private GameObject m_superEffect;
		[SerializeField] private AudioClip m_activateSFX;

		[SerializeField]
		private float m_effectDelay = 0.2f;

		public override void Activate()
        {
			AnnounceSuperActivated();

            SchedulePops();

			SchedulePop(0, false);

            base.Activate();
        }

		protected override IEnumerator PopAnimationSequence()
		{
			if (m_activateSFX != null)
			{
				AudioManager.instance.PlaySoundEffect(m_activateSFX);
			}

			PlaySuperEffect();

			yield return new WaitForSeconds(1.5f);

			yield return StartCoroutine(base.PopAnimationSequence());
		}

		private void SchedulePops()
		{
			// Random.value lies between 0 and 1, so this self-pop delay falls between 1 and 1.5
			// seconds.
			SchedulePop(1f + 0.5f * Random.value, false);
			PopBubbles(m_effectDelay);
		}

		/// <summary>
		/// Returns without error if the prefab, the pooled instance or its Animator is missing. The
		/// instance is parented to this bubble's parent rather than to this bubble.
		/// </summary>
		private void PlaySuperEffect()
		{
			if (m_superEffect == null)
			{
				return;
			}

			GameObject superEffect = PoolManager.GetInstance(m_superEffect);

			if (superEffect == null || superEffect.transform == null)
			{
				return;
			}

			superEffect.transform.position = transform.position;
			superEffect.transform.SetParent(transform.parent);

			Animator controller = superEffect.GetComponent<Animator>();
			if (controller == null)
			{
				return;
			}

			controller.SetTrigger("On");
		}

		/// <summary>
		/// Tracks four cells, two per arm. Row 1 starts one step up-left plus one more left, one
		/// step up-left, one step up-right, and one step up-right plus one more right. Each later
		/// row moves the left pair up-left and the right pair up-right.
		/// </summary>
		private void PopBubbles(float initialDelay = 0)
		{
			VectorHex[] positions = new VectorHex[4];

			for (int rowNumber = 1; rowNumber <= 4; rowNumber++)
			{
				if (rowNumber == 1)
				{
					positions[0] = Position + VectorHex.UpLeft + VectorHex.Left;
					positions[1] = Position + VectorHex.UpLeft;
					positions[2] = Position + VectorHex.UpRight;
					positions[3] = Position + VectorHex.UpRight + VectorHex.Right;
				}
				else if (rowNumber > 1 && rowNumber <= 4)
				{
					positions[0] += VectorHex.UpLeft;
					positions[1] += VectorHex.UpLeft;
					positions[2] += VectorHex.UpRight;
					positions[3] += VectorHex.UpRight;
				}
				else
				{
					LogIt.Error(this, "Unexpected rowNumber " + rowNumber);
				}

				// With the default initialDelay of 0.2, row 1 pops at 0.4 s and row 4 at 1.0 s.
				float rowDelay = 0.2f * rowNumber;

				for (int index = 0; index < positions.Length; index++)
				{
					if (!board.IsValidGridPosition(positions[index]))
					{
						continue;
					}

					var bubbles = board.GetCells(positions[index]);

					if (bubbles == null || bubbles.Count == 0)
					{
						continue;
					}

					foreach (var bubble in bubbles)
					{
						if (!bubble.isDropped && !bubble.isPopped && bubble.isPoppable)
						{
							var baseBubble = bubble as BaseBubble;
							if (baseBubble == null)
							{
								continue;
							}
							bubble.SchedulePop(initialDelay + rowDelay, baseBubble.isChainable);
						}
						// Live ghosts that cannot be popped, because they are invisible, are
						// scheduled at rowDelay alone, without chaining.
						if (!bubble.isDropped && !bubble.isPopped && !bubble.isPoppable && bubble is GhostBubble)
						{
							bubble.SchedulePop(rowDelay, false);
						}
					}
				}
			}
		}
    }
}
