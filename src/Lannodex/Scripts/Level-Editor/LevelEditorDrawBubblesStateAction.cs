/*
 * Drives level-editor painting from the mouse as a PlayMaker state action. Each update it maps the
 * cursor to a hex cell on the editor's board and sends click and hover events to the editor's
 * active paint tools. The state remembers the previous primary tool so that tool can get a hover
 * exit when it is swapped out. It also sets a flag on any paint click and takes a single undo
 * snapshot once both mouse buttons are up. OnEnter must run before OnUpdate, because it is where
 * the editor reference is set.
 */
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Extensions;
using QuameVio.BubbleShooter.LevelEditor;
using UnityEngine;

namespace QuameVio.Lannodex.LevelEditor
{
    public class LevelEditorDrawBubblesStateAction : HutongGames.PlayMaker.FsmStateAction
    {
        private LannodexLevelEditor levelEditor;
        /// <summary>
        /// Reads the board through the editor each time, so it always reflects the editor's current
        /// board.
        /// </summary>
        private IBoard board { get { return levelEditor == null ? null : levelEditor.board; } }
        /// <summary>
        /// Holds the primary tool from the last update that got past the early out, so a replaced
        /// tool can still get its hover exit.
        /// </summary>
        public IPaintable previousActivePaint1 { get; private set; }

        /// <summary>
        /// Set by every paint click and cleared only when both buttons are up, so a whole drag
        /// stroke produces one undo snapshot.
        /// </summary>
        private bool needToTakeUndoSnapshot;

        public override void OnEnter()
        {
            levelEditor = Owner.GetComponent<LannodexLevelEditor>();
        }

        public override void OnUpdate()
        {
            // While the selection tool is active the whole update is skipped, including hover
            // exits and the pending snapshot.
            var selectionToolActive = levelEditor.ViewModel.SelectionToolActive;
            if (selectionToolActive)
                return;

            Vector3 mousePoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            VectorHex gridPosition = board.GetIndexFromWorldPoint(mousePoint);
            bool validGridPosition = board.IsValidGridPosition(gridPosition);

            // Leave previous hover state if the selection has changed
            if (previousActivePaint1 != null && !ReferenceEquals(previousActivePaint1, levelEditor.activePaint1) &&
                previousActivePaint1.isHovering)
            {
                OnPaintableHoverExit(previousActivePaint1);
            }

            // Early out
            if (levelEditor.activePaint1 == null)
                return;

            // Check for clicks and hover events and send events
            if (validGridPosition)
            {
                // && binds tighter than ||, so a held left button paints every frame unless the
                // tool is clickOnly, which paints only on the press frame. The right-button tool
                // is checked only when the left button did not paint.
                if (Input.GetMouseButton(0) && !levelEditor.activePaint1.clickOnly || Input.GetMouseButtonDown(0))
                {
                    OnPaintableClicked(levelEditor.activePaint1, gridPosition);
                }
                else if(levelEditor.activePaint2 != null)
                {
                    if (Input.GetMouseButton(1) && !levelEditor.activePaint2.clickOnly || Input.GetMouseButtonDown(1))
                    {
                        OnPaintableClicked(levelEditor.activePaint2, gridPosition);
                    }
                }

                // Hover is sent on click frames as well, always to the primary tool only.
                if (!levelEditor.activePaint1.isHovering)
                {
                    OnPaintableHoverEnter(levelEditor.activePaint1, gridPosition);
                }
                else
                {
                    OnPaintableHoverStay(levelEditor.activePaint1, gridPosition);
                }
            }
            else if (levelEditor.activePaint1.isHovering)
            {
                OnPaintableHoverExit(levelEditor.activePaint1);
            }

            // The early out above stops this when no tool is active, so the last non-null tool is
            // kept and can still get its hover exit.
            previousActivePaint1 = levelEditor.activePaint1;

            // Waiting for both buttons to be up keeps a drag stroke from creating one snapshot per
            // painted cell.
            if (needToTakeUndoSnapshot && !Input.GetMouseButton(0) && !Input.GetMouseButton(1))
            {
                needToTakeUndoSnapshot = false;
                IUndo undo = levelEditor;
                if (undo != null)
                {
                    undo.TakeSnapshot();
                }
            }
        }

        private void OnPaintableHoverExit(IPaintable paintable)
        {
            paintable.OnHoverExit(levelEditor);
        }

        private void OnPaintableClicked(IPaintable paintable, VectorHex gridPosition)
        {
            // The flag is set before the tool runs, so a stroke is recorded even if the click
            // changes nothing.
            needToTakeUndoSnapshot = true;
            paintable.OnClick(levelEditor, gridPosition);
        }

        private void OnPaintableHoverEnter(IPaintable paintable, VectorHex gridPosition)
        {
            paintable.OnHoverEnter(levelEditor, gridPosition);
        }

        private void OnPaintableHoverStay(IPaintable paintable, VectorHex gridPosition)
        {
            paintable.OnHoverStay(levelEditor, gridPosition);
        }
    }
}
