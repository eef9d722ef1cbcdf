/*
 * A special bubble that, when touched or activated, pops the colored groups next to it. For each
 * of its six hex neighbours, a colored bubble seeds a breadth-first flood fill of connected
 * bubbles of the same color. Each bubble found is scheduled to pop after a delay that grows with
 * its distance from the seed. Poppable bubbles without color that are adjacent are popped at once,
 * and then the rainbow bubble pops itself.
 */
namespace QuameVio.BubbleShooter
{
    using System.Collections.Generic;

    using UnityEngine;

    public class RainbowBubble : BaseBubble, IHandleBubbleTouchBeforeActivation
    {
        #region Fields

        [SerializeField]
        private GameObject artPrefab;

        #endregion

        #region Public Properties

        /// <summary>
        /// Only a getter is overridden here; the color comes straight from the base field.
        /// </summary>
        public override BubbleColorMask bubbleColorMask
        {
            get { return m_bubbleColorMask; }
        }

        #endregion

        #region Public Methods

        public override void Activate()
        {
            // Filled in place by `GetNeighborsNonAlloc` with the six hex neighbours of this
            // bubble's cell.
            VectorHex[] neighbors = new VectorHex[6]
                                    {
                                        new VectorHex(),
                                        new VectorHex(),
                                        new VectorHex(),
                                        new VectorHex(),
                                        new VectorHex(),
                                        new VectorHex()
                                    };
            VectorHex p = VectorHex.FromColumnRowCoordinates(col, row);
            VectorHex.GetNeighborsNonAlloc(p, neighbors);
            foreach (VectorHex neighbor in neighbors)
            {
                // Neighbours that fall off the grid are skipped, so a bubble on the edge seeds
                // fewer than six groups.
                if (!board.IsValidGridPosition(neighbor))
                {
                    continue;
                }

                List<IBubble> cellList = board.GetCells(neighbor);
                if (cellList != null && cellList.Count > 0)
                {
                    for (int i = 0; i < cellList.Count; i++)
                    {
                        IBubble v = cellList[i];
                        if (v == null)
                        {
                            continue;
                        }

                        // Bubbles that are already scheduled are skipped, so a group reached
                        // earlier through another neighbour is not scheduled twice.
                        if (v.isScheduledToPop)
                        {
                            continue;
                        }

                        if (v.bubbleColorMask.HasColor())
                        {
                            // Pop delay is 0.1 seconds per step of distance from the neighbour
                            // that seeds the fill. For example, a bubble three steps away pops
                            // after 0.3 s, and the seed itself pops at 0 s.
                            float delay = 0.0f;
                            float delayModifier = 0.1f;
                            if (v.bubbleColorMask.IsSingleColor())
                            {
                                List<BubbleDistance> closeBubbles =
                                    GetConnectedBubblesWithSameColor(v, v.bubbleColorMask);
                                foreach (BubbleDistance bd in closeBubbles)
                                {
                                    bd.bubble.wasPoppedBy = PopCondition.BubbleType;
                                    bd.bubble.SchedulePop(delay + delayModifier * bd.distance);
                                }
                            }
                            else
                            {
                                // A multi-color neighbour floods once for each of its colors. A
                                // bubble reached by more than one of those floods keeps the larger
                                // distance. For example, a bubble at distance 1 through red and
                                // distance 2 through blue ends up at 2, which gives a 0.2 s delay.
                                Dictionary<IBubble, BubbleDistance> bubbleDistanceDict = new Dictionary<IBubble, BubbleDistance>();
                                var enumerable = v.bubbleColorMask.GetEnumerable();
                                foreach (BubbleColorMask mask in enumerable)
                                {
                                    List<BubbleDistance> closeBubbles = GetConnectedBubblesWithSameColor(v, mask);
                                    foreach (BubbleDistance bd in closeBubbles)
                                    {
                                        if (bubbleDistanceDict.ContainsKey(bd.bubble))
                                        {
                                            int dist = Mathf.Max(bubbleDistanceDict[bd.bubble].distance, bd.distance);
                                            bubbleDistanceDict[bd.bubble].distance = dist;
                                        }
                                        else
                                        {
                                            bubbleDistanceDict.Add(bd.bubble, bd);
                                        }
                                    }
                                }

                                foreach (KeyValuePair<IBubble, BubbleDistance> kvp in bubbleDistanceDict)
                                {
                                    BubbleDistance bd = kvp.Value;
                                    bd.bubble.wasPoppedBy = PopCondition.BubbleType;
                                    bd.bubble.SchedulePop(delay + delayModifier * bd.distance);
                                }
                            }
                        }
                        else if (!v.isDropped && !v.isPopped && v.isPoppable)
                        {
                            // Uncolored bubbles that are not of type `BaseBubble` are ignored.
                            // Those that pass pop immediately, with chaining taken from their own
                            // `isChainable`.
                            BaseBubble baseBubble = v as BaseBubble;
                            if (baseBubble == null)
                            {
                                continue;
                            }

                            v.SchedulePop(0f, baseBubble.isChainable);
                        }
                    }
                }
            }

            // The rainbow bubble schedules its own pop only after all of its neighbours have been
            // processed.
            SchedulePop();
            base.Activate();
        }
        /// <summary>
        /// Any touch triggers activation, whatever the touching bubble's color, as long as this
        /// bubble is still poppable.
        /// </summary>
        public virtual void OnBubbleTouchBeforeActivation(IBubble bubble)
        {
            if (!isPoppable)
            {
                return;
            }

            Activate();
        }
        #endregion

        #region Methods

        public override void OnSpawn()
        {

            SetArt(artPrefab, artPlacement);
            base.OnSpawn();
        }

        /// <summary>
        /// Runs a breadth-first search that returns the start bubble at distance 0, followed by
        /// every reachable poppable bubble that is not yet scheduled and matches `testColor`, each
        /// with its hop count. The start bubble itself is not tested against `testColor`. If the
        /// start bubble has no color or is not poppable, the method returns an empty list.
        /// </summary>
        private List<BubbleDistance> GetConnectedBubblesWithSameColor(IBubble firstBubble, BubbleColorMask testColor)
        {
            List<BubbleDistance> retBubbleList = new List<BubbleDistance>();
            HashSet<IBubble> addedBubbles = new HashSet<IBubble>();

            List<BubbleDistance> q = new List<BubbleDistance>();
            // Holds the same bubbles as `q` in the same order. Both lists drop index 0 together,
            // and this copy gives a quick check for "already queued".
            List<IBubble> qCheck = new List<IBubble>();

            if (!firstBubble.bubbleColorMask.HasColor())
            {
                return retBubbleList;
            }

            if (!firstBubble.isPoppable)
            {
                return retBubbleList;
            }


            q.Add(item: new BubbleDistance(firstBubble, 0));
            qCheck.Add(item: firstBubble);
            // A single buffer is reused for every dequeued bubble's neighbours, which avoids an
            // allocation per step.
            VectorHex[] neighbors = new VectorHex[6];

            while (q.Count > 0)
            {
                BubbleDistance top = q[0];
                retBubbleList.Add(item: top);
                addedBubbles.Add(item: top.bubble);

                q.RemoveAt(index: 0);
                qCheck.RemoveAt(index: 0);

                top.bubble.Position.GetNeighborsNonAlloc(neighbors);
                foreach (VectorHex neighbor in neighbors)
                {
                    if (!board.IsValidGridPosition(neighbor))
                    {
                        continue;
                    }

                    List<IBubble> cellList = board.GetCells(neighbor);
                    if (cellList != null && cellList.Count > 0)
                    {
                        for (int i = 0; i < cellList.Count; i++)
                        {
                            IBubble v = cellList[i];
                            if (v == null)
                            {
                                continue;
                            }

                            if (!v.isPoppable)
                            {
                                continue;
                            }

                            // A bubble can sit next to several bubbles that are already processed
                            // or queued, and this check keeps it from being enqueued more than
                            // once.
                            if (addedBubbles.Contains(v) || qCheck.Contains(v))
                            {
                                continue;
                            }

                            if (v.isScheduledToPop)
                            {
                                continue;
                            }

                            if (!v.bubbleColorMask.IsColor(testColor))
                            {
                                continue;
                            }

                            // A neighbour sits one hop further than the bubble it was found from,
                            // so distances grow level by level outward.
                            q.Add(item: new BubbleDistance(v, top.distance + 1));
                            qCheck.Add(item: v);
                        }
                    }
                }
            }

            return retBubbleList;
        }
        #endregion
    }
}
