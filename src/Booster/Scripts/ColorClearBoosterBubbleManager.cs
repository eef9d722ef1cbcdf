/*
 * Runs the delayed sweep that follows a color-clear booster landing on the board: it pops or
 * activates board bubbles that match what the booster hit, one hex ring at a time.
 * OnBubbleLandedOnBoard records the landing cell, the hit bubble's type and color and the
 * cover-bubble cells, takes a turn lock and starts the sweep. After that, each OnUpdate call whose
 * time has come runs PerformNextPops for the current ring, with ShouldPop choosing a per-type
 * decider. After ring 16, Finish clears the shared fields and releases the lock.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Bubbles;

namespace QuameVio.Lannodex
{
    public class ColorClearBoosterBubbleManager : IBubbleManager
    {
        /// <summary>
        /// Set from board.lastOccupiedRow on landing; together with m_maxDistance it gives the
        /// lowest row the sweep may touch.
        /// </summary>
        private int m_lastRowOnBoard;
        /// <summary>
        /// Reusable buffer filled by GetAllCellsNonAlloc, which may replace it; only the first
        /// returned count of entries is read.
        /// </summary>
        private IBubble[] m_tempBubbles;

        /// <summary>
        /// Hex distance of the ring handled by the next tick; starts at 0, so the first tick covers
        /// the landing cell itself.
        /// </summary>
        private int m_popDistance;
        private VectorHex m_landPosition;
        private BubbleColorMask m_hitBubbleColor;
        private Type m_hitBubbleType;
        /// <summary>
        /// Absolute game time (Time.time) at which the next ring is due.
        /// </summary>
        private float m_nextPopTime;

        /// <summary>
        /// The sweep ends after the tick that handles this ring, so rings 0 through 16 give 17
        /// ticks in all.
        /// </summary>
        private const int VisibleDistance = 16;
        private int m_maxDistance;

        private bool m_activelyPopping;

        /// <summary>
        /// Cells that held a CoverBubble when the booster landed; colored bubbles at these cells
        /// are skipped.
        /// </summary>
        private readonly HashSet<VectorHex> m_coverPositions;

        /// <summary>
        /// Keyed by exact runtime type, so a subclass of a listed type is not found and gets no
        /// pops.
        /// </summary>
        private readonly Dictionary<Type, PopDeciderBasedOnHitBubble> m_popDecidersBasedOnHitBubble;

        /// <summary>
        /// Key added to and removed from the board's TurnLocks set while the sweep is running.
        /// </summary>
        private const string TurnLockKey = "ColorClearBoosterBubbleManager";
        /// <summary>
        /// Seconds between rings; with 17 ticks, the last ring comes 17 × 0.15 = 2.55 s after
        /// landing at the earliest.
        /// </summary>
        private const float TimeBetweenPops = 0.15f;

        private Dictionary<BubbleColorMask, ColorGameObjectPair> m_popEffectsBasedOnColor;

        public ColorClearBoosterBubbleManager()
        {
            // Maps each type the booster can hit to the rule that picks what else gets cleared:
            // same color, same type popped, same type activated, primed state, or the booster
            // alone.
            m_popDecidersBasedOnHitBubble = new Dictionary<Type, PopDeciderBasedOnHitBubble>();

            m_popDecidersBasedOnHitBubble[typeof(QuameVio.BubbleShooter.ColoredBubble)] = PopDeciderForColoredBubble;
            m_popDecidersBasedOnHitBubble[typeof(ButterflyBubble)] = PopDeciderForColoredBubble;

            m_popDecidersBasedOnHitBubble[typeof(WoodBubble)] = PopDeciderPopSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(CoverBubble)] = PopDeciderPopSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(SpikeBubble)] = PopDeciderPopSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(BirdBubble)] = PopDeciderPopSameTypeOfBubble;

            m_popDecidersBasedOnHitBubble[typeof(PrimeExplodeBubble)] = PopDeciderForPrimeExplodeBubble;

            m_popDecidersBasedOnHitBubble[typeof(QuameVio.BubbleShooter.MorphBubble)] = PopDeciderForColoredBubble;

            m_popDecidersBasedOnHitBubble[typeof(LannodexIceBubble)] = PopDeciderPopSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(ThreeWayBlastBubble)] = PopDeciderActivateSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(LannodexMagicMirrorBubble)] = PopDeciderForColoredBubble;
            m_popDecidersBasedOnHitBubble[typeof(PlusBubble)] = PopDeciderActivateSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(LannodexMagicCauldronBubble)] = PopDeciderPopSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(GhostBubble)] = PopDeciderForColoredBubble;
            m_popDecidersBasedOnHitBubble[typeof(LannodexGlassBubble)] = PopDeciderPopSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(FreeFloatingBubble)] = PopDeciderForColoredBubble;
            m_popDecidersBasedOnHitBubble[typeof(TripleDentGumBubble)] = PopDeciderPopSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(FogBubble)] = PopDeciderPopSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(BombBubble)] = PopDeciderActivateSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(LannodexDuplicatorBubble)] = PopDeciderForColoredBubble;
            m_popDecidersBasedOnHitBubble[typeof(FreezeBallBubble)] = PopDeciderPaintBucketOnly;
            m_popDecidersBasedOnHitBubble[typeof(NpcBubble)] = PopDeciderPaintBucketOnly;
            m_popDecidersBasedOnHitBubble[typeof(ItemBubble)] = PopDeciderPaintBucketOnly;
            m_popDecidersBasedOnHitBubble[typeof(DoubleColorBubble)] = PopDeciderForColoredBubble;

            m_coverPositions = new HashSet<VectorHex>();
        }

        /// <summary>
        /// Does nothing unless the thrown bubble is a ColorClearBoosterBubble. All of the sweep
        /// state is set here, so a second landing during a sweep overwrites it, and LockBoard logs
        /// a double-lock warning.
        /// </summary>
        public void OnBubbleLandedOnBoard(IBubble thrownBubble, IBubble hitBubble, IBoard board)
        {
            var colorClearBoosterBubble = thrownBubble as ColorClearBoosterBubble;

            if (colorClearBoosterBubble == null)
                return;

            // With no hit bubble the booster pops at once; no lock is taken and no sweep starts.
            if (hitBubble == null)
            {
                colorClearBoosterBubble.Pop();
                return;
            }

            m_lastRowOnBoard = board.lastOccupiedRow;
            m_popEffectsBasedOnColor = colorClearBoosterBubble.PopEffectPrefabs;
            // From here on, OnUpdate runs sweep ticks until Finish clears this flag.
            m_activelyPopping = true;

            LockBoard(board, true);

            m_popDistance = 0;
            m_landPosition = colorClearBoosterBubble.Position;
            // Type and color are read before the first tick and stay fixed for the whole sweep,
            // even as bubbles vanish.
            m_hitBubbleType = GetHitBubble(hitBubble, board);
            m_hitBubbleColor = GetHitBubbleColor(hitBubble, board);
            m_nextPopTime = Time.time + TimeBetweenPops;
            // Rows more than 12 below the last occupied row are skipped; with lastOccupiedRow 20,
            // only rows 8 and up can be popped.
            m_maxDistance = 12;

            // Snapshot taken once at landing; covers removed during the sweep still guard their
            // cells until the next landing.
            GetWoodPositions(m_coverPositions, board);
        }

        /// <summary>
        /// Picks the color the sweep matches against. Layer 0 is checked first: a ButterflyBubble
        /// there gives its own color. Otherwise a LannodexMagicMirrorBubble in layer 1 gives the
        /// mirror's color, and any other case uses the hit bubble's color.
        /// </summary>
        private BubbleColorMask GetHitBubbleColor(IBubble hitBubble, IBoard board)
        {
            if (hitBubble == null || board == null)
            {
                LogIt.Error(this, "null hitBubble or board");
                return default(BubbleColorMask);
            }

            var vectorHex = ((IGridCell)hitBubble).Position;
            var topBubble = board.GetCell(vectorHex, 1);
            var baseBubble = board.GetCell(vectorHex, 0);
            if (baseBubble is ButterflyBubble)
                return baseBubble.bubbleColorMask;

            if (topBubble == null)
                return hitBubble.bubbleColorMask;

            if (topBubble is LannodexMagicMirrorBubble)
                return topBubble.bubbleColorMask;

            return hitBubble.bubbleColorMask;
        }

        /// <summary>
        /// Returns the type of the layer-1 bubble at the hit cell if there is one, else the hit
        /// bubble's own type; this type selects the decider in ShouldPop.
        /// </summary>
        private Type GetHitBubble(IBubble hitBubble, IBoard board)
        {
            if (hitBubble == null || board == null)
            {
                LogIt.Error(this, "null hitBubble or board");
                return null;
            }

            var vectorHex = ((IGridCell)hitBubble).Position;
            var topBubble = board.GetCell(vectorHex, 1);

            if (topBubble == null)
                return hitBubble.GetType();

            return topBubble.GetType();
        }

        /// <summary>
        /// Despite its name, this gathers the cells of CoverBubble instances only, after clearing
        /// the set.
        /// </summary>
        private void GetWoodPositions(HashSet<VectorHex> woodPositions, IBoard board)
        {
            if (board == null)
            {
                LogIt.Error(this, "null board in GetWoodPositions");
                return;
            }

            if (woodPositions == null)
            {
                LogIt.Error(this, "woodPositions should've been created in the constructor");
                return;
            }

            woodPositions.Clear();

            var total = board.GetAllCellsNonAlloc(ref m_tempBubbles);
            for (int n = 0; n < total; n++)
            {
                if (m_tempBubbles[n] is CoverBubble)
                    woodPositions.Add(((IGridCell)m_tempBubbles[n]).Position);
            }
        }

        // This manager keeps no bubbles of its own.
        public void RemoveManagedBubbles()
        {
        }

        /// <summary>
        /// Fires at most one ring per call, so if frames lag behind the schedule, the rings still
        /// advance one per frame.
        /// </summary>
        public void OnUpdate(IBoard board)
        {
            if (!m_activelyPopping)
                return;

            if (Time.time < m_nextPopTime)
                return;

            PerformNextPops(board);
        }

        /// <summary>
        /// Scans every cell on the board on each tick and acts only on those ShouldPop picks; at
        /// the end, it either schedules the next ring or finishes.
        /// </summary>
        private void PerformNextPops(IBoard board)
        {
            if (board == null)
            {
                LogIt.Error(this, "null board");
                return;
            }

            var total = board.GetAllCellsNonAlloc(ref m_tempBubbles);
            if (m_tempBubbles == null)
            {
                LogIt.Error(this, "null m_tempBubbles");
                return;
            }

            for (int n = 0; n < total; n++)
            {
                if (n >= m_tempBubbles.Length)
                {
                    LogIt.Error(this, "n is greater than m_tempBubbles.Length " + m_tempBubbles.Length);
                    continue;
                }

                if (n < 0)
                {
                    LogIt.Error(this, "n is less than zero! m_tempBubbles.Length: " + m_tempBubbles.Length);
                    continue;
                }

                var bubble = m_tempBubbles[n];
                var popDecision = ShouldPop(bubble, board);

                switch (popDecision)
                {
                    case PopDecision.Unknown:
                    {
                        LogIt.Error(this, "Something was not set up properly!");
                        continue;
                    }
                    case PopDecision.DoNotPop:
                    {
                        continue;
                    }
                    case PopDecision.PopWithoutActivate:
                    {
                        // The booster pops with its own effect; other bubbles may first get a
                        // color-specific pop effect.
                        var isClearBooster = bubble is ColorClearBoosterBubble;
                        if (isClearBooster)
                        {
                            bubble.Pop();
                        }
                        else
                        {
                            var bubbleColor = bubble.bubbleColorMask;
                            // Multi-color bubbles use the default mask as the effect key, so they
                            // get whatever effect is stored under that entry, if any.
                            if (bubbleColor.HasMultipleColors())
                                bubbleColor = default(BubbleColorMask);

                            if (m_popEffectsBasedOnColor.ContainsKey(bubbleColor))
                                ((BaseBubble)bubble).OverridePopEffectPrefab = m_popEffectsBasedOnColor[bubbleColor].gameObject;

                            bubble.Pop();
                        }

                        continue;
                    }
                    case PopDecision.ActivateInsteadOfPop:
                    {
                        bubble.Activate();
                        continue;
                    }
                    default:
                    {
                        LogIt.Error(this, "Unknown decision " + popDecision);
                        continue;
                    }
                }
            }

            // Counting up before the check means the tick for ring 16 still schedules one more,
            // and the tick for ring 17 calls Finish.
            m_popDistance++;

            if (m_popDistance <= VisibleDistance)
            {
                // Added to the scheduled time rather than to Time.time, so the spacing stays fixed
                // even when a frame runs late.
                m_nextPopTime += TimeBetweenPops;
            }
            else
            {
                Finish(board);
            }
        }

        /// <summary>
        /// The booster is chosen on every tick no matter its distance, so Pop is called on it each
        /// tick. Other bubbles must lie exactly on the current ring and be no lower than the row
        /// cutoff before the decider for the hit type is asked.
        /// </summary>
        private PopDecision ShouldPop(IBubble bubble, IBoard board)
        {
            var colorClearBoosterBubble = bubble as ColorClearBoosterBubble;
            if (colorClearBoosterBubble != null)
            {
                return PopDecision.PopWithoutActivate;
            }

            if (m_hitBubbleType == null)
            {
                LogIt.Error(this, "null m_hitBubbleType");
                return PopDecision.DoNotPop;
            }

            var bubbleDistance = m_landPosition.Distance(((IGridCell)bubble).Position);
            if (bubbleDistance != m_popDistance)
            {
                return PopDecision.DoNotPop;
            }

            if (((IGridCell)bubble).row < m_lastRowOnBoard - m_maxDistance)
            {
                return PopDecision.DoNotPop;
            }

            PopDeciderBasedOnHitBubble popDecider;

            if (!m_popDecidersBasedOnHitBubble.TryGetValue(m_hitBubbleType, out popDecider))
            {
                LogIt.Error(this, "unknown m_hitBubbleType " + m_hitBubbleType);
                return PopDecision.DoNotPop;
            }

            return popDecider(bubble, board);
        }

        /// <summary>
        /// Resets all sweep fields to their idle values and releases the lock. It runs only from
        /// PerformNextPops, after the last ring.
        /// </summary>
        private void Finish(IBoard board)
        {
            m_lastRowOnBoard = 0;

            m_popDistance = 0;
            m_maxDistance = 0;
            m_nextPopTime = 0;

            m_hitBubbleType = null;
            m_hitBubbleColor = default(BubbleColorMask);
            m_landPosition = VectorHex.Zero;

            m_activelyPopping = false;

            LockBoard(board, false);
        }

        /// <summary>
        /// Works only when the board is a MivilinBoard; any other board is logged and left
        /// unlocked. Add and Remove on TurnLocks report a repeat lock or a missing lock as warnings
        /// rather than errors.
        /// </summary>
        private void LockBoard(IBoard board, bool shouldLock)
        {
            var mivilinBoard = board as MivilinBoard;
            if (mivilinBoard == null)
            {
                LogIt.Error(this, "null mivilinBoard");
                return;
            }

            if (shouldLock)
            {
                if (!mivilinBoard.TurnLocks.Add(TurnLockKey))
                {
                    LogIt.Warn(this, "Double locking with TurnLockKey ColorClearBoosterBubbleManager");
                }
            }
            else
            {
                if (!mivilinBoard.TurnLocks.Remove(TurnLockKey))
                {
                    LogIt.Warn(this, "Attempting to remove TurnLockKey ColorClearBoosterBubbleManager even though it isn't currently locking.");
                }
            }
        }

        private delegate PopDecision PopDeciderBasedOnHitBubble(IBubble bubbleToMaybePop, IBoard board);

        /// <summary>
        /// Used when the hit was on a colored kind of bubble. Cover bubbles are never popped, and
        /// the booster always is. Any other bubble needs its mask to share a bit with the hit
        /// color; then colored kinds also need a cell not in the cover snapshot, and ghosts must be
        /// visible.
        /// </summary>
        private PopDecision PopDeciderForColoredBubble(IBubble bubbleToMaybePop, IBoard board)
        {
            var cover = bubbleToMaybePop as CoverBubble;
            if (cover != null)
            {
                return PopDecision.DoNotPop;
            }

            var booster = bubbleToMaybePop as ColorClearBoosterBubble;
            if (booster != null)
            {
                if (((IGridCell)booster).Position != m_landPosition)
                    LogIt.Error(this, "How did our Paint Bucket move?");

                return PopDecision.PopWithoutActivate;
            }

            // Bitwise overlap: a two-color bubble matches if either of its colors is the hit
            // color.
            if ((bubbleToMaybePop.bubbleColorMask & m_hitBubbleColor) == 0)
            {
                return PopDecision.DoNotPop;
            }

            var isColored = bubbleToMaybePop is QuameVio.BubbleShooter.ColoredBubble || bubbleToMaybePop is DoubleColorBubble || bubbleToMaybePop is LannodexMagicMirrorBubble || bubbleToMaybePop is QuameVio.BubbleShooter.MorphBubble;

            if (isColored)
            {
                if ((bubbleToMaybePop.bubbleColorMask & m_hitBubbleColor) == 0)
                {
                    return PopDecision.DoNotPop;
                }

                var hasWood = m_coverPositions.Contains(((IGridCell)bubbleToMaybePop).Position);

                return hasWood ? PopDecision.DoNotPop : PopDecision.PopWithoutActivate;
            }
            
            var ghost = bubbleToMaybePop as GhostBubble;

            if (ghost != null)
            {
                var colorMaskMatches = ghost.IsVisible && (ghost.bubbleColorMask & m_hitBubbleColor) != 0;

                return colorMaskMatches ? PopDecision.PopWithoutActivate : PopDecision.DoNotPop;
            }

            var duplicator = bubbleToMaybePop as LannodexDuplicatorBubble;

            if (duplicator != null)
            {
                var colorMaskMatches = (bubbleToMaybePop.bubbleColorMask & m_hitBubbleColor) != 0;

                return colorMaskMatches ? PopDecision.PopWithoutActivate : PopDecision.DoNotPop;
            }

            // Types outside the handled set are logged and left alone.
            LogIt.Error(this, "PopDeciderForColoredBubble does not know how to handle bubble type " + bubbleToMaybePop.GetType());
            return PopDecision.DoNotPop;
        }

        /// <summary>
        /// Pops only bubbles whose exact type equals the hit type; a cover hit, for example, clears
        /// every CoverBubble on the current ring.
        /// </summary>
        private PopDecision PopDeciderPopSameTypeOfBubble(IBubble bubbleToMaybePop, IBoard board)
        {
            var isClearBooster = bubbleToMaybePop is ColorClearBoosterBubble;
            if (isClearBooster)
                return PopDecision.PopWithoutActivate;

            var matches = bubbleToMaybePop.GetType() == m_hitBubbleType;

            return matches ? PopDecision.PopWithoutActivate : PopDecision.DoNotPop;
        }

        /// <summary>
        /// Like the pop rule, but matching bubbles are activated, so bombs and similar bubbles fire
        /// their own effects instead of just being removed.
        /// </summary>
        private PopDecision PopDeciderActivateSameTypeOfBubble(IBubble bubbleToMaybePop, IBoard board)
        {
            var isClearBooster = bubbleToMaybePop is ColorClearBoosterBubble;
            if (isClearBooster)
                return PopDecision.PopWithoutActivate;

            var matches = bubbleToMaybePop.GetType() == m_hitBubbleType;

            return matches ? PopDecision.ActivateInsteadOfPop : PopDecision.DoNotPop;
        }

        /// <summary>
        /// Any PrimeExplodeBubble on the ring is chosen: primed ones are activated and unprimed
        /// ones are popped.
        /// </summary>
        private PopDecision PopDeciderForPrimeExplodeBubble(IBubble bubbleToMaybePop, IBoard board)
        {
            var isClearBooster = bubbleToMaybePop is ColorClearBoosterBubble;
            if (isClearBooster)
                return PopDecision.PopWithoutActivate;

            var primeExplodeBubble = bubbleToMaybePop as PrimeExplodeBubble;
            if (primeExplodeBubble == null)
                return PopDecision.DoNotPop;

            return primeExplodeBubble.primed ? PopDecision.ActivateInsteadOfPop : PopDecision.PopWithoutActivate;
        }

        /// <summary>
        /// For hits on these types, nothing but the booster itself is cleared.
        /// </summary>
        private PopDecision PopDeciderPaintBucketOnly(IBubble bubbleToMaybePop, IBoard board)
        {
            var isClearBooster = bubbleToMaybePop is ColorClearBoosterBubble;

            return isClearBooster ? PopDecision.PopWithoutActivate : PopDecision.DoNotPop;
        }

        /// <summary>
        /// Unknown is the default value; returning it from a decider would be logged as a setup
        /// error in PerformNextPops.
        /// </summary>
        private enum PopDecision
        {
            Unknown,
            DoNotPop,
            PopWithoutActivate,
            ActivateInsteadOfPop,
        }
    }
}
