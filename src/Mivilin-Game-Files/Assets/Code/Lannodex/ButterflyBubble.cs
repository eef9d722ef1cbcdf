using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuameVio.Lannodex
{
    public class ButterflyBubble : ColoredBubble, IHandleBubblePop, IHandleTurnStart, IHandleBubbleActionAfterPoppingAll
    {
        [SerializeField] private GameObject artPrefab;
        private const int editorLayer = 1;
        private int m_tempLayer = editorLayer;

        public override int layer => IsLevelEditorScene() ? editorLayer : m_tempLayer;

        private IBubble m_affectedBubble;
        private bool m_shouldFly;
        private bool m_shouldPopAffectedBubble;
        private bool m_bubbleInited;
        private Animator m_butterflyArtAnimator;
        private string m_turnLockKeyBackingField;

        private IBubble affectedBubble
        {
            get => m_affectedBubble;
            set
            {
                if (m_affectedBubble != null && !m_affectedBubble.isPoppable)
                {
                    m_affectedBubble.RemoveLock();
                }

                m_affectedBubble = value;

                if (m_affectedBubble != null)
                {
                    m_affectedBubble.AddLock();
                }
            }
        }

        public override void OnSpawn()
        {
            SetArt(artPrefab, artPlacement);
            m_shouldFly = false;
            base.OnSpawn();
        }

        protected override void SetArt(GameObject artPrefab, Transform artPlacement)
        {
            base.SetArt(artPrefab, artPlacement);

            if(IsLevelEditorScene())
            {
                bubbleArt.transform.localScale = new Vector3(.5f, .5f, .5f);
            }
        }
        public override void Pop()
        {
            base.Pop();
            if (affectedBubble != null)
            {
                if (!affectedBubble.isDropped && !affectedBubble.isPopped)
                {
                    board.SetCell(Position, affectedBubble);

                    if (m_shouldPopAffectedBubble)
                    {
                        if (!affectedBubble.isPoppable)
                        {
                            affectedBubble.RemoveLock();
                        }

                        affectedBubble.Pop();
                    }
                }

                if (!affectedBubble.isPoppable)
                {
                    affectedBubble.RemoveLock();
                }
            }
        }

        public override void Drop()
        {
            // if we are dropping, then disconnect from affected Bubble then Pop.
            Pop();
        }

        public void OnBubblePopped(IBubble bubble)
        {
            if (bubble == null)
            {
                LogIt.Error(this, "OnBubblePopped(null) was called.");
                return;
            }

            // can't fly if not initialized yet
            if (!m_bubbleInited)
            {
                LogIt.Warn("Bubble is not initialized yet");
                return;
            }

            // always pop our affectedBubble if we are popping
            if (isPopped || isScheduledToPop)
            {
                m_shouldPopAffectedBubble = true;
                m_shouldFly = false;
                return;
            }

            // we only care about bubbles popped by a shot.
            if (bubble.wasPoppedBy != PopCondition.Shot)
                return;

            if (Position.IsNeighbor(bubble.Position) && !m_shouldFly)
            {
                m_shouldFly = true;
            }
        }

        public void OnBubblePopEnded(IBubble bubble)
        { }

        public void OnTurnStart()
        {
            // On turn start, if the affected Bubble is not in place, we don't fly.
            m_shouldFly = false;

            if (!m_bubbleInited)
            {
                InitBubbleAfterSpawn();
            }

            if (m_butterflyArtAnimator == null)
            {
                m_butterflyArtAnimator = bubbleArt.GetComponentInChildren<Animator>();

                if (m_butterflyArtAnimator == null)
                {
                    LogIt.Error(nameof(ButterflyBubble), "The bubble expected an animator to be in the bubble art for butterfly");
                }
            }
        }

        private void InitBubbleAfterSpawn()
        {
            if (affectedBubble == null)
            {
                affectedBubble = board.GetCell(Position);
            }

            // Get rid of the Button, we are claiming the butterfly layer here.
            board.RemoveCell(Position, editorLayer);
            board.SetCell(Position, this);
            m_tempLayer = 0;

            // set the affected bubble to a child of the board.
            affectedBubble.gameObject.transform.SetParent(board.bubbleContainer);

            // flag!
            m_bubbleInited = true;
        }

        private void FlyToDifferentPos()
        {
            // make sure the correct Bubble will be popped
            m_shouldPopAffectedBubble = true;

            // Get all cells and randomize them
            var cells = board?.cells;
            if (cells != null)
            {
                cells.Randomize();

                for (int i = 0; i < cells.Length; ++i)
                {
                    // try each cell until we find a good cell to move to.
                    bool isValid = IsValidFlightTarget(cells[i]);

                    if (isValid)
                    {
                        StartCoroutine(ChangePositionsOnBoard(cells[i]));
                        return;
                    }
                }
            }

            // if we get here, then we failed to find a position to fly to, uh oh!
            LogIt.Mukul($"Pop because no position found on tries");
            MivilinBoard mivilinBoard = board as MivilinBoard;
            if (mivilinBoard != null)
            {
                mivilinBoard.TurnLocks.Remove(BoardLockKey);
            }
            m_shouldPopAffectedBubble = false;
            Pop();
        }

        private bool IsValidFlightTarget(IBubble landingTarget)
        {
            // must be in hte bubble field
            bool validTarget = landingTarget != null && landingTarget.layer == 0 && landingTarget.bubbleType == BubbleType.Bubble
                // NOTE: possibly not needed
                && landingTarget.bubbleType != BubbleType.Random
                // must be within 3 hexes
                && VectorHex.Distance(Position, landingTarget.Position) <= 3
                // can't be dropping or scheduled to pop
                && !landingTarget.isPopped && !landingTarget.isDropped;

            // check to see if this bubble can be replaced
            if (validTarget == true)
            {
                var bubbles = board.GetCells(landingTarget.Position);
                foreach (var bubble in bubbles)
                {
                    if (bubble.bubbleType != BubbleType.Bubble)
                    {
                        validTarget = false;
                    }
                }
            }

            return validTarget;
        }

        /// <summary>
        /// Switch this bubble and the targetBubble position
        /// </summary>
        /// <param name="targetBubble"></param>
        /// <returns></returns>
        private IEnumerator ChangePositionsOnBoard(IBubble targetBubble)
        {
            if (targetBubble == null)
            {
                LogIt.Error(this, "Null targetBubble");
                yield break;
            }

            var originalLocalPos = gameObject.transform.localPosition;
            var targetPosition = targetBubble.Position;
            // START SET CODE

            // remove him from the Game
            if (Position == targetPosition)
            {
                LogIt.Error(this, "Should not change position to the same position we are already on.");
            }
            board.RemoveCell(Position);

            // Put the current colored Bubble in his place
            if (affectedBubble != null)
            {
                affectedBubble.RemoveLock();
                board.SetCell(Position, affectedBubble);
            }
            // Remove the targetColor what a way to do this natively with the board?
            affectedBubble = board.GetCell(targetPosition);

            if (affectedBubble == null || affectedBubble != targetBubble)
            {
                LogIt.Error(this, "I converted some code wrong? Board should have a way to remove a bubble directly maybe.");
            }
            board.RemoveCell(targetPosition);

            if (affectedBubble != null)
            {
                affectedBubble.gameObject.transform.SetParent(board.bubbleContainer);
            }

            // Set the button in place of colored bubble
            board.SetCell(targetPosition, this);
            // END SET CODE

            // DO FLY ANIMATION
            if (m_butterflyArtAnimator)
            {
                m_butterflyArtAnimator.SetTrigger("Fly");
            }
            var targetLocalPos = gameObject.transform.localPosition;
            gameObject.transform.localPosition = originalLocalPos;
            gameObject.transform.DOLocalMove(targetLocalPos, 1f);

            if ((affectedBubble != null && affectedBubble.Position != targetPosition) || targetBubble.Position != targetPosition)
            {
                LogIt.Error(this, "Unexpected position change.");
            }

            yield return new WaitForSeconds(1f);

            // remove the locks
            MivilinBoard mivilinBoard = board as MivilinBoard;
            if (mivilinBoard != null)
            {
                mivilinBoard.TurnLocks.Remove(BoardLockKey);
            }
        }

        public void OnBubbleActionAfterPoppingAll()
        {
            MivilinBoard mivilinBoard = board as MivilinBoard;
            if (mivilinBoard != null)
            {
                mivilinBoard.TurnLocks.Add(BoardLockKey);
            }
            if (m_shouldFly)
            {
                FlyToDifferentPos();
            } else
            {
                if (mivilinBoard != null)
                {
                    mivilinBoard.TurnLocks.Remove(BoardLockKey);
                }
            }
        }

        private bool IsLevelEditorScene()
        {
            string sceneName = SceneManager.GetActiveScene().name;
            return sceneName == "LannodexLevelEditor";
        }

        private string BoardLockKey
        {
            get
            {
                if(string.IsNullOrEmpty(m_turnLockKeyBackingField))
                {
                    m_turnLockKeyBackingField = $"{GetType()}-{Guid.NewGuid()}";
                }

                return m_turnLockKeyBackingField;
            }
        }
    }
}
