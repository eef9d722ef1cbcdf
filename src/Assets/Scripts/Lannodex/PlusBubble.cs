/*
 * Makes a bubble that pops itself when activated, when touched by a thrown bubble before
 * activation, or when any bubble lands next to it, each time only if it is poppable. GetVFX hands
 * out a pooled instance of the trail effect, or logs an error and returns null if no prefab is
 * assigned.
 */
using UnityEngine;
using QuameVio.BubbleShooter;
namespace QuameVio.Lannodex
{
    public sealed class PlusBubble : BaseBubble, IHandleBubbleTouchBeforeActivation, IHandleBubbleLanded
    {
        [SerializeField]
        GameObject m_artPrefab;

        [SerializeField]
        GameObject m_plusBubbleTrailVFX;

        public GameObject GetVFX()
        {
            if (m_plusBubbleTrailVFX)
            {
                return PoolManager.GetInstance(m_plusBubbleTrailVFX);
            }
            else
            {
                LogIt.Error("PlusBubble", "Plus Bubble VFX is missing");
                return null;
            }
        }

        public override void OnSpawn()
        {
            SetArt(m_artPrefab, artPlacement);
            base.OnSpawn();
        }

        public override void Activate()
        {
            // Base activation runs first, and the poppable check comes after it.
            base.Activate();
            if (isPoppable)
            Pop();
        }

        public void OnBubbleTouchBeforeActivation(IBubble bubble)
        {
            if(isPoppable)
            Pop();
        }

        public void OnBubbleLanded(IBubble bubble)
        {
            // Only a landing on a neighbouring cell counts.
            if (Position.IsNeighbor(bubble.Position)&&isPoppable)
            {
                Pop();
            }
        }
    }
}
