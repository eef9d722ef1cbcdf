using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Drops every board bubble that is no longer held: a cell is held when it is on the first row (the ceiling)
    /// or holds an anchor bubble, or touches a held cell. Cells on any layer count, so a bubble under an overlay
    /// keeps the overlay up and the other way round.
    /// </summary>
    public class MultilayerDropUnanchoredBubblesCommand
    {
        private readonly BubbleShooter m_bubbleShooter;
        private readonly VectorHex[] m_neighbors = new VectorHex[6];

        public MultilayerDropUnanchoredBubblesCommand(BubbleShooter bubbleShooter)
        {
            m_bubbleShooter = bubbleShooter;
        }

        public void Execute()
        {
            IBoard board = m_bubbleShooter.Board;
            int firstRow = m_bubbleShooter.FirstRowIndex;

            var liveBubbles = new List<IBubble>();
            var occupiedPositions = new HashSet<VectorHex>();
            var heldPositions = new HashSet<VectorHex>();
            var positionsToVisit = new Queue<VectorHex>();

            int count = board.GetAllCellsNonAlloc(ref BubbleShooter.PreAllocatedBubbleCache);
            for (int i = 0; i < count; i++)
            {
                IBubble bubble = BubbleShooter.PreAllocatedBubbleCache[i];
                if (bubble == null || bubble.isPopped || bubble.isDropped || bubble.isScheduledToPop)
                {
                    continue;
                }

                VectorHex position = bubble.Position;
                liveBubbles.Add(bubble);
                occupiedPositions.Add(position);
                if ((bubble.isAnchor || position.row <= firstRow) && heldPositions.Add(position))
                {
                    positionsToVisit.Enqueue(position);
                }
            }

            while (positionsToVisit.Count > 0)
            {
                VectorHex.GetNeighborsNonAlloc(positionsToVisit.Dequeue(), m_neighbors);
                foreach (VectorHex neighbor in m_neighbors)
                {
                    if (occupiedPositions.Contains(neighbor) && heldPositions.Add(neighbor))
                    {
                        positionsToVisit.Enqueue(neighbor);
                    }
                }
            }

            foreach (IBubble bubble in liveBubbles)
            {
                if (!heldPositions.Contains(bubble.Position) && !bubble.isDropped)
                {
                    bubble.Drop();
                }
            }
        }
    }
}
