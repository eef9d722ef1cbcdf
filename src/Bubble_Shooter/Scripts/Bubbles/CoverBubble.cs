/*
 * A cover bubble on layer 1 that sits over the layer-0 bubble in its cell and holds a lock on it.
 * The lock is taken at each turn start and released when the cover pops, drops, spawns or
 * despawns. The property setter always releases the old bubble's lock before locking the new one,
 * so locks stay paired. The cover schedules its own pop when a neighbor lands, or when a neighbor
 * is popped with PopCondition.Pop.
 */
using UnityEngine;


namespace QuameVio.BubbleShooter
{
	public class CoverBubble : BaseBubble, IHandleTurnStart, IHandleBubblePop, IHandleBubbleLanded
	{
        private const int LAYER = 1;
        public override int layer { get { return LAYER; } }

        private const int defaultLayer = 0;

		[SerializeField]
		private GameObject artPrefab;

		private IBubble m_affectedBubble;
		private IBubble affectedBubble
		{
			get
			{
				return m_affectedBubble;
			}
			set
			{
				if (m_affectedBubble != null)
				{
					m_affectedBubble.RemoveLock();
				}
				m_affectedBubble = value;
				if (m_affectedBubble != null)
				{
					m_affectedBubble.AddLock();
				}
			}
		}

        private int m_scheduledOnFrame = -1;

        public override void Pop()
        {
            base.Pop();

            affectedBubble = null;
        }

        public override void Drop()
        {
            base.Drop();

            affectedBubble = null;
        }

        public override void SchedulePop(float delay, bool activateUponPop)
        {
            // Only a repeat schedule from an earlier frame that would end later is passed on to
            // the covered bubble. For example, a pop scheduled at time 2 with delay 1 ends at 3; a
            // call at 2.5 with delay 1 ends at 3.5, so it is forwarded.
            if (isScheduledToPop && m_scheduledOnFrame != Time.frameCount)
            {
                if (Time.time + delay > m_schedulePopStartTime + m_schedulePopDelay)
                {
                    if (affectedBubble != null)
                    {
                        affectedBubble.SchedulePop(delay, activateUponPop);
                    }
                }
            }

            base.SchedulePop(delay, activateUponPop);

            m_scheduledOnFrame = Time.frameCount;
        }

        public override void OnSpawn()
		{
			base.OnSpawn();

            SetArt(artPrefab, artPlacement);

            m_scheduledOnFrame = -1;
            affectedBubble = null;
		}

        public override void OnDespawn()
        {
            // Clearing before the base despawn releases the lock on the covered bubble.
            affectedBubble = null;
            base.OnDespawn();
        }

	    #region IHandleTurnStart

		public void OnTurnStart()
		{
			// This re-reads the layer-0 bubble under this cell on every turn start.
			affectedBubble = board.GetCell(Position, defaultLayer);
		}
		#endregion

		#region IHandleBubblePop

		public void OnBubblePopped(IBubble bubble)
		{
			if (isPopped || isDropped || isScheduledToPop)
			{
				return;
			}

			if (Position.IsNeighbor(bubble.Position) && bubble.wasPoppedBy == PopCondition.Pop)
			{
				SchedulePop(0f, false);
			}
		}

		public void OnBubblePopEnded(IBubble bubble)
		{
		}

		#endregion
		#region IHandleBubbleLanded

		public void OnBubbleLanded(IBubble bubble)
		{
			if (isPopped || isDropped || isScheduledToPop)
			{
				return;
			}
            if (Position.IsNeighbor(bubble.Position))
			{
				SchedulePop(0f, false);
			}
		}
		#endregion
	}
}
