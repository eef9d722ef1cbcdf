/*
 * Makes a bubble that, when activated, clears its own board row in both directions, rippling
 * outward one cell at a time. StartPoppingBubblesAtSide walks from the neighbouring cell to the
 * edge of the grid and hands each cell to SchedulePopAtPosition with a delay that grows with
 * distance. SchedulePopAtPosition filters the bubbles in that cell: dropped or popped ones are
 * skipped, poppable ones are scheduled, and ghost, mirror and prime-explode bubbles are popped
 * even when not poppable. ModifyPopEffectOnBubbleAndPop gives each target this bubble's per-bubble
 * VFX and marks it as chained before scheduling it, then this bubble schedules its own pop.
 */
using UnityEngine;
using QuameVio.BubbleShooter;
namespace QuameVio.Lannodex
{
    public class HorizontalZapBubble : BaseBubble
    {
        [SerializeField]
        GameObject m_artPrefab;
        [SerializeField]
        GameObject m_perBubblePopVFXPrefab;
        [SerializeField]
        float m_initialActivationDelay = 0.1f;
        [SerializeField]
        float m_perBubblePopDelay = 0.1f;

        public override void OnSpawn()
        {
            SetArt(m_artPrefab, artPlacement);
            base.OnSpawn();
        }

        public override void Activate()
        {
            //Schedule Pop on each bubble for each side of the bubble.
            StartPoppingBubblesAtSide(VectorHex.Left);
            StartPoppingBubblesAtSide(VectorHex.Right);
            //Schedule Pop on this bubble.
            SchedulePop(0.05f, false);
            //Common Activation behaviour.
            base.Activate();
        }
        void StartPoppingBubblesAtSide(VectorHex side)
        {
            VectorHex startHex = Position + side;
            int column = 1;
            while (board.IsValidGridPosition(startHex))
            {
                // The delay grows linearly with distance. With both delays at their 0.1 defaults,
                // the first cell pops at 0.2 s, the second at 0.3 s and the third at 0.4 s.
                float calculatedDelay = column * m_perBubblePopDelay;
                SchedulePopAtPosition(startHex, calculatedDelay + m_initialActivationDelay);
                startHex += side;
                column++;
                //Safety
                if (column > 20)
                {
                    // The walk stops once column passes 20, so at most 20 cells per side are
                    // scheduled, even if IsValidGridPosition never turns false.
                    LogIt.Error(this, "Why is this method iterating 20 times ? This should never happen");
                    break;
                }
            }
        }
        void SchedulePopAtPosition(VectorHex position, float delayPop)
        {
            var bubbles = board.GetCells(position);
            // A cell may hold no list or an empty list; either one means there is nothing to pop
            // there.
            if (bubbles == null || bubbles.Count == 0)
            {
                //empty cell !
                return;
            }
            foreach (IBubble tempBubble in bubbles)
            {

                //bubble is already popped or no eligible for popping.
                if (tempBubble.isDropped || tempBubble.isPopped)
                {
                    continue;
                }
                else if (tempBubble.isPoppable)
                {
                    // Bubbles that are already scheduled keep their earlier delay and pop effect.
                    if (!tempBubble.isScheduledToPop)
                        ModifyPopEffectOnBubbleAndPop((BaseBubble)tempBubble, delayPop);
                }
                else
                {
                    //not poppable nut chainedPoppable
                    if (tempBubble is GhostBubble)
                    {
                        if ((tempBubble as GhostBubble).IsInvisible)
                        {
                            // This returns rather than continues, so an invisible ghost also ends
                            // the check of any bubbles after it in the same cell list.
                            return;
                        }
                        else
                        {
                            ModifyPopEffectOnBubbleAndPop((BaseBubble)tempBubble, delayPop);

                        }
                    }
                    else if (tempBubble is LannodexMagicMirrorBubble)
                    {
                        ModifyPopEffectOnBubbleAndPop((BaseBubble)tempBubble, delayPop);
                    }
                    else if (tempBubble is PrimeExplodeBubble)
                    {
                        if (!tempBubble.isPopped)
                        {
                            ModifyPopEffectOnBubbleAndPop((BaseBubble)tempBubble, delayPop);
                        }
                    }
                }
            }
        }
        void ModifyPopEffectOnBubbleAndPop(BaseBubble tempBubble, float delayPop)
        {
            // Other horizontal zap bubbles in the row are left alone and are never scheduled by
            // this one.
            if (tempBubble is HorizontalZapBubble)
            {
                //lets not call our own pop effect.
                return;
            }
            tempBubble.OverridePopEffectPrefab = m_perBubblePopVFXPrefab;
            tempBubble.wasPoppedBy = PopCondition.Chained;
            // The target's own isChainable decides whether its pop is chained.
            tempBubble.SchedulePop(delayPop, tempBubble.isChainable);
        }
    }
}
