/*
 * An ice bubble spawns with no color and is hidden until a bubble popped normally beside it gives
 * it one. The reveal is not immediate: ScheduleReveal records a color and deadline, and Update
 * polls that deadline each frame before calling Reveal. While a reveal is pending, the bubble adds
 * its own key to the board's turn locks; Reveal or OnDespawn removes it. Each reveal schedules
 * every unrevealed ice neighbor with the shorter interval, so a reveal spreads as a timed chain.
 * OnBubbleThrown keeps the last thrown color, which settles the color when the popped neighbor has
 * several colors.
 */
using System.Collections.Generic;
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio {
	namespace Lannodex
	{
		public class LannodexIceBubble : ColoredBubble, IHandleBubblePop, IHandleBubbleThrown {

			[SerializeField] private GameObject m_artPrefab;
			[SerializeField] private GameObject m_shiftEffectPrefab;
			[SerializeField] private AudioClip m_revealSFX;
			[SerializeField] private float m_revealDelay;
			[SerializeField] private float m_revealInterval = 0.1f;
			public bool isRevealed { get; private set; }
			private bool m_isScheduledToReveal = false;
			private float m_scheduleStartTime = 0.0f;
			private float m_scheduleDelay = 0.0f;
			private BubbleColorMask m_scheduledRevealColor = 0;
			private BubbleColorMask m_lastThrownColor = 0;
			/// <summary>
			/// m_lockedBoard makes lock and unlock each happen once per pending reveal, and the key
			/// joins the type name and instance id so ice bubbles never remove each other's lock.
			/// </summary>
			private bool m_lockedBoard = false;
			private string m_boardLockKey;

			/// <summary>
			/// Reused buffer for the six hex neighbor positions, so neighbor lookups do not
			/// allocate.
			/// </summary>
			private VectorHex[] neighborIndices = new VectorHex[6] {new VectorHex(), new VectorHex(), new VectorHex(), new VectorHex(), new VectorHex(), new VectorHex()};

			public override void OnSpawn() {
				
				base.OnSpawn();
				m_lockedBoard = false;
				m_boardLockKey = this.GetType().ToString() + this.GetInstanceID().ToString();
				// A zero mask is the hidden state until Reveal assigns the scheduled color.
				bubbleColorMask = 0;
				isRevealed = false;
				m_isScheduledToReveal = false;
				SetArt( m_artPrefab, artPlacement); // this is already done in the BaseBubble but here we want to do it before the StartFall
			}

			public override void OnDespawn() {
				// A bubble despawned with a reveal still pending must drop its key, or the board's
				// turn locks would keep it.
				if ( m_lockedBoard ) UnlockBoard();
				base.OnDespawn();
			}

			public void OnBubblePopped( IBubble bubble )
			{
				if (bubble == this) return;
				if (!isPoppable) return;
				Position.GetNeighborsNonAlloc( neighborIndices );
				foreach (var idx in neighborIndices) {
					// Neighbors are matched by grid coordinates, and only Normal pops count, so a
					// bubble removed any other way does not reveal ice.
					if (bubble.col == idx.col && bubble.row == idx.row && bubble.wasPoppedBy == PopCondition.Normal)
					{
						OnAdjacentBubblePopped( bubble );
						return;
					}
				}
			}

			public void OnBubblePopEnded( IBubble bubble )
			{ }

			public void OnBubbleThrown( IBubble bubble ) {
				m_lastThrownColor = bubble.bubbleColorMask;
			}

			protected void OnAdjacentBubblePopped( IBubble bubble ) {
				if (!isRevealed)
				{
					if( bubble.bubbleColorMask.IsSingleColor())
					{
						ScheduleReveal( bubble.bubbleColorMask, m_revealDelay );
					} else if ( bubble.bubbleColorMask.HasMultipleColors() ) {
						if (m_lastThrownColor.IsSingleColor()) {
							ScheduleReveal( m_lastThrownColor, m_revealDelay );
						} else if (m_lastThrownColor.HasMultipleColors()) {
							// For example, thrown red|blue against popped blue|green shares only
							// blue, which is revealed; two or more shared colors yield a random
							// one, and if the mask is neither single nor multiple, nothing is
							// scheduled.
							BubbleColorMask sharedColor = m_lastThrownColor & bubble.bubbleColorMask;
							if (sharedColor.IsSingleColor()) {
								ScheduleReveal( sharedColor, m_revealDelay );
							} else if (sharedColor.HasMultipleColors()) {
								List<BubbleColorMask> colors = new List<BubbleColorMask>(sharedColor.GetEnumerable());
								BubbleColorMask randomColor = colors[Random.Range(0, colors.Count)];
								ScheduleReveal( randomColor, m_revealDelay );
							}
						}
					}
				}

			}

			public void ScheduleReveal(BubbleColorMask color, float delay ) {
				if (isRevealed) return;
				// Keeps whichever deadline comes first: pending at t=5 with delay 1 (due 6), a
				// call at t=5.5 with delay 1 (due 6.5) is ignored, while one with delay 0.1 (due
				// 5.6) replaces it along with its color.
				if (m_isScheduledToReveal && ( Time.time + delay ) > ( m_scheduleStartTime + m_scheduleDelay ) ) return; // it is already scheduled to be revealed sooner.
				m_isScheduledToReveal = true;
				m_scheduleStartTime = Time.time;
				m_scheduleDelay = delay;
				m_scheduledRevealColor = color;

				if (!m_lockedBoard) LockBoard();
			}

			private void Reveal() {
				if (isRevealed) return;
				m_isScheduledToReveal = false;
				isRevealed = true;
				bubbleColorMask = m_scheduledRevealColor;
				PlayFX();
				if (m_lockedBoard) UnlockBoard();
				Position.GetNeighborsNonAlloc( neighborIndices );
				// Neighbors already revealed are skipped, which ends the chain; each newly
				// scheduled neighbor repeats this step when its own reveal fires.
				for (int i = 0; i < neighborIndices.Length; i ++) {
					LannodexIceBubble iceBubble = board.GetCell( neighborIndices[i].col, neighborIndices[i].row ) as LannodexIceBubble;
					if (iceBubble != null && !iceBubble.isRevealed) {
						iceBubble.ScheduleReveal( m_scheduledRevealColor, m_revealInterval );
					}
				}
			}

			void Update() {
				if (!isRevealed && m_isScheduledToReveal) {
					if (Time.time >= m_scheduleStartTime + m_scheduleDelay) {
						Reveal();
					}
				}
			}

			private void PlayFX() {
				// The pooled effect is parented to the bubble and its local transform reset, so it
				// plays centered on the bubble whatever state the pool left it in.
				GameObject effectGO = PoolManager.GetInstance(m_shiftEffectPrefab);
				effectGO.transform.parent = this.gameObject.transform;
				effectGO.transform.localPosition = Vector3.zero;
				effectGO.transform.localScale = Vector3.one;
				effectGO.transform.localRotation = Quaternion.identity;
				if (m_revealSFX) {AudioManager.instance.PlaySoundEffect(m_revealSFX);}
			}

			private void LockBoard() {
				var board = this.board as MivilinBoard;
				board.TurnLocks.Add(m_boardLockKey);
				m_lockedBoard = true;
			}

			private void UnlockBoard() {
				var board = this.board as MivilinBoard;
				board.TurnLocks.Remove(m_boardLockKey);
				m_lockedBoard = false;
			}
		}
	}
}
