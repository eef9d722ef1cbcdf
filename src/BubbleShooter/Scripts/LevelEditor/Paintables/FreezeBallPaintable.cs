/*
 * Level editor brush that puts a freeze ball on layer 1, above a cell's colored bubble on layer 0.
 * Anything already on the freeze ball's layer there is replaced and destroyed. Outside the editor,
 * the ball's cast later moves it to layer 0 and clears the cell beneath.
 */
using UnityEngine;
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.LevelEditor;

namespace QuameVio.Lannodex
{
    public class FreezeBallPaintable : BubblePaintable {

        public override void OnClick(QuameVio.BubbleShooter.LevelEditor.LevelEditor levelEditor, VectorHex gridPosition) {
            Debug.Log("FreezeBallPaintable.OnClick(" + levelEditor + ", " + gridPosition + ") is running.");

            IBubble bubbleAtGridPosition = levelEditor.board.GetCell(gridPosition, 0);
            ColoredBubble coloredBubbleOnBoard = bubbleAtGridPosition as ColoredBubble;
            // Clicks on cells without a colored bubble on layer 0 return before any bubble is
            // fetched.
            if (coloredBubbleOnBoard == null) {
                Debug.Log(
                    System.DateTimeOffset.Now.ToString("T") +
                    " CoverBubblePaintable could not find a regular colored bubble to cover."
                );
                return;
            }

            IBubble readyBubble = GetBubble(levelEditor);
            if (readyBubble == null) {
                Debug.LogError("Unable to get bubble type " + bubbleType);
                return;
            }

            //Set to layer 1 for level editor only, fixes the game level over after
            // having more than one freezeball level editor level loaded at the same time.
            FreezeBallBubble freezeBall = readyBubble as FreezeBallBubble;
            // The layer must change before SetCell, because SetCell both looks up and places using
            // bubble.layer; with layer 1, an earlier freeze ball there is replaced while the
            // colored bubble on layer 0 stays.
            if(freezeBall != null) {
                freezeBall.SetToFrontLayerForLevelEditor();
            }

            SetCell(levelEditor.board, gridPosition, readyBubble);
        }

        protected override void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble) {
            Debug.Log("CoverBubblePaintable is going to try to paint on the level editor. Checking for bubble at layer " + bubble.layer);
            IBubble currentBubble = board.GetCell(gridPosition, bubble.layer);
            Debug.Log("CoverBubblePaintable found existing bubble " + currentBubble + " at " + gridPosition);
            if (currentBubble != null) {
                Debug.Log("Removing existing from layer " + bubble.layer);
                board.RemoveCell(gridPosition, bubble.layer);
                Debug.Log("Destroying the old bubble art.");
                // The replaced bubble is destroyed, not pooled.
                GameObject.Destroy(currentBubble.gameObject);
            }
            Debug.Log("Setting " + bubble.GetType() + " to layer " + bubble.layer);
            board.SetCell(gridPosition, bubble, bubble.layer);
        }

    }

}
