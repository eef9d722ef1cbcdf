/*
 * Extends the bubble-shooter board with a serialized table of super entries, each keyed by a super
 * type string. ShowSuperMivilinAnim picks an entry, stores its two audio clips in properties, and
 * starts a coroutine. The coroutine loads an animation prefab from Resources, instantiates it
 * under m_mivilinAnimParent and triggers a slide-in. AnnounceSuperActivated passes a bubble on to
 * SuperActivated subscribers. GetNearestAvailableIndexFromLocalPoint maps a local point to a hex
 * cell, falling back to the closest usable neighbour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class MivilinBoard : Board
    {
        #region Structs

        /// <summary>
        /// Entries are matched by superType string in ShowSuperMivilinAnim; only the first match is
        /// used.
        /// </summary>
        [Serializable]
        struct SuperMivilin
        {
            public string superType;
            public string animResourcePath;
            public LocalizedAudio sfxWin;
            public LocalizedAudio sfxSuper;
        }

        #endregion

        #region Events

        public event Action<IBubble> SuperActivated;

        #endregion

        #region Properties

        public HashSet<string> TurnLocks { get; private set; }

        public BaseNpcAnimationController mivilinAnim { get; private set; }

        public AudioClip mivilinSfxWin { get; private set; }

        public AudioClip mivilinSfxSuper { get; private set; }

        #endregion

        #region Unity Variables

        [SerializeField]
        private SuperMivilin[] m_lannodex = null;

        #endregion

        public override void Init()
        {
            base.Init();

            // TurnLocks stays null until Init runs, so callers need Init first.
            TurnLocks = new HashSet<string>();
        }

        [SerializeField]
        private Transform m_mivilinAnimParent;

        public void DoMivilinZoom()
        {
            // Requires an Animator on m_mivilinAnimParent, the same one the coroutine triggers
            // with SlideIn.
            Animator _mivilinAnimator = m_mivilinAnimParent.GetComponent<Animator>();
            _mivilinAnimator.SetBool("Zoom", true);
        }

        public void AnnounceSuperActivated(IBubble superBubble)
        {
            // A null bubble is only logged; it is still passed to subscribers below.
            if (superBubble == null)
            {
                Debug.LogError("How is a null bubble activating a super?");
            }

            if (SuperActivated != null)
            {
                SuperActivated(superBubble);
            }
        }

        public void ShowSuperMivilinAnim(string superType)
        {
            SuperMivilin superMivilin = new SuperMivilin();
            bool found = false;

            // Linear search; with duplicate superType entries the earlier one wins.
            for (int i = 0; i < m_lannodex.Length; ++i)
            {
                if (superType == m_lannodex[i].superType)
                {
                    superMivilin = m_lannodex[i];
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                LogIt.Warn(this, "Missing superType :" + superType + " in m_lannodex");
                return;
            }

            string animResourcePath = superMivilin.animResourcePath;
            // Clips are set before the empty-path check, so they update even when no animation
            // loads.
            mivilinSfxSuper = superMivilin.sfxSuper.audio;
            mivilinSfxWin = superMivilin.sfxWin.audio;

            if (string.IsNullOrEmpty(animResourcePath))
            {
                return;
            }

            StartCoroutine(LoadSuperMivilinAnimFromResources(animResourcePath));
        }

        private IEnumerator LoadSuperMivilinAnimFromResources(string animResourcePath)
        {
            if (string.IsNullOrEmpty(animResourcePath))
            {
                LogIt.Error("MivilinBoard", "null or empty animResourcePath");
                yield break;
            }

            ResourceRequest animRequest = Resources.LoadAsync<BaseNpcAnimationController>(animResourcePath);

            // Yielding the ResourceRequest resumes the coroutine once the asynchronous load
            // finishes.
            yield return animRequest;

            BaseNpcAnimationController animPrefab = animRequest.asset as BaseNpcAnimationController;
            if (animPrefab == null)
            {
                LogIt.Error("MivilinBoard", "null animPrefab");
                yield break;
            }

            // An existing instance is destroyed and replaced, so at most one is kept in
            // mivilinAnim.
            if (mivilinAnim != null)
            {
                LogIt.Error("MivilinBoard", "mivilinAnim already exists.");
                Destroy(mivilinAnim.gameObject);
            }

            // Zero local position and unit scale put the instance exactly at the parent's origin.
            mivilinAnim = Instantiate(animPrefab, m_mivilinAnimParent);
            mivilinAnim.transform.localPosition = Vector3.zero;
            mivilinAnim.transform.localScale = Vector3.one;

            Animator _slideAnim = m_mivilinAnimParent.GetComponent<Animator>();
            if (_slideAnim != null)
            {
                _slideAnim.SetTrigger("SlideIn");
            }
        }

        public bool GetNearestAvailableIndexFromLocalPoint(Vector2 localPosition, List<int> ignoredBubbleTypes, out VectorHex gridPosition)
        {
            // Fast path: the cell under the point is returned if it is on the grid and empty.
            gridPosition = GetIndexFromLocalPoint(localPosition);
            if (IsValidGridPosition(gridPosition)
                && GetCell(gridPosition) == null)
            {
                return true;
            }

            // Otherwise the six hex neighbours of that cell are searched for the closest usable
            // one.
            VectorHex[] _neighbours = new VectorHex[6];
            gridPosition.GetNeighborsNonAlloc(_neighbours);

            VectorHex _indexHex = default(VectorHex);
            float? _distance = null;

            foreach (VectorHex _neighbour in _neighbours)
            {
                // Neighbours in rows before firstOccupiedRow are never chosen.
                if (_neighbour.row < firstOccupiedRow)
                {
                    continue;
                }

                if (!IsValidGridPosition(_neighbour))
                {
                    continue;
                }

                IBubble _bubbleAtNeighbour = GetCell(_neighbour);
                // An occupied neighbour is usable only if its bubbleType is in ignoredBubbleTypes;
                // with a null list every occupied neighbour is skipped.
                if (_bubbleAtNeighbour != null
                    && (ignoredBubbleTypes == null
                        || !ignoredBubbleTypes.Contains(_bubbleAtNeighbour.bubbleType)))
                {
                    continue;
                }

                // Squared distances keep the same ordering as real distances without a square
                // root.
                Vector2 _TargetWorldPosition = bubbleContainer.position + (Vector3)localPosition;
                Vector2 _worldPosition = GetWorldPosition(_neighbour);
                float _tempDistance = (_worldPosition - _TargetWorldPosition).sqrMagnitude;
                if (!_distance.HasValue)
                {
                    _distance = _tempDistance;
                    _indexHex = _neighbour;
                    continue;
                }

                // Strict less-than keeps the earlier neighbour on ties: squared distances 4 then 4
                // keep the first.
                _indexHex = _tempDistance < _distance.Value ? _neighbour : _indexHex;
                _distance = _tempDistance < _distance.Value ? _tempDistance : _distance.Value;
            }

            if (_distance.HasValue)
            {
                gridPosition = _indexHex;
                return true;
            }

            // On failure gridPosition still holds the cell computed from the point, not a
            // neighbour.
            return false;
        }
    }
}
