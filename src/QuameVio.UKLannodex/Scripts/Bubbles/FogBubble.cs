/*
 * Fog sits on layer 1 and covers the layer-0 bubble in the same cell, which it re-reads at every
 * turn start. It subscribes to that bubble's drop and pop events, so the fog drops or pops along
 * with it. The fog also pops itself when a bubble lands in a neighboring cell, and a link pop
 * passes through to pop the covered bubble.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    using UnityEngine;


    public class FogBubble : BaseBubble, IHandleTurnStart, IHandleBubbleLanded
    {
        private const int LAYER = 1;

        [SerializeField]
        GameObject artPrefab;

        /// <summary>
        /// Gets or sets the bubble that this fog is covering.
        /// </summary>
        IBubble m_affectedBubble;
        /// <summary>
        /// The setter moves the event subscriptions from the old bubble to the new one. Assigning
        /// null detaches them, which is why every pop, drop, spawn and despawn path clears this
        /// value.
        /// </summary>
        IBubble affectedBubble
        {
            get
            {
                return m_affectedBubble;
            }
            set
            {
                if (m_affectedBubble != null)
                {
                    m_affectedBubble.DropEvent -= OnAffectedBubbleDropped;
                    m_affectedBubble.PopEvent -= OnAffectedBubblePopped;
                }

                m_affectedBubble = value;

                if (m_affectedBubble != null)
                {
                    m_affectedBubble.DropEvent += OnAffectedBubbleDropped;
                    m_affectedBubble.PopEvent += OnAffectedBubblePopped;
                }
            }
        }

        /// <inheritdoc />
        public override int layer
        {
            get
            {
                return LAYER;
            }
        }

        public override void OnSpawn()
        {
            base.OnSpawn();
            SetArt(artPrefab, artPlacement);
            affectedBubble = null;
        }

        public override void OnDespawn()
        {
            affectedBubble = null;
            base.OnDespawn();
        }

        public override void Pop()
        {
            base.Pop();
            // A link pop also pops the covered bubble; pops of any other kind leave it in place.
            if (wasPoppedBy == PopCondition.Link)
            {
                // Pop the target
                affectedBubble.Pop();
            }
            
            affectedBubble = null;
        }

        public override void Drop()
        {
            base.Drop();
            affectedBubble = null;
        }

        public void OnTurnStart()
        {
            // Covers whatever occupies layer 0 of this cell at the start of each turn. An empty
            // cell yields null and nothing is subscribed.
            affectedBubble = board.GetCell(Position, 0);
        }

        public void OnBubbleLanded(IBubble bubble)
        {
            if (bubble == null)
            {
                LogIt.Error(this, "OnBubbleLanded(null) was called.");
                return;
            }

            // Any landing in an adjacent cell clears the fog. Landings elsewhere are ignored.
            if (Position.IsNeighbor(bubble.Position))
            {
                Pop();
            }
        }

        private void OnAffectedBubbleDropped(IBubble obj)
        {
            Drop();
            affectedBubble = null;
        }

        private void OnAffectedBubblePopped(IBubble bubble)
        {
            // Marks the covered bubble's pop as a Match, then pops the fog.
            bubble.wasPoppedBy = PopCondition.Match;
            Pop();
            affectedBubble = null;
        }
    }
}
