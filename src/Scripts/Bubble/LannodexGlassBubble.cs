using System.Collections.Generic;
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio {
	namespace Lannodex {
		public class LannodexGlassBubble : BaseBubble, IHandleBubbleTouchBeforeActivation {

			[SerializeField] private GameObject m_artPrefab;

			private VectorHex[] m_immediateNeighbors;


			public override void OnSpawn() {

				SetArt( m_artPrefab, artPlacement); // this is already done in the BaseBubble but here we want to do it before the StartFall
				base.OnSpawn();
				if (m_immediateNeighbors == null) {
					m_immediateNeighbors = new VectorHex[6];
					for (int i = 0; i < m_immediateNeighbors.Length; i ++) {m_immediateNeighbors [i] = new VectorHex();};
				}
			}

			public override void Activate() {
				var connectedGlassBubbles = GetConnectedGlassBubble( this );
				if (connectedGlassBubbles.Count >= 1) {
					m_wasPoppedBy = PopCondition.Normal;
					float totaldelay = 0;
					float interDelay = 0.1f;
					foreach (var bubbleDistance in connectedGlassBubbles) {
						bubbleDistance.bubble.wasPoppedBy = PopCondition.Normal; // as well, if magician magic and the drop clock happened at the same time, the bubbles should be popped and not dropped!
						bubbleDistance.bubble.SchedulePop (totaldelay + interDelay * bubbleDistance.distance);
					}
				}
				base.Activate ();
			}

			protected virtual List<BubbleDistance> GetConnectedGlassBubble( IBubble firstBubble ) {

				var connectedGlassBubbles = new List<BubbleDistance>();
				var poppedBubbles = new HashSet<IBubble>();
				var queue = new List<BubbleDistance>();
				var queuedBubbles = new List<IBubble>();

				VectorHex[] currentNeighbors;

				if (!firstBubble.isPoppable) return connectedGlassBubbles;

				queue.Add( new BubbleDistance( firstBubble, 0 ) );
				queuedBubbles.Add( firstBubble );

				currentNeighbors = new VectorHex[6];

				BubbleDistance distance;
				while ( queue.Count > 0 ) {
					distance = queue[0];
					connectedGlassBubbles.Add( distance );
					poppedBubbles.Add( distance.bubble );
					queue.RemoveAt( 0 );
					queuedBubbles.RemoveAt( 0 );
					distance.bubble.Position.GetNeighborsNonAlloc( currentNeighbors );
					foreach (var idx in currentNeighbors) {
						if (!board.IsValidGridPosition ( idx )) continue;
						IBubble neighborBubble = board.GetCell( idx.col, idx.row );
						if (neighborBubble == null) continue;
						if (!neighborBubble.isPoppable) continue; // if it is a propper bubble, it is not glass anymore
						if (poppedBubbles.Contains( neighborBubble ) || queuedBubbles.Contains( neighborBubble )) continue; // if it has been popped already or queued, (important for performance!)
						if (neighborBubble.isScheduledToPop) continue; // if it will already be popped
						if (!(neighborBubble is LannodexGlassBubble)) continue;
						queue.Add( new BubbleDistance( neighborBubble, distance.distance + 1 ) );
						queuedBubbles.Add( neighborBubble );
					}
				}

				return connectedGlassBubbles;
			}

			public void OnBubbleTouchBeforeActivation(IBubble bubble) {
				if (bubble != null) Activate ();
			}
		}
	}
}
