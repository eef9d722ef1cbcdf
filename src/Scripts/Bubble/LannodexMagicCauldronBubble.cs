/*
 * A cauldron bubble flips between active and inactive at each turn end. While active, it covers
 * the cells around it, at radius 1 or 2, with cloud objects: an obstacle cloud for bubbles that
 * are not ColoredBubbleBase and a regular cloud for those that are. Going inactive destroys those
 * clouds. OnTurnStart gathers the covered cell set from hex neighbors and then refreshes the
 * animator and clouds. Pop and Drop switch it off first so its clouds are removed. A touch from an
 * adjacent bubble pops it, and the active flag and radius are stored in save data.
 */
using System.Collections.Generic;
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio {
	namespace Lannodex
	{
		public class LannodexMagicCauldronBubble : BaseBubble, IHandleTurnEnd, IHandleTurnStart, IHandleBubbleTouchBeforeActivation {

			private const string saveDataCauldronActiveKey = "isCauldronActive";
			private const string saveDataCauldronRadiusKey = "CauldronRadius";
			[SerializeField] private GameObject m_artPrefab;
			[SerializeField] private GameObject m_obstacleBehindCloudPrefab;
			[SerializeField] private GameObject m_regularBubbleBehindCloudPrefab;
			[SerializeField] private RuntimeAnimatorController m_editorAnimController;

			private bool m_isCauldronActive;
			public bool IsCauldronActive {
				get {
					return m_isCauldronActive;
				} 
				// Setting this runs UpdateAnimator, which creates or destroys clouds, so
				// m_bubbleArtAnimator from OnSpawn must exist first.
				set {
					m_isCauldronActive = value;
					UpdateAnimator();
				}
			}

			private int m_cauldronRadius = 1;
			public int CauldronRadius {
				get {
					return m_cauldronRadius;
				} 
				// Only stores the value; it reaches the animator and covered cells at the next
				// UpdateAnimator or OnTurnStart.
				set {
					m_cauldronRadius = value;
				}
			}

			private Animator m_bubbleArtAnimator;
			/// <summary>
			/// A set, because the neighbor rings overlap and each cell should get at most one
			/// cloud.
			/// </summary>
			private HashSet<VectorHex> m_neighbors;
			private VectorHex[] m_immediateNeighbors;
			private VectorHex[][] m_farNeighbors;
			private List<GameObject> objectsBehindCloud = new List<GameObject>();
			private VectorHex[] neighborIndices = new VectorHex[6] {new VectorHex(), new VectorHex(), new VectorHex(), new VectorHex(), new VectorHex(), new VectorHex()};

			private void HandleLevelEditorSprites() {
				if (m_bubbleArtAnimator.runtimeAnimatorController != m_editorAnimController) {
					m_bubbleArtAnimator.runtimeAnimatorController = m_editorAnimController;
				}
			}

			private void UpdateAnimator() {
				m_bubbleArtAnimator.SetBool("IsCauldronActive", IsCauldronActive);
				LogIt.Garth(this, "Got CauldronRadius " + CauldronRadius);
				m_bubbleArtAnimator.SetInteger("CaulronType", CauldronRadius);

				if (IsCauldronActive) {
					foreach (var idx in m_neighbors) {
						var bubble = board.GetCell( idx );
						if (bubble != null) {
							// NPC bubbles get no cloud at all.
							if (bubble is NpcBubble) continue;
							if (!(bubble is ColoredBubbleBase))
							{
								GameObject go = GameObject.Instantiate(m_obstacleBehindCloudPrefab);
								go.transform.parent = board.bubbleContainer;
								go.transform.localPosition = (Vector3)(board.GetLocalPosition( idx ));
								objectsBehindCloud.Add( go );
							}
							else
							{
								GameObject go = GameObject.Instantiate( m_regularBubbleBehindCloudPrefab ) as GameObject;
								go.transform.parent = board.bubbleContainer;
								go.transform.localPosition = (Vector3)(board.GetLocalPosition( idx ));
								objectsBehindCloud.Add( go );
							}
						}
					}
				}
				else {
					// The list is cleared after destroying, so the next activation starts with no
					// stale objects.
					for (int i = 0; i < objectsBehindCloud.Count; ++i) {
						GameObject.Destroy( objectsBehindCloud[i] );
					}
					objectsBehindCloud.Clear();
				}
			}

			public override void OnSpawn() {
				SetArt( m_artPrefab, artPlacement); // this is already done in the BaseBubble but here we want to do it before the StartFall
				m_bubbleArtAnimator = bubbleArt.GetComponent<Animator>();
				if (m_bubbleArtAnimator == null) {
					Debug.LogError("LannodexMagicCauldronBubble was expecting an animator on it's art!");
				}
				// The neighbor buffers are created once and reused whenever this pooled bubble
				// spawns again.
				if (m_neighbors == null) {
					m_neighbors = new HashSet<VectorHex>();
				}

				if (m_immediateNeighbors == null){
					m_immediateNeighbors = new VectorHex[6];
					for (int i = 0; i < m_immediateNeighbors.Length; i++) { m_immediateNeighbors[i] = new VectorHex(); };
				}

				if (m_farNeighbors == null){
					m_farNeighbors = new VectorHex[6][];
					for (int i = 0; i < m_farNeighbors.Length; i++) {
						m_farNeighbors[i] = new VectorHex[6];
						for (int j = 0; j < 6; j ++) {m_farNeighbors[i][j] = new VectorHex(); };
					}
				}
				base.OnSpawn();
				PoolManager.PreloadObjects(m_regularBubbleBehindCloudPrefab, 10);
			}

			public override void Drop() {
				if (IsCauldronActive) {
					IsCauldronActive = false;
				}
				base.Drop();
			}

			public override void Pop() {
				if (IsCauldronActive) {
					IsCauldronActive = false;
				}
				base.Pop();
			}

			public override void Load( Dictionary<string, object> saveData )
			{
				base.Load( saveData );

				object cauldronRadius;
				// Radius is read before the active flag, because setting IsCauldronActive calls
				// UpdateAnimator, which sends CauldronRadius to the animator.
				if ( saveData.TryGetValue( saveDataCauldronRadiusKey, out cauldronRadius ) )
				{
					CauldronRadius = System.Convert.ToInt32( cauldronRadius );
				}

				object isActive;
				if ( saveData.TryGetValue( saveDataCauldronActiveKey, out isActive ) )
				{
					// Expects the stored value to be a boxed bool.
					IsCauldronActive = System.Convert.ToBoolean( (bool)isActive );
				}
			}

			public override Dictionary<string, object> GetSaveData()
			{
				Dictionary<string, object> saveData = base.GetSaveData();
				saveData[saveDataCauldronActiveKey] = IsCauldronActive;
				saveData[saveDataCauldronRadiusKey] = CauldronRadius;
				return saveData;
			}


			public void OnBubbleTouchBeforeActivation(IBubble bubble) {
				if (isPopped || isScheduledToPop) return;
				// Only a touching bubble on an adjacent cell triggers the pop.
				if (Position.IsNeighbor( bubble.Position )) {
					Pop();
				}
			}

			public void OnTurnStart()
			{
				Position.GetNeighborsNonAlloc( m_immediateNeighbors );
				if (m_immediateNeighbors != null) {
					m_neighbors.UnionWith(m_immediateNeighbors);
					// With radius 2, the neighbors of each immediate neighbor are added too, which
					// covers the second ring.
					if (CauldronRadius == 2) {
						for (int i = 0; i < m_immediateNeighbors.Length; i++) {
							VectorHex.GetNeighborsNonAlloc( m_immediateNeighbors[i], m_farNeighbors[i] );
							m_neighbors.UnionWith( m_farNeighbors[i] );
						}
					}
				}
				// The neighbors' neighbors can include this cell, so it is dropped here and the
				// cauldron never clouds itself.
				m_neighbors.Remove( Position );
				UpdateAnimator();
			}

			public void OnTurnEnd()
			{
				// Flipping at each turn end makes the cauldron alternate between active and
				// inactive turns, and the setter updates the clouds to match.
				IsCauldronActive = !IsCauldronActive;
			}
		}
	}
}
