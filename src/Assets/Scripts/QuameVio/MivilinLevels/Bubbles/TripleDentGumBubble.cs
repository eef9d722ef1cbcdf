/*
 * A bubble that pops together with its connected same-type cluster when activated, and that, when
 * dropped, either flies into the shooter queue or pops. Activate gathers the cluster breadth-first
 * and schedules pops staggered by distance. DropSequenceRoutine checks queue room, inserts a new
 * queue bubble of this type, tweens this bubble to a spawn point, waits for its art animation,
 * then repositions the queue. A static in-transit counter is shared by every instance, and
 * ReleaseTransit decrements it at most once per flight, including on early exit and despawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	public class TripleDentGumBubble : BaseBubble
	{
		const int maxAllowedOnQueue = 2;
		/// <summary>
		/// Shared by every instance; the queue is repositioned only when this returns to zero, so
		/// each increment must be matched by ReleaseTransit.
		/// </summary>
		private static int inTransitCount { get; set; }
		
		[SerializeField]
		private GameObject artPrefab;

		private Animator m_artAnimator;
		private BubbleQueue m_bubbleQueue;
		/// <summary>
		/// Guards ReleaseTransit so this instance decrements the shared count at most once.
		/// </summary>
		private bool m_inTransit;
		
		public void ResolveDependency(BubbleQueue bubbleQueue)
		{
			m_bubbleQueue = bubbleQueue;
		}
		
		public override void Activate()
		{
			List< BubbleDistance > connectedBubbles = GetConnectedBubblesWithSameType(this);
			
			// A cluster of fewer than three, this bubble included, schedules no pops, but
			// base.Activate still runs.
			if (connectedBubbles.Count >= 3)
			{
				float initialDelay = 0.0f;
				float delayPerBubble = 0.1f;

				foreach(BubbleDistance bd in connectedBubbles)
				{					
					bd.bubble.wasPoppedBy = PopCondition.Matched;
					// The delay grows 0.1 s per hop from this bubble, e.g. a bubble two steps away
					// pops at 0.2 s.
					bd.bubble.SchedulePop(initialDelay + delayPerBubble * bd.distance);
				}
			}	
			
			base.Activate();
		}
		
		/// <summary>
		/// Breadth-first search that returns bubbles in visit order, starting with firstBubble at
		/// distance 0. nodesBubblesOnlyList mirrors the pending nodes so that a bubble already
		/// waiting is not added twice. Matches compare against this bubble's type.
		/// </summary>
		private List< BubbleDistance > GetConnectedBubblesWithSameType(IBubble firstBubble)
		{
			List< BubbleDistance > result = new List< BubbleDistance >();
			HashSet< IBubble > pushed = new HashSet< IBubble >();
			List< BubbleDistance > nodesList = new List< BubbleDistance >();
			List< IBubble > nodesBubblesOnlyList = new List< IBubble >();
			nodesList.Add(new BubbleDistance(firstBubble, 0));
			nodesBubblesOnlyList.Add(firstBubble);
			// Reused buffer that GetNeighborsNonAlloc refills for each visited node.
			VectorHex[] neighbours = new VectorHex[6];
			while (nodesList.Count > 0)
			{
				BubbleDistance candidateNode = nodesList[0];
				result.Add(candidateNode);
				pushed.Add(candidateNode.bubble);
				nodesList.RemoveAt(0);
				nodesBubblesOnlyList.RemoveAt(0);
				candidateNode.bubble.Position.GetNeighborsNonAlloc(neighbours);
				foreach (VectorHex v in neighbours)
				{
					if (!board.IsValidGridPosition(v))
					{
						continue;
					}


					IBubble tempBubble = board.GetCell(v.col, v.row);
					if (tempBubble == null)
					{
						continue;
					}


					if (!tempBubble.isPoppable)
					{
						continue;
					}
					if (pushed.Contains(tempBubble))
					{
						continue;
					}
					if (nodesBubblesOnlyList.Contains(tempBubble))
					{
						continue;
					}
					if (tempBubble.isScheduledToPop)
					{
						continue;
					}
					if (tempBubble.bubbleType != this.bubbleType)
					{
						continue;
					}
					nodesList.Add(new BubbleDistance(tempBubble, candidateNode.distance + 1));
					nodesBubblesOnlyList.Add(tempBubble);
				}
			}
			return result;
		}
		
		protected override IEnumerator DropSequenceRoutine()
		{
			if (m_bubbleQueue == null)
			{
				yield break;
			}

			int alreadyInQueue = GetNumberOfThisTypeOnQueue();
			int slotsRemaining = maxAllowedOnQueue - alreadyInQueue;
			// When the queue holds fewer than two bubbles, the shortfall is also subtracted. For
			// example, none of this type and one bubble gives 2 - 0 - 1 = 1, so the bubble flies.
			// One of this type and one bubble gives 2 - 1 - 1 = 0, so it pops instead.
			if (m_bubbleQueue.bubbleCount < maxAllowedOnQueue)
			{
				slotsRemaining -= maxAllowedOnQueue - m_bubbleQueue.bubbleCount;
			}

			if (slotsRemaining > 0)
			{
				float elapsedTime = 0.0f;
				inTransitCount += 1;
				m_inTransit = true;
				Vector3 targetWorldPosition = m_bubbleQueue.GetPositionOfSpawnPoint(0);
				// If the queue entry just before index alreadyInQueue is of this class, the flight
				// targets the spawn point after it instead of slot 0.
				if (alreadyInQueue > 0 && m_bubbleQueue.bubbles.Length > alreadyInQueue)
				{
					if (m_bubbleQueue.bubbles[alreadyInQueue - 1] is TripleDentGumBubble)
					{
						targetWorldPosition = m_bubbleQueue.GetPositionOfSpawnPoint(alreadyInQueue);
					}
				}

				var newBubble = m_bubbleQueue.InsertBubbleInQueue(bubbleType);
				if (newBubble == null)
				{
					LogIt.Error(this, "Unexpected null newBubble");
				}
				else
				{
					// The inserted bubble is parked far off screen while this bubble flies to its
					// slot.
					newBubble.gameObject.transform.position = new Vector3(-999, -999, -999);
				}

				
				// Vector3.zero is treated as no target, so the transit is released and the base
				// drop sequence runs instead.
				if (targetWorldPosition == Vector3.zero)
				{
					LogIt.Error(this, "Could not find a target");
					ReleaseTransit();
					StartCoroutine(base.DropSequenceRoutine());
					yield break;
				}
				
				if (m_artAnimator == null)
				{
					LogIt.Error(this, "null m_artAnimator");
				}
				else
				{
					m_artAnimator.SetInteger("BubbleState", 2);
					m_artAnimator.SetTrigger("Reset");
				}
				
				const float travelTime = 1.1f;
				// The move is split into vertical and horizontal blendable tweens of equal
				// duration and ease.
				var changeUp = Vector3.Scale(targetWorldPosition - transform.position, Vector3.up);
				transform.DOBlendableLocalMoveBy(changeUp, travelTime, false).SetEase(Ease.InSine);
				var changeRight = Vector3.Scale(targetWorldPosition - transform.position, Vector3.right);
				transform.DOBlendableLocalMoveBy(changeRight, travelTime, false).SetEase(Ease.InSine);
				
				// The wait is counted in frame deltas, and a deactivation in any frame aborts and
				// frees the transit slot.
				while (elapsedTime < travelTime)
				{
					elapsedTime += Time.deltaTime;
					yield return null;
                    if (!gameObject.activeInHierarchy)
                    {
                        LogIt.Error(this, "Unexpected destruction!");
                        ReleaseTransit();
                        yield break;
                    }
				}
				
				// Snaps to the exact target so the final position does not depend on frame timing.
				transform.position = targetWorldPosition;

				
				if (m_artAnimator != null)
				{
					m_artAnimator.SetInteger("BubbleState", 3);
					m_artAnimator.SetTrigger("Reset");
				}
				
				yield return new WaitForEndOfFrame();
				if (!gameObject.activeInHierarchy)
				{
					LogIt.Error(this,"Unexpected destroy");
					ReleaseTransit();
					yield break;
				}
				
				
				// Waits until layer 0 is out of any transition and its current state reaches
				// normalized time 1.
				while (m_artAnimator != null && (m_artAnimator.IsInTransition(0) || m_artAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f))
				{
					yield return new WaitForEndOfFrame();
                    if (!gameObject.activeInHierarchy)
                    {
                        LogIt.Error(this, "Unexpected destroy");
                        ReleaseTransit();
                        yield break;
                    }
				}
				
				ReleaseTransit();
				// Only the last bubble still in flight triggers Reposition, so concurrent flights
				// do not reshuffle the queue mid-way.
				if (inTransitCount <= 0 && m_bubbleQueue != null)
				{
					m_bubbleQueue.Reposition();
				}
			}
			else
			{
				// With no room left, the bubble pops, and then falls through to
				// DispatchDropEndEvent.
				yield return StartCoroutine(PopSequenceRoutine());
			}


            if (!gameObject.activeInHierarchy)
            {
                LogIt.Error(this,"Unexpected destroy");
                yield break;
            }
            
			DispatchDropEndEvent();
		}

		/// <summary>
		/// Counts queue bubbles whose bubbleType equals this one, skipping null entries. Returns 0
		/// when the queue or its array is missing.
		/// </summary>
		private int GetNumberOfThisTypeOnQueue()
		{
			if (m_bubbleQueue == null || m_bubbleQueue.bubbles == null)
			{
				LogIt.Error(this, "GetNumberOfThisTypeOnQueue could not find bubbles.");
				return 0;
			}
			
			int count = 0;
			foreach (var singleBubble in m_bubbleQueue.bubbles)
			{
				if (singleBubble == null)
				{
					LogIt.Error(this, "Unexpected null singleBubble in the m_bubbleQueue");
					continue;
				}
				
				if (singleBubble.bubbleType == bubbleType)
				{
					count += 1;
				}
			}
			return count;
		}
		
		public override void OnSpawn()
		{
			SetArt(artPrefab, artPlacement);
			m_artAnimator = bubbleArt.GetComponent<Animator>();
			base.OnSpawn();
		}
		
		public override void OnDespawn()
		{
			// Despawning mid-flight still frees this instance's share of the counter.
			ReleaseTransit();
			m_bubbleQueue = null;
			base.OnDespawn();
		}

		private void ReleaseTransit()
		{
			if (m_inTransit)
			{
				m_inTransit = false;
				inTransitCount -= 1;
			}
		}
	}
}
