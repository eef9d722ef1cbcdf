/*
 * Super bubble that spins once shot and, when activated, schedules pops for bubbles on every layer
 * of the nearby cells. It then pops itself with a pooled explosion effect and sound. NotifyShot
 * turns the spin on; OnSpawn and Activate turn it off.
 */
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class BombBubble : BaseSuperBubble, INotifyWhenShot
    {
        [SerializeField]
        private float m_effectDelay = .2f;

        [SerializeField]
        private float m_rotateSpeed = 50.0f;

        [SerializeField]
        private GameObject m_superEffect;

        [SerializeField]
        private AudioClip m_bombActivateSFX;

        private bool m_shouldRotate;

        public override void OnSpawn()
        {
            m_shouldRotate = false;
            artPlacement.rotation = Quaternion.identity;
            base.OnSpawn();
        }

        private void Update()
        {
            if (m_shouldRotate)
            {
                // Rotation is a fixed m_rotateSpeed degrees around z per frame, e.g. 50 degrees
                // every rendered frame with the default.
                artPlacement.Rotate(new Vector3(0, 0, 1) * m_rotateSpeed);
            }
        }

        public override void Activate()
        {
            m_shouldRotate = false;
            AnnounceSuperActivated();
            // Collects positions within range 2 of the bomb; those off the grid are filtered out
            // below.
            VectorHex[] neighborPositions = Position.GetInRange(2);

            for (int i = 0; i < neighborPositions.Length; i++)
            {
                if (board.IsValidGridPosition(neighborPositions[i]))
                {
                    List<IBubble> cellBubbles = board.GetCells(neighborPositions[i]);

                    if (cellBubbles != null && cellBubbles.Count > 0)
                    {
                        foreach (IBubble neighbor in cellBubbles)
                        {
							if (neighbor == this) 
							{
								continue;
							}
							// Poppable neighbors pop after m_effectDelay seconds (0.2 by default),
							// chaining only if the neighbor itself is chainable; anything not a
							// BaseBubble is skipped.
							if (!neighbor.isDropped && !neighbor.isPopped && neighbor.isPoppable)
							{
								var neighborBase = neighbor as BaseBubble;
								if (neighborBase == null)
								{
									continue;
								}
								neighbor.SchedulePop(m_effectDelay, neighborBase.isChainable);
							}
							// Non-poppable ghosts are still cleared by the blast, without
							// chaining; this branch and the one above exclude each other through
							// isPoppable.
							if (!neighbor.isDropped && !neighbor.isPopped && !neighbor.isPoppable && neighbor is GhostBubble)
							{
								neighbor.SchedulePop(m_effectDelay, false);
							}
                        }
                    }
                }
            }
            // The bomb itself pops immediately, before base.Activate runs.
            SchedulePop(0f, false);
            base.Activate();
        }

        protected override IEnumerator PopAnimationSequence()
        {
            if (m_bombActivateSFX)
            {
                AudioManager.instance.PlaySoundEffect(m_bombActivateSFX);
            }
            GameObject superEffect = PoolManager.GetInstance(m_superEffect);
            superEffect.transform.position = transform.position;

            Animator superAnim = superEffect.GetComponent<Animator>();
            superAnim.SetTrigger("On");

            yield return StartCoroutine(base.PopAnimationSequence());
        }

        #region INotifyWhenShot

        public void NotifyShot()
        {
            m_shouldRotate = true;
        }

        #endregion
    }
}
