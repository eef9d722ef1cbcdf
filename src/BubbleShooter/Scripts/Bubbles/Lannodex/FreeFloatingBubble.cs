/*
 * Implements a colored bubble that rises through the grid one row at a time once every occupied
 * neighboring cell holds a bubble of its own type. OnTurnEnd calls CheckFreedom, which adds a turn
 * lock on a MivilinBoard and starts LiftSequence. That coroutine tweens the bubble into the cell
 * above, registers it there and restarts itself. When it is blocked it removes the lock again.
 * When popped, the bubble plays a pooled particle effect chosen by its color mask and returns the
 * effect to the pool once the particles stop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class FreeFloatingBubble : ColoredBubble, IHandleTurnEnd
    {
        /// <summary>
        /// The GameObject containing the art should be a direct child of the root GameObject with this script.
        /// </summary>
        [SerializeField]

        private GameObject m_artPrefab;

        /// <summary>
        /// Pairs of color mask and prefab associations. The prefab must be either on or have a child with a
        /// ParticleSystem component for the effect to work. The duration that the effect will be awaited is
        /// the duration of the quest effect's ParticleSystem
        /// </summary>
        [SerializeField]
        private ColorGameObjectPair[] popEffectPrefabPairs;

        [SerializeField]
        private AudioClip m_hoverAudioClip;

        [SerializeField]
        private AnimationCurve floatCurve;

        /// <summary>
        /// Built on first access from popEffectPrefabPairs and cached, so later edits to the array
        /// are not picked up.
        /// </summary>
        private Dictionary<BubbleColorMask, GameObject> popEffectPrefabs {
            get {
                if (m_popEffectPrefabs == null) {
                    m_popEffectPrefabs = new Dictionary<BubbleColorMask, GameObject>();
                    for (int i = 0; i < popEffectPrefabPairs.Length; ++i) {
                        // Dictionary.Add throws on a repeated key, so each color mask may appear
                        // only once in popEffectPrefabPairs.
                        m_popEffectPrefabs.Add(popEffectPrefabPairs[i].color, popEffectPrefabPairs[i].gameObject);
                    }
                }
                return m_popEffectPrefabs;
            }
        }

        private Dictionary<BubbleColorMask, GameObject> m_popEffectPrefabs;
        private Animator m_artAnimator;
        /// <summary>
        /// Cache for BoardLockKey; empty until that property is first read.
        /// </summary>
        private string m_boardLockKeyBackingField;

        private const string animatorMoveKey = "Moving";
        
        /// <summary>
        /// Seconds
        /// </summary>
        public float liftSpeed = 1.0f;

        public override void OnSpawn() {
            // The art is placed before the base spawn logic runs.
            SetArt(m_artPrefab, artPlacement);
            base.OnSpawn();
        }

        public void OnTurnEnd() {
            // The animator is looked up once and cached; it may stay null, which is why lock and
            // unlock test it before use.
            if (m_artAnimator == null) { m_artAnimator = artPlacement.GetComponentInChildren<Animator>(); }
            CheckFreedom();
        }

        private void MivilinBasedLock() {
            MivilinBoard mivilinBoard = board as MivilinBoard;
            if (mivilinBoard != null) {
                // The same key must be removed by MivilinBasedUnlock. Every path that ends
                // LiftSequence calls it, while each successful step restarts the sequence with the
                // lock still held.
                mivilinBoard.TurnLocks.Add(BoardLockKey);
            }
            if (m_artAnimator) { m_artAnimator.SetBool(animatorMoveKey, true); }
        }

        private void MivilinBasedUnlock() {
            MivilinBoard mivilinBoard = board as MivilinBoard;
            if (mivilinBoard != null) {
                mivilinBoard.TurnLocks.Remove(BoardLockKey);
            }
            if (m_artAnimator) { m_artAnimator.SetBool(animatorMoveKey, false); }
            // If the final move fails after RemoveCell, the board no longer holds this bubble at
            // Position, so the bubble is destroyed.
            if(board.GetCell(Position) != this) {
                global::LogIt.Error(this, "Attempt to move into a cell failed, destroying self. "
                + "This is likely because there is another FreeFloatingBubble in this cell.");
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Reused buffer for the six hex neighbors, filled on each check.
        /// </summary>
        readonly VectorHex[] neighborIndices = new VectorHex[6];
        /// <summary>
        /// Static and shared by all instances. Each GetCellsNonAlloc call overwrites it, so its
        /// results must be read before the next call.
        /// </summary>
        private static IBubble[] s_bubbleCache = new IBubble[4];

        private void CheckFreedom() {
            bool foundNonMatchingNeighbor = false;
            Position.GetNeighborsNonAlloc(neighborIndices);

            // The break leaves only the inner loop, but the flag cannot be cleared again. Empty
            // neighbors count as matching, so a bubble with no neighbors also lifts.
            foreach (VectorHex neighborIndex in neighborIndices) {
                int cellCount = board.GetCellsNonAlloc(ref s_bubbleCache, neighborIndex);
                for (int i = 0; i < cellCount; ++i) {
                    IBubble cell = s_bubbleCache[i];
                    if (cell.bubbleType != bubbleType) {
                        foundNonMatchingNeighbor = true;
                        break;
                    }
                }
            }
            if (!foundNonMatchingNeighbor) {
                MivilinBasedLock();
                StartCoroutine(LiftSequence());
            }
        }

        private IEnumerator LiftSequence() {
            VectorHex currentIndex = Position;
            // Moves up one row in the same column, using odd-r offset coordinates.
            VectorHex targetIndex = new VectorHex(
                currentIndex.col, Position.row - 1, VectorHex.CoordinateSystem.odd_r
            );
            
            // From column 10 onward, the target becomes the left neighbor on the same row. The
            // coroutine waits up to two intervals for that cell to clear, and the checks below
            // still decide whether it moves.
            if(targetIndex.col >= 10) {
                targetIndex = new VectorHex(
                    currentIndex.col - 1, Position.row, VectorHex.CoordinateSystem.odd_r
                );
                if(board.GetCell(targetIndex) != null) {
                    yield return new WaitForSeconds(liftSpeed);
                }
                if (board.GetCell(targetIndex) != null) {
                    yield return new WaitForSeconds(liftSpeed);
                }
            }

            // Stops without moving if the target is off the grid or any cell is already registered
            // there.
            if (!board.IsValidGridPosition(targetIndex) || CollisionCheck(targetIndex)) {
                MivilinBasedUnlock();
                yield break;
            }

            // Gives an occupied target one interval to clear before giving up.
            if (board.GetCell(targetIndex) != null || board.GetCell(targetIndex, 1) != null) {
                yield return new WaitForSeconds(liftSpeed);
                if (board.GetCell(targetIndex) != null || board.GetCell(targetIndex, 1) != null) {
                    MivilinBasedUnlock();
                    yield break;
                }
            }

            VectorHex oldPos = Position;
            Transform oldParent = gameObject.transform.parent;
            // The bubble is taken off the board before the tween starts. Its parent is set back
            // afterwards, so it keeps its place in the hierarchy.
            board.RemoveCell(oldPos);
            gameObject.transform.SetParent(oldParent);

            //Maintain the same Z position, incase the transform is not sitting at 0 on the Z axis.
            Vector3 targetLocalPos = (Vector3)board.GetLocalPosition(targetIndex);
            // For example, with a world z of -1 the tween target keeps z = -1 instead of the
            // board's value.
            targetLocalPos.z = transform.position.z;

            if (m_hoverAudioClip != null) {
                AudioManager.instance.PlaySoundEffect(m_hoverAudioClip);
            }

            //Instead of lerping on every frame we delegate to DOTween and piggy back 
            //on its performance for this one time movement.
            gameObject.transform.DOLocalMove(
                targetLocalPos, liftSpeed
            ).SetEase(floatCurve);
            // The wait matches the tween's length, so the bubble has arrived before it is
            // registered at the target.
            yield return new WaitForSeconds(liftSpeed);

            // Another bubble may have claimed the target during the tween. The coroutine waits up
            // to two more intervals, then unlocks, and the unlock finds the cell empty and
            // destroys this bubble.
            if(board.GetCell(targetIndex) != null) {
                yield return new WaitForSeconds(liftSpeed);
                if (board.GetCell(targetIndex) != null) {
                    yield return new WaitForSeconds(liftSpeed);
                }
                if (board.GetCell(targetIndex) != null) {
                    MivilinBasedUnlock();
                    yield break;
                }
            }
            board.SetCell(targetIndex, this);
            // Continues upward from the new Position without running CheckFreedom again, so
            // neighbor types are not rechecked between steps.
            StartCoroutine(LiftSequence());
        }

        private bool CollisionCheck(VectorHex targetPos) {
            // Any registered cell at the position counts as a collision.
            int cellCount = board.GetCellsNonAlloc(ref s_bubbleCache, targetPos);
            return cellCount > 0;
        }

        protected override IEnumerator PopAnimationSequence() {
            // Off-screen bubbles skip both the sound and the effect.
            if (!IsOnScreen(this)) { yield break; }
            PlayPopSfx();
            yield return StartCoroutine(PlayVFXBasedOnBubble(bubbleColorMask));
        }
        
        /// <summary>
        /// Currently, the particle effect assigned to the pop effect prefab must be the only
        /// object in the quest with a ParticleSystem.
        /// </summary>
        private IEnumerator PlayVFXBasedOnBubble(BubbleColorMask colorMask) {
            GameObject popEffect = null;
            if (popEffectPrefabs.ContainsKey(colorMask)) {
                // A color with no mapped prefab, or a pool that returns null, ends the sequence
                // with no effect.
                popEffect = PoolManager.GetInstance(popEffectPrefabs[colorMask]); 
            }
            if (popEffect == null) { yield break; }

            // The effect is parented to the bubble and its local transform is reset, so it appears
            // exactly at the bubble's position.
            popEffect.transform.SetParent(this.gameObject.transform);
            popEffect.transform.localPosition = Vector3.zero;
            popEffect.transform.localScale = Vector3.one;
            popEffect.transform.localRotation = Quaternion.identity;

            ParticleSystem childParticleSystem = popEffect.GetComponentInChildren<ParticleSystem>();
            if (childParticleSystem != null) {
                childParticleSystem.Play();
            }

            // The collider and art are hidden while the effect plays.
            if (collider2d != null) {
                collider2d.enabled = false;
            }
            if (bubbleArt != null) { bubbleArt.SetActive(false); }

            IPopEffectPoolable effectPoolable = popEffect.GetComponent<IPopEffectPoolable>();
            if (effectPoolable != null) {
                // Drop takes precedence: a bubble that is both dropped and popped reports Drop,
                // and one that is neither reports Unknown.
                SuperManager.PopOrDrop action =
                    isDropped ? SuperManager.PopOrDrop.Drop :
                    isPopped ? SuperManager.PopOrDrop.Pop :
                    SuperManager.PopOrDrop.Unknown;
                bool canFillSuperMeter = superManager.CanFillSuperMeter(this, action);
                if (canFillSuperMeter && superMeterHud != null) {
                    effectPoolable.InitTarget(superMeterHud.MeterOrbLocationTransform);
                }
                else {
                    effectPoolable.InitTarget(null);
                }
            }

            // Without a ParticleSystem this loop is skipped, and the effect returns to the pool at
            // once.
            while (childParticleSystem != null && childParticleSystem.isPlaying) {
                yield return null;
            }
            PoolManager.PoolObject(popEffect);
        }

        private string BoardLockKey {
            get {
                if (string.IsNullOrEmpty(m_boardLockKeyBackingField)) {
                    // The type name plus instance ID, for example
                    // "QuameVio.Lannodex.FreeFloatingBubble-12345". This gives each bubble its own
                    // lock entry.
                    m_boardLockKeyBackingField = GetType() + "-" + gameObject.GetInstanceID();
                }
                return m_boardLockKeyBackingField;
            }
        }
    }
}
