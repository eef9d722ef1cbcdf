/*
 * Defines a super bubble that, on activation, schedules pops in a narrow band over the nine rows
 * with lower row indices than its own, each row later than the one before. It then schedules its
 * own pop. Its pop animation plays a sound and a pooled effect and waits before running the base
 * sequence.
 */
namespace QuameVio.Lannodex
{
    using System.Collections;
    using System.Collections.Generic;
    using QuameVio.BubbleShooter;
    using UnityEngine;

    public class NorthSuperBubble : BaseSuperBubble
    {
        [SerializeField] private GameObject m_superEffect;
        [SerializeField] private AudioClip m_activateSFX;

        private const int SUPER_HEIGHT = 9;

        [SerializeField]
        private float m_effectDelay = 0.2f;

        public override void Activate()
        {
            AnnounceSuperActivated();

            //pops out from the top of this row down to SUPER_HEIGHT amount of rows below, and pops beside for size
            int columnShift = (row % 2) != 1 ? -1 : 1;

            for (int n = 1; n <= SUPER_HEIGHT; n++)
            {
                int bubbleRow = row - n;
                // Each row waits 0.09 s longer: from row 10 the first row, 9, pops at 0.2 + 0.09 =
                // 0.29 s and the ninth, row 1, at 0.2 + 0.81 = 1.01 s.
                float delay = n * 0.09f;

                if (n % 2 == 1)
                {
                    SchedulePopAt(VectorHex.FromColumnRowCoordinates(col + columnShift, bubbleRow), m_effectDelay + delay);
                    SchedulePopAt(VectorHex.FromColumnRowCoordinates(col, bubbleRow), m_effectDelay + delay);
                }
                else
                {
                    SchedulePopAt(VectorHex.FromColumnRowCoordinates(col - 1, bubbleRow), m_effectDelay + delay);
                    SchedulePopAt(VectorHex.FromColumnRowCoordinates(col, bubbleRow), m_effectDelay + delay);
                    SchedulePopAt(VectorHex.FromColumnRowCoordinates(col + 1, bubbleRow), m_effectDelay + delay);
                }
            }

            SchedulePop(0, false);

            base.Activate();
        }

        /// <summary>
        /// Skips off-grid or empty positions. Live, poppable bubbles derived from BaseBubble are
        /// scheduled with their own chaining flag. Live ghosts that cannot be popped, because they
        /// are invisible, are scheduled without chaining.
        /// </summary>
        private void SchedulePopAt(VectorHex position, float delay)
        {
            if (!board.IsValidGridPosition(position))
            { 
                return;
            }

            List<IBubble> cells = board.GetCells(position);
            if (cells == null || cells.Count == 0)
            {
                return;
            }

            foreach (var cell in cells)
            {
                if (!cell.isDropped && !cell.isPopped && cell.isPoppable)
                {
                    var baseBubble = cell as BaseBubble;
                    if (baseBubble == null)
                    {
                        continue;
                    }
                    cell.SchedulePop(delay, baseBubble.isChainable);
                }
                if (!cell.isDropped && !cell.isPopped && !cell.isPoppable && cell is GhostBubble)
                {
                    cell.SchedulePop(delay, false);
                }

            }
        }

        protected override IEnumerator PopAnimationSequence()
        {
            if (m_activateSFX != null)
            {
                AudioManager.instance.PlaySoundEffect(m_activateSFX);
            }

            // The effect is placed at this bubble and triggered; the wait of 0.72 s plus
            // m_effectDelay runs before the base pop animation.
            GameObject superEffect = PoolManager.GetInstance(m_superEffect);

            superEffect.transform.position = transform.position;

            Animator controller = superEffect.GetComponent<Animator>();

            controller.SetTrigger("On");

            yield return new WaitForSeconds(0.72f + m_effectDelay);

            yield return StartCoroutine(base.PopAnimationSequence());
        }
    }


}
