/*
 * Rotating blast obstacle. BlastIndex selects one of three pairs of hex directions. At each turn
 * end, RotationDirection (always -1 or 1) is added to it, and UpdateTheArt rotates the art and
 * wraps the index. If a thrown bubble touched it before activation and it can still pop,
 * activation schedules staggered pops up to three steps along both directions and pops itself.
 * Blast index and rotation are saved and loaded by key. The pop animation hides the art and plays
 * a pooled effect at the matching anchor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class ThreeWayBlastBubble : BaseBubble, IHandleTurnEnd, IHandleBubbleTouchBeforeActivation, IHandleBubbleTouchAfterActivation
	{
		[SerializeField] private GameObject m_artPrefab;
		[SerializeField] private GameObject m_blastVFX;

		[SerializeField] private float m_startDelay = 0.25f;
		[SerializeField] private float m_intervalDelay = 0.25f;

		[SerializeField] private AudioClip m_blastSFX;

		[SerializeField] private AudioClip m_obstacleRoateSFX;

		public const string BlastIndexKey = "BlastIndex";
		public const string RotationIndexKey = "RotationIndex";
		private ThreeWayBlastEditorScript m_artworkScript;

		public override void OnSpawn()
		{
			SetArt( m_artPrefab, artPlacement );
			UpdateTheArt();
			base.OnSpawn();

            // The touch flag is reset on each spawn, so only a touch made after spawning can
            // trigger activation.
            m_isTouchedByThrownBubble = false;
		}


        public void OnBubbleTouchBeforeActivation(IBubble bubble)
        {
            m_isTouchedByThrownBubble = true;
        }
        /// <summary>
        /// The before-activation handler only records the touch; this one activates if a touch was
        /// recorded and the bubble is still poppable and not popped or dropped.
        /// </summary>
        public void OnBubbleTouchAfterActivation(IBubble bubble)
        {
            if (m_isTouchedByThrownBubble && !isDropped && !isPopped && isPoppable)
            {
                Activate();
            }
        }

        public override void Load(Dictionary<string, object> saveData)
        {
            base.Load(saveData);

            object value = null;

            // Each key is optional, and a missing key keeps the current value. Convert.ToInt32
            // also accepts saved values of other numeric types.
            if (saveData.TryGetValue(BlastIndexKey, out value))
            {
                BlastIndex = Convert.ToInt32(value);

                UpdateTheArt();
            }

            object value2 = null;

            if (saveData.TryGetValue(RotationIndexKey, out value2))
            {
                RotationDirection = Convert.ToInt32(value2);

                UpdateTheArt();
            }
        }

        public override Dictionary<string, object> GetSaveData()
        {
            Dictionary<string, object> saveData = base.GetSaveData();

            saveData[BlastIndexKey] = BlastIndex;
            saveData[RotationIndexKey] = RotationDirection;

            return saveData;
        }

        private int m_blastIndex = 0;

        public int BlastIndex
        {
            get {
                return m_blastIndex; 
            }
            set {
                m_blastIndex = value;
            }
        }

        private int m_rotationDirection = 1;

        public int RotationDirection
        {
            get {
                return m_rotationDirection; 
            }
            // Defaults to 1. The clamping keeps the value at -1 or 1, so OnTurnEnd always moves
            // the index by exactly one.
            set {
                m_rotationDirection = value;
                if ( m_rotationDirection == 0 )
                {
                    m_rotationDirection = 1;
                }
                if ( m_rotationDirection > 1 )
                {
                    m_rotationDirection = 1;
                }
                if ( m_rotationDirection < -1 )
                {
                    m_rotationDirection = -1;
                }
            }
        }

		/// <summary>
		/// With RotationDirection 1, index 1 becomes 2, falls to default, turns to -225 and is
		/// rewritten to -1, so the next turn gives 0. With -1, index 0 becomes -1, turns to -225
		/// and is rewritten to 2, so the next gives 1. The index -1 and the index 2 both use the
		/// left blast. The rotate sound plays on every call with a clip set, including spawn and
		/// load.
		/// </summary>
		public void UpdateTheArt()
		{
			// rotate the art.
			m_artworkScript = null;
			switch (BlastIndex)
			{
				case -1:
					if (m_obstacleRoateSFX)
					{
						AudioManager.instance.PlaySoundEffect(m_obstacleRoateSFX);
					}
					
					bubbleArt.transform.DORotate(new Vector3(0, 0, -225), 0.2f);
					if (RotationDirection < 0)
					{
						BlastIndex = 2;
					}

					break;
				case 0:
					if (m_obstacleRoateSFX)
					{
						AudioManager.instance.PlaySoundEffect(m_obstacleRoateSFX);
					}
					
					bubbleArt.transform.DORotate(new Vector3(0, 0, 0), 0.2f);

					break;
				case 1:
					if (m_obstacleRoateSFX)
					{
						AudioManager.instance.PlaySoundEffect(m_obstacleRoateSFX);
					}
					
					bubbleArt.transform.DORotate(new Vector3(0, 0, 225), 0.2f);

					break;
				default:
					if (m_obstacleRoateSFX)
					{
						AudioManager.instance.PlaySoundEffect(m_obstacleRoateSFX);
					}
					
					bubbleArt.transform.DORotate(new Vector3(0, 0, -225), 0.2f);
					if (RotationDirection > 0)
					{
						BlastIndex = -1;
					}
					break;
			}

			m_artworkScript = bubbleArt.GetComponentInChildren<ThreeWayBlastEditorScript>();
			if (m_artworkScript != null)
			{
				if (RotationDirection > 0)
				{
					m_artworkScript.RotateArrowRight();
				}
				else
				{
					m_artworkScript.RotateArrowLeft();
				}
			}

			HandleOnScreenEnter();
		}

		/// <summary>
		/// Each step holds the previous step's cells shifted once along each direction, and the
		/// HashSet drops positions reached twice. Bubbles in step i pop after m_startDelay + i *
		/// m_intervalDelay, which is 0.25, 0.5 and 0.75 s with the defaults.
		/// </summary>
		public override void Activate()
		{
			// Each step outward along the two blast directions pops with its own staggered delay.

			var range = 3;

			HashSet<VectorHex>[] sideBubblesSearched = new HashSet<VectorHex>[range];

			var blastDirections = GetBlastDirectionVectors( BlastIndex );

			for (int i = 0; i < sideBubblesSearched.Length; i++)
			{
				sideBubblesSearched[i] = new HashSet<VectorHex>();

				if (i == 0)
				{
					// first run through, so find the two neighbors.	
					sideBubblesSearched[i].Add(Position + blastDirections[0]);
					sideBubblesSearched[i].Add(Position + blastDirections[1]);
				}
				else
				{
					foreach (VectorHex position in sideBubblesSearched[i - 1])
					{
						sideBubblesSearched[i].Add(position + blastDirections[0]);
						sideBubblesSearched[i].Add(position + blastDirections[1]);
					}
				}
			}

			for (int i = 0; i < sideBubblesSearched.Length; i++)
			{
				HashSet<VectorHex> sideBubbleStep = sideBubblesSearched[i];

				foreach (VectorHex position in sideBubbleStep)
				{
					// Cells off the grid are skipped. Every poppable bubble in any layer of a
					// valid cell is scheduled with its own chainable setting.
					if(!board.IsValidGridPosition(position))
					{
						continue;
					}

					List<IBubble> cells = board.GetCells(position);

					if (cells == null || cells.Count == 0)
					{
						continue;
					}
					foreach (IBubble cell in cells)
					{
						if (!cell.isDropped && !cell.isPopped && cell.isPoppable)
						{

							BaseBubble baseb = cell as BaseBubble;

							if (baseb == null)
							{
								continue;
							}

							baseb.SchedulePop( m_startDelay + (i * m_intervalDelay), baseb.isChainable );
						}
					}
				}
			}

			// this one gets him self.
			SchedulePop(0, false);
			// Runs after this bubble schedules its own pop with zero delay and no chaining.
			base.Activate();
		}

		/// <summary>
		/// Collider and art are disabled at once. The art rotation is reset so the anchors are
		/// unrotated, and the effect is parented to the top, right or left anchor by BlastIndex
		/// only to take its position. It is then unparented, and after its particles stop it is
		/// returned to the pool.
		/// </summary>
		protected override IEnumerator PopAnimationSequence()
		{
			if (m_blastSFX)
			{
				AudioManager.instance.PlaySoundEffect(m_blastSFX);
			}
			
			if (collider2d != null)
			{
				collider2d.enabled = false;
			}
			if (bubbleArt != null)
			{
				bubbleArt.SetActive(false);
			}
			if (m_blastVFX)
			{
				GameObject effect = PoolManager.GetInstance(m_blastVFX);
				ParticleSystem particleSys = effect.GetComponentInChildren<ParticleSystem>();
				if (bubbleArt != null)
				{
					var threeWayArt = bubbleArt.GetComponent<ThreeWayBubbleArtPoolable>();
					threeWayArt.transform.rotation = Quaternion.identity;
					if (BlastIndex == 0)
					{
						effect.transform.parent = threeWayArt.TopPosition;
					}
					else if (BlastIndex == 1)
					{
						effect.transform.parent = threeWayArt.RightPosition;
					}
					else
					{
						effect.transform.parent = threeWayArt.LeftPosition;
					}
				}
				effect.transform.localPosition = Vector3.zero;
				effect.transform.localScale = Vector3.one;
				effect.transform.localRotation = Quaternion.identity;
				effect.transform.SetParent(null);
				while (particleSys.isPlaying)
				{
					yield return null;
				}
				PoolManager.PoolObject(effect);
			}
		}


		/// <summary>
		/// Index 0 blasts up-left and up-right, 1 blasts right and down-right, and any other value,
		/// such as -1 or 2, blasts left and down-left.
		/// </summary>
		private static VectorHex[] GetBlastDirectionVectors( int blastIndex )
		{
			switch (blastIndex)
			{
				case 0:
					return new[] { VectorHex.UpLeft, VectorHex.UpRight };
				case 1:
					return new[] { VectorHex.Right, VectorHex.DownRight };
				default:
					return new[] { VectorHex.Left, VectorHex.DownLeft };
			}


		}

		/// <summary>
		/// UpdateTheArt then wraps the index back into its cycle.
		/// </summary>
		public void OnTurnEnd()
		{
			BlastIndex += RotationDirection;
			UpdateTheArt();
		}

        private bool m_isTouchedByThrownBubble = false;
	}
}
