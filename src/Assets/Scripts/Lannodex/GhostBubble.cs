/*
 * Implements a bubble that sits on its own board layer over an ordinary layer-0 bubble at the same
 * position. It takes that covered bubble's color, hides the covered bubble's renderers, and shows
 * its own animated art through animator color flags. Each turn end flips visibility. Going
 * invisible takes the covered bubble out of the board cell, disables its collider and parents it
 * under the ghost; going visible writes it back into the cell and re-enables the collider. The
 * ghost pops itself when the covered bubble pops or drops, popping the ghost also pops the covered
 * bubble, and visibility is saved under a fixed key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuameVio.Lannodex
{
    public class GhostBubble : BaseBubble, IHandleTurnStart, IHandleTurnEnd
    {
        /// <summary>
        /// Instantiated as this bubble's art in OnSpawn; its children must provide the Animator and
        /// Spine components cached there.
        /// </summary>
        [SerializeField] private GameObject artPrefab;
        /// <summary>
        /// Backing field for IsVisible; Load writes it directly, so a load does not trigger a
        /// visibility update.
        /// </summary>
        private bool m_IsVisible;
        /// <summary>
        /// Assign only through the affectedBubble property, which keeps event subscriptions and
        /// renderer hiding in step with this field.
        /// </summary>
        private IBubble m_affectedBubble;

        private Animator ArtAnimator { get; set; }
        private SkeletonAnimation[] SpineAnimations { get; set; }

        #region BaseBubble

        /// <summary>
        /// Returns GhostLayer (1), separate from layer 0, where every lookup in this class finds
        /// the covered bubble.
        /// </summary>
        public override int layer { get { return GhostLayer; } }

        /// <summary>
        /// An invisible ghost cannot be popped the normal way; the super bubbles in this document
        /// schedule non-poppable ghosts explicitly.
        /// </summary>
        public override bool isPoppable { get { return IsVisible && base.isPoppable; } }

        /// <summary>
        /// Color belongs to the covered bubble: both accessors find and bind it lazily from layer
        /// 0. The getter returns None when nothing is found, and the setter writes through.
        /// </summary>
        public override BubbleColorMask bubbleColorMask
        {
            get
            {
                if (affectedBubble == null)
                {
                    affectedBubble = FindAffectedBubble();
                    if (affectedBubble == null)
                    {
                        LogIt.Warn(this, "Null _mAffectedBubble. Cannot get bubbleColorMask.");
                        return BubbleColorMask.None;
                    }
                }

                return affectedBubble.bubbleColorMask;
            }
            set
            {
                if (affectedBubble == null)
                {
                    affectedBubble = FindAffectedBubble();
                    if (affectedBubble == null)
                    {
                        LogIt.Error(this, "Null _mAffectedBubble. Cannot set bubbleColorMask.");
                        return;
                    }
                }

                affectedBubble.bubbleColorMask = value;
            }
        }

        /// <summary>
        /// Returns the layer-0 occupant of this cell, which is null while MakeInvisible has taken
        /// the covered bubble off the board.
        /// </summary>
        private IBubble FindAffectedBubble()
        {
            var knownUnderBubble = board.GetCell(Position, 0);
            return knownUnderBubble;
        }

        /// <summary>
        /// A dropped ghost is popped instead, so the covered bubble is popped with it rather than
        /// left behind.
        /// </summary>
        public override void Drop()
        {
            Pop();
        }

        private void Update()
        {
            if (isPopped)
            {
                return;
            }

            // Stops when there is no live covered bubble with a collider, so popped or dropped
            // bubbles are left untouched.
            if ((affectedBubble == null) || affectedBubble.isPopped || affectedBubble.isDropped ||
                (affectedBubble.collider2d == null))
            {
                return;
            }

            // Runs every frame so the covered bubble can only be hit while the ghost is visible.
            affectedBubble.collider2d.enabled = IsVisible;
        }

        /// <summary>
        /// Pops the current layer-0 occupant and, if it is a different object, the bound bubble
        /// too, skipping any that are already popping, popped or dropped. Renderers hidden by the
        /// binding are re-enabled first so the pops can be seen.
        /// </summary>
        public override void Pop()
        {
            var bubbleAtPosition = board.GetCell(Position, 0);
            if ((bubbleAtPosition != null) && !bubbleAtPosition.isScheduledToPop && !bubbleAtPosition.isDropped && !bubbleAtPosition.isPopped)
            {
                var renderers = bubbleAtPosition.bubbleArt.GetComponentsInChildren<Renderer>();
                foreach (var renderer in renderers)
                {
                    renderer.enabled = true;
                }
                bubbleAtPosition.Pop();
            }

            if ((affectedBubble != null) && (bubbleAtPosition != affectedBubble))
            {
                if (!affectedBubble.isScheduledToPop && !affectedBubble.isDropped && !affectedBubble.isPopped)
                {
                    var renderers = affectedBubble.bubbleArt.GetComponentsInChildren<Renderer>();
                    foreach (var renderer in renderers)
                    {
                        renderer.enabled = true;
                    }
                    affectedBubble.Pop();
                    // Clearing through the property unsubscribes from the popped bubble's events.
                    affectedBubble = null;
                }
            }

            base.Pop();
        }

        /// <summary>
        /// Creates the art and caches its Animator and Spine components, logging when either is
        /// missing. It starts the editor refresh loop in an editor scene and takes a lock that
        /// MakeInvisible releases once the covered bubble is gone.
        /// </summary>
        public override void OnSpawn()
        {
            base.OnSpawn();
            SetArt(artPrefab, artPlacement);
            ArtAnimator = bubbleArt.GetComponentInChildren<Animator>();
            if (ArtAnimator == null)
            {
                LogIt.Error(this, "Missing an ArtAnimator.");
            }

            SpineAnimations = bubbleArt.GetComponentsInChildren<SkeletonAnimation>();
            if ((SpineAnimations == null) || (SpineAnimations.Length <= 0))
            {
                LogIt.Error(this, "Missing SpineAnimations.");
            }

            if (InLevelEditor)
            {
                StartCoroutine(UpdateEditorArtRoutine());
            }
            AddLock();
        }

        /// <summary>
        /// Refreshes the art after random waits between 0 and 1 second until the scene is no longer
        /// a level editor scene.
        /// </summary>
        private IEnumerator UpdateEditorArtRoutine()
        {
            if (!InLevelEditor)
            {
                yield break;
            }
            while (InLevelEditor)
            {
                UpdateVisibility();
                yield return new WaitForSeconds(UnityEngine.Random.value);
            }
        }

        #endregion BaseBubble

        #region IHandleTurnStart

        /// <summary>
        /// Reapplies the current state without changing it.
        /// </summary>
        public void OnTurnStart()
        {
            UpdateVisibility();
        }

        #endregion IHandleTurnStart

        #region IHandleTurnEnd

        public void OnTurnEnd()
        {
            // The setter already applies the new state, so a visible ghost becomes invisible here
            // and the reverse.
            IsVisible = !IsVisible;
            UpdateVisibility();
        }

        #endregion IHandleTurnEnd

        /// <summary>
        /// In play, this finds or checks the covered bubble and pops the ghost if there is none or
        /// it is gone. It then disables the covered bubble's collider, takes it off the board and
        /// parents it under the ghost. In every scene it finishes by setting the color and the
        /// eyes-shut art.
        /// </summary>
        private void MakeInvisible()
        {
            if (!InLevelEditor)
            {
                if (isPopped)
                {
                    return;
                }
                if (isScheduledToPop)
                {
                    return;
                }
                if (isDropped)
                {
                    return;
                }
                if (affectedBubble == null)
                {
                    affectedBubble = board.GetCell(Position, 0);
                    if (affectedBubble == null)
                    {
                        LogIt.Error(this,
                            "GhostBubble at Position " + Position + " could not find an underBubble");
                        Pop();
                        return;
                    }
                }
                else
                {
                    // A bound bubble that already popped or dropped cannot be hidden, so the lock
                    // from OnSpawn is released and the ghost pops.
                    if (affectedBubble.isPopped || affectedBubble.isDropped)
                    {
                        RemoveLock();
                        Pop();
                        return;
                    }
                }

                if (affectedBubble.collider2d == null)
                {
                    LogIt.Error(this, "Expected a collider2d");
                }
                else
                {
                    affectedBubble.collider2d.enabled = false;
                }

                // Usually the same object as affectedBubble, so removing the cell detaches it; a
                // different occupant found here is popped after 0.65 s.
                var thisBubble = board.GetCell(Position, 0);
                if (thisBubble != null)
                {
                    board.RemoveCell(Position, 0);
                    if ((affectedBubble != null) && (affectedBubble != thisBubble))
                    {
                        thisBubble.SchedulePop(0.65f, false);
                    }

                    // Parenting keeps the detached bubble alive and moving with the ghost until
                    // MakeVisible puts it back on the board.
                    affectedBubble.gameObject.transform.SetParent(transform);
                }
            }

            // In the editor affectedBubble can still be null, so the color falls back to the
            // layer-0 lookup when a board exists.
            if ((affectedBubble == null) && (board == null))
            {
                if (!InLevelEditor)
                {
                    LogIt.Error(this, "No AffectedBubble and no board is available to get one.");
                }
            }
            else
            {
                var underBubble = affectedBubble ?? board.GetCell(Position, 0);
                if (underBubble == null)
                {
                    LogIt.Error(this, "How does the ghost at " + Position + " we not have an AffectedBubble nor an under?");
                }
                SetColorBasedOn(underBubble);
            }
            ArtAnimator.SetBool("IsVisible", false);
            PlaySpineAnimationClip(InvisibleClipName);
        }

        /// <summary>
        /// Loops the named clip on track 0 of every cached Spine component and enables it, skipping
        /// entries without a state.
        /// </summary>
        private void PlaySpineAnimationClip(string animClipName)
        {
            if ((SpineAnimations == null) || (SpineAnimations.Length <= 0))
            {
                LogIt.Error(this, "missing SpineAnimations");
                return;
            }

            foreach (var spineAnim in SpineAnimations)
            {
                if ((spineAnim == null) || (spineAnim.state == null))
                {
                    LogIt.Error(this, "missing spineAnim.state.");
                    continue;
                }
                spineAnim.state.SetAnimation(0, animClipName, true);
                spineAnim.enabled = true;
            }
        }

        /// <summary>
        /// Shows the eyes-open art and then reconciles the cell with the bound bubble. In the
        /// editor it only recolors. An empty cell gets the bound bubble back with its collider on,
        /// and the ghost pops if nothing is bound. A cell occupied while nothing is bound only sets
        /// the color. A different occupant is popped and replaced by the bound bubble.
        /// </summary>
        private void MakeVisible()
        {
            ArtAnimator.SetBool("IsVisible", true);
            PlaySpineAnimationClip(VisibleClipName);
            foreach (var spineAnim in SpineAnimations)
            {
                spineAnim.state.SetAnimation(0, VisibleClipName, true);
            }
            var bubbleAtPosition = board.GetCell(Position, 0);
            if (InLevelEditor)
            {
                SetColorBasedOn(bubbleAtPosition);
            }
            else if (bubbleAtPosition == null)
            {
                // Make sure the affected bubble is in the position of the Ghost Bubble
                if (affectedBubble == null)
                {
                    LogIt.Error(this, "What happened to the affected bubble?");
                    Pop();
                    return;
                }

                SetColorBasedOn(affectedBubble);
                if (affectedBubble.collider2d != null)
                {
                    affectedBubble.collider2d.enabled = true;
                }
                board.SetCell(Position, affectedBubble, 0);
            }
            else if (affectedBubble == null)
            {
                SetColorBasedOn(bubbleAtPosition);
            }
            else
            {
                if (affectedBubble != bubbleAtPosition)
                {
                    var renderers = bubbleAtPosition.bubbleArt.GetComponentsInChildren<Renderer>();
                    foreach (var renderer in renderers)
                    {
                        renderer.enabled = true;
                    }
                    bubbleAtPosition.Pop();
                }

                SetColorBasedOn(affectedBubble);
                board.SetCell(Position, affectedBubble, 0);
                if (affectedBubble.collider2d != null)
                {
                    affectedBubble.collider2d.enabled = true;
                }
            }
        }

        /// <summary>
        /// A single-color mask sets exactly one of the six animator flags. A null bubble, or any
        /// mask other than the six listed colors, such as None, logs an error and leaves all six
        /// flags false.
        /// </summary>
        private void SetColorBasedOn(IBubble underBubble)
        {
            var blue = false;
            var red = false;
            var purple = false;
            var green = false;
            var teal = false;
            var yellow = false;
            if (underBubble != null)
            {
                switch (underBubble.bubbleColorMask)
                {
                    case BubbleColorMask.Blue:
                        blue = true;
                        break;
                    case BubbleColorMask.Green:
                        green = true;
                        break;
                    case BubbleColorMask.Purple:
                        purple = true;
                        break;
                    case BubbleColorMask.Red:
                        red = true;
                        break;
                    case BubbleColorMask.Teal:
                        teal = true;
                        break;
                    case BubbleColorMask.Yellow:
                        yellow = true;
                        break;
                    default:
                        LogIt.Error(this,
                            "Could not find a single color for the GhostBubble. underBubble.bubbleColorMask: " +
                            underBubble.bubbleColorMask);
                        break;
                }
            }
            else
            {
                LogIt.Error(this, "GhostBubble.SetColorBasedOn(null)");
            }
            ArtAnimator.SetBool("IsBlue", blue);
            ArtAnimator.SetBool("IsGreen", green);
            ArtAnimator.SetBool("IsPurple", purple);
            ArtAnimator.SetBool("IsRed", red);
            ArtAnimator.SetBool("IsTeal", teal);
            ArtAnimator.SetBool("IsYellow", yellow);
        }

        /// <summary>
        /// Checked on every access: true when the active scene name contains "leveleditor" in any
        /// letter case.
        /// </summary>
        private static bool InLevelEditor
        {
            get
            {
                var name = SceneManager.GetActiveScene().name;
                var isInLevelEditor = name.ToLower().Contains("leveleditor");
                return isInLevelEditor;
            }
        }


        #region ISaveData overrides

        public override void Load(Dictionary<string, object> saveData)
        {
            base.Load(saveData);
            object invisibleValue = null;
            // The stored value must be a boxed bool, because the cast throws otherwise; a missing
            // key keeps the current value.
            if (saveData.TryGetValue(VisibleKey, out invisibleValue))
            {
                m_IsVisible = Convert.ToBoolean((Boolean)invisibleValue);
            }
            else
            {
                LogIt.Error(this, "No visible key found.");
            }
        }

        public override Dictionary<string, object> GetSaveData()
        {
            var saveData = base.GetSaveData();
            // Stored under "GhostVis" alongside the base save entries, which Load reads back.
            saveData[VisibleKey] = IsVisible;
            return saveData;
        }

        #endregion ISaveData overrides

        private const string VisibleKey = "GhostVis";

        /// <summary>
        /// Setting applies the change at once through UpdateVisibility, unlike Load.
        /// </summary>
        public bool IsVisible
        {
            get { return m_IsVisible; }
            set
            {
                m_IsVisible = value;
                UpdateVisibility();
            }
        }

        private const int GhostLayer = 1;

        private void UpdateVisibility()
        {
            if (m_IsVisible)
            {
                MakeVisible();
            }
            else
            {
                MakeInvisible();
            }
        }

        public bool IsInvisible
        {
            get { return !IsVisible; }
            set { IsVisible = !value; }
        }

        private const string InvisibleClipName = "idle_eyesShut";
        private const string VisibleClipName = "idle_eyesOpen";

        /// <summary>
        /// Assigning the same value does nothing. Otherwise the old bubble is unsubscribed and its
        /// renderers shown, and the new one colors the ghost, has its renderers hidden and is
        /// subscribed. For example, setting null only restores and unbinds the old bubble.
        /// </summary>
        private IBubble affectedBubble
        {
            get { return m_affectedBubble; }
            set
            {
                if (m_affectedBubble == value)
                {
                    return;
                }
                UnbindFrom(m_affectedBubble);
                if (m_affectedBubble != null)
                {
                    var renderers = m_affectedBubble.bubbleArt.GetComponentsInChildren<Renderer>();
                    foreach (var renderer in renderers)
                    {
                        renderer.enabled = true;
                    }
                }
                m_affectedBubble = value;
                if (m_affectedBubble != null)
                {
                    SetColorBasedOn(m_affectedBubble);
                    var renderers = m_affectedBubble.bubbleArt.GetComponentsInChildren<Renderer>();
                    foreach (var renderer in renderers)
                    {
                        renderer.enabled = false;
                    }
                }
                BindTo(m_affectedBubble);
            }
        }

        private void UnbindFrom(IBubble affectedBubble)
        {
            if (affectedBubble == null)
            {
                return;
            }
            affectedBubble.DropEvent -= HandleAffectedBubbleDroppedOrPopped;
            affectedBubble.PopEvent -= HandleAffectedBubbleDroppedOrPopped;
        }

        private void BindTo(IBubble affectedBubble)
        {
            if (affectedBubble == null)
            {
                return;
            }
            affectedBubble.DropEvent += HandleAffectedBubbleDroppedOrPopped;
            affectedBubble.PopEvent += HandleAffectedBubbleDroppedOrPopped;
        }

        /// <summary>
        /// Unbinds first, which also shows the bubble's renderers again, then pops the ghost unless
        /// it is already popping, popped or dropped.
        /// </summary>
        private void HandleAffectedBubbleDroppedOrPopped(IBubble droppedOrPoppedBubble)
        {
            affectedBubble = null;
            if (isScheduledToPop || isDropped || isPopped)
            {
                return;
            }
            Pop();
        }


    }
}
