/*
 * Drives a boss level from freeze-ball hits. Load sets the hit target and each counter attack's
 * remaining casts. OnBubbleDropped hooks every dropped freeze ball so that the end of its drop
 * adds a hit and raises BossLifeChanged. bossLife, derived from hits over target, decides both the
 * win in IsGameWon and which counter attack is due. After the base end-of-turn sequence,
 * EndTurnSequence spends at most one due attack: it plays the cast, raises BossCounterActivated
 * and repaints bubbles. Load must run before any turn, since the other methods read the arrays it
 * fills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The shooter of boss levels. Every freeze ball the player drops flies to the boss and hits it; the boss is
    /// beaten once FreezeBallsRequired balls have hit. As its health falls to a counter attack's healthPercent,
    /// the boss casts at the end of a turn (numberOfAttacks times) and repaints coverPercent of the basic bubbles
    /// with colours drawn by the attack's weights.
    /// </summary>
    public class BossBubbleShooter : LannodexBubbleShooter
    {
        public event Action<float> BossLifeChanged;
        public event Action BossCounterActivated;

        public BossAnimationLoader bossAnimationLoader { get; set; }

        public BossAnimationController BossAnimController
        {
            get { return bossAnimationLoader != null ? bossAnimationLoader.bossAnim : null; }
        }

        private int m_freezeBallsRequired;
        private int m_freezeBallsHit;
        private CounterAttackSetting[] m_counterAttacks;
        /// <summary>
        /// Casts left per entry of m_counterAttacks, same index; a disabled attack gets 0, an
        /// enabled one at least 1 even when numberOfAttacks is 0 or negative.
        /// </summary>
        private int[] m_counterAttacksLeft;

        public float bossLife
        {
            get
            {
                // With no hit target the boss shows full life, and GetDueCounterAttack never
                // fires.
                if (m_freezeBallsRequired <= 0)
                {
                    return 1f;
                }
                // Example: 3 hits of 4 required gives 0.25; 5 hits of 4 would give -0.25, which
                // the clamp keeps at 0.
                return Mathf.Clamp01(1f - (float)m_freezeBallsHit / m_freezeBallsRequired);
            }
        }

        public override void Load(ILevelData levelData, int levelIndex, bool testing)
        {
            base.Load(levelData, levelIndex, testing);

            m_freezeBallsHit = 0;
            m_freezeBallsRequired = levelData.LannodexData.FreezeBallsRequired;
            // Without a positive target in the level data, the target is the number of freeze
            // balls on the board once base.Load has run. With none, it stays 0 and winning falls
            // to base.IsGameWon alone.
            if (m_freezeBallsRequired <= 0)
            {
                foreach (IBubble bubble in Board.cells)
                {
                    if (bubble is FreezeBallBubble)
                    {
                        ++m_freezeBallsRequired;
                    }
                }
            }

            // A null list becomes an empty array, so the per-index count array and the loops below
            // need no null checks.
            m_counterAttacks = levelData.LannodexData.BossCounterAttacks ?? new CounterAttackSetting[0];
            m_counterAttacksLeft = new int[m_counterAttacks.Length];
            for (int i = 0; i < m_counterAttacks.Length; i++)
            {
                m_counterAttacksLeft[i] = m_counterAttacks[i].enabled ? Mathf.Max(1, m_counterAttacks[i].numberOfAttacks) : 0;
            }
        }

        public override bool IsGameWon()
        {
            return (m_freezeBallsRequired > 0 && bossLife <= 0f) || base.IsGameWon();
        }

        protected override void OnBubbleDropped(IBubble bubble)
        {
            base.OnBubbleDropped(bubble);

            if (bubble is FreezeBallBubble)
            {
                // The hit counts when the drop animation ends, not when the ball leaves the board;
                // the handler unsubscribes itself so each subscription counts once.
                bubble.DropEndEvent += OnFreezeBallHitBoss;
            }
        }

        private void OnFreezeBallHitBoss(IBubble freezeBall)
        {
            freezeBall.DropEndEvent -= OnFreezeBallHitBoss;

            ++m_freezeBallsHit;
            if (BossLifeChanged != null)
            {
                BossLifeChanged(bossLife);
            }
        }

        protected override IEnumerator EndTurnSequence()
        {
            yield return StartCoroutine(base.EndTurnSequence());

            // Only one attack per turn. Example: attacks at 75 and 50 percent with life 0.4 pick
            // index 0 until its casts run out, then index 1.
            int attackIndex = GetDueCounterAttack();
            if (attackIndex < 0)
            {
                yield break;
            }

            --m_counterAttacksLeft[attackIndex];
            if (BossAnimController != null)
            {
                BossAnimController.Cast();
            }
            if (BossCounterActivated != null)
            {
                BossCounterActivated();
            }
            RepaintBubbles(m_counterAttacks[attackIndex]);
        }

        private int GetDueCounterAttack()
        {
            // No counter attacks once the boss is beaten.
            if (m_counterAttacks == null || m_freezeBallsRequired <= 0 || bossLife <= 0f)
            {
                return -1;
            }

            for (int i = 0; i < m_counterAttacks.Length; i++)
            {
                if (m_counterAttacksLeft[i] > 0 && bossLife * 100f <= m_counterAttacks[i].healthPercent)
                {
                    return i;
                }
            }
            return -1;
        }

        private void RepaintBubbles(CounterAttackSetting attack)
        {
            var colorWeights = new KeyValuePair<BubbleColorMask, int>[]
            {
                new KeyValuePair<BubbleColorMask, int>(BubbleColorMask.Red, attack.redWeight),
                new KeyValuePair<BubbleColorMask, int>(BubbleColorMask.Blue, attack.blueWeight),
                new KeyValuePair<BubbleColorMask, int>(BubbleColorMask.Yellow, attack.yellowWeight),
                new KeyValuePair<BubbleColorMask, int>(BubbleColorMask.Green, attack.greenWeight),
                new KeyValuePair<BubbleColorMask, int>(BubbleColorMask.Teal, attack.tealWeight),
                new KeyValuePair<BubbleColorMask, int>(BubbleColorMask.Purple, attack.purpleWeight),
            };
            int totalWeight = 0;
            foreach (var pair in colorWeights)
            {
                totalWeight += Mathf.Max(0, pair.Value);
            }
            if (totalWeight <= 0)
            {
                return;
            }

            var basicBubbles = new List<IBubble>();
            foreach (IBubble bubble in Board.cells)
            {
                // Only regular bubbles still on the board and not about to pop can be repainted.
                if (bubble.bubbleType == BubbleTypes.Regular && !bubble.isPopped && !bubble.isDropped && !bubble.isScheduledToPop)
                {
                    basicBubbles.Add(bubble);
                }
            }

            // Example: 20 candidates at coverPercent 30 repaint 6. Each pick is removed, so no
            // bubble is repainted twice, and the loop stops early when candidates run out.
            int toCover = Mathf.RoundToInt(basicBubbles.Count * attack.coverPercent / 100f);
            for (int i = 0; i < toCover && basicBubbles.Count > 0; i++)
            {
                int index = UnityEngine.Random.Range(0, basicBubbles.Count);
                IBubble bubble = basicBubbles[index];
                basicBubbles.RemoveAt(index);

                // Weighted pick from 0 to totalWeight-1, with negative weights counted as 0.
                // Example: red 2, blue 0, yellow 3 give total 5; pick 3 leaves 1 after red, still
                // 1 after blue, and -2 after yellow, so yellow wins.
                int pick = UnityEngine.Random.Range(0, totalWeight);
                foreach (var pair in colorWeights)
                {
                    pick -= Mathf.Max(0, pair.Value);
                    if (pick < 0)
                    {
                        bubble.bubbleColorMask = pair.Key;
                        break;
                    }
                }
            }
        }
    }
}
