using QuameVio;
using UnityEngine;
using UnityEngine.Serialization;

namespace QuameVio.BubbleShooter
{
	public class FoamBubble : BaseBubble, IHandleBubbleThrown, IHandleTurnEnd, IHandleBubbleLanded, IHandleTurnStart
	{
		[SerializeField]
		GameObject m_artPrefab;

		static RaycastHit2D[] m_results = new RaycastHit2D[25];
		static IBubble m_thrownBubble;
		static float m_lastFixedTime;
		static Vector3? m_lastThrownBubblePosition;

		public override void OnSpawn ()
		{
			base.OnSpawn ();

			SetArt ( m_artPrefab, artPlacement);
		}

		void FixedUpdate()
		{
			if (isPopped || isScheduledToPop || isDropped) 
			{
				return;
			}

			// IF we have no thrown bubble, bail.
			if (m_thrownBubble == null)
			{
				return;
			}

			if (m_thrownBubble.gameObject == null || !m_thrownBubble.gameObject) {
				return;
			}

			// If we are not on a board, bail.
			if (board == null)
			{
				return;
			}

			if (m_results == null)
			{
				m_results = new RaycastHit2D[25];
			}

			// Only update if the time has changed.
			if (Time.fixedTime > m_lastFixedTime)
			{
				// If prepopulated a thrown bubble position...
				if (m_lastThrownBubblePosition != null)
				{
					int layerMask = 1 << (int) LayerType.DEFAULT;

					// Cast a ray between old and new position to see if we hit any foam bubbles.
					Vector2 postionDelta = m_thrownBubble.gameObject.transform.position - m_lastThrownBubblePosition.Value;
					if (postionDelta != Vector2.zero)
					{
						// Foam bubble: center to center across moved distance
						// Since the colliders of foam bubbles are all in 
						// a single layer in col/row space.
						int numResults = Physics2D.CircleCastNonAlloc((Vector2)m_lastThrownBubblePosition.Value, board.cellRadius, postionDelta, m_results, postionDelta.magnitude, layerMask);

						for (int i = 0; i < numResults; ++i)
						{
							if (!m_results[i].collider)
							{
								continue;
							}
							var otherFoamBubble = m_results[i].collider.GetComponent<FoamBubble>();
							if (otherFoamBubble == null)
							{
								continue;
							}

							otherFoamBubble.Pop();
						}
					}
				}

				// Store last thrown bubble position
				m_lastThrownBubblePosition = m_thrownBubble.gameObject.transform.position;

				// Update our fixed time.
				m_lastFixedTime = Time.fixedTime;
			}
		}

		public void OnBubbleThrown(IBubble bubble)
		{
			m_thrownBubble = bubble;
			m_lastThrownBubblePosition = bubble.gameObject.transform.position;
		}

		public void OnBubbleLanded(IBubble bubble)
		{
			m_thrownBubble = null;
			m_lastThrownBubblePosition = null;
		}

		public void OnTurnEnd()
		{
			m_thrownBubble = null;
			m_lastThrownBubblePosition = null;
		}

		public void OnTurnStart()
		{
			// Set our layer to the default layer, so that foam bubbles will not act as a semipermanent
			// solid layer on our board.
			if (gameObject != null)
			{
				gameObject.layer = (int) LayerType.DEFAULT;
			}
		}

		void OnEnable()
		{
			// Clear out last thrown, in case this bubble is repooled without a 
			// turn ending (such as in a level reset).
			m_thrownBubble = null;
		}
	}
}
