/*
 * Level editor brush that places a fog bubble on a cell, but only where a colored bubble sits on
 * layer 0. Placing it replaces and destroys whatever already occupies the new bubble's own layer
 * in that cell.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public class FogBubblePaintable : BubblePaintable {

        public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition) {
            Debug.Log("FogBubblePaintable.OnClick(" + levelEditor + ", " + gridPosition + ") is running.");

            IBubble bubbleAtGridPosition = levelEditor.board.GetCell(gridPosition, 0);
            ColoredBubble coloredBubbleOnBoard = bubbleAtGridPosition as ColoredBubble;
            // The check runs before GetBubble, so clicking an empty or non-colored cell creates no
            // bubble.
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
            
            SetCell(levelEditor.board, gridPosition, readyBubble);
        }

        protected override void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble) {
            Debug.Log("FogBubblePaintable is going to try to paint on the level editor. Checking for bubble at layer " + bubble.layer);
            // The lookup uses the new bubble's layer: on layer 0 the fog bubble replaces the
            // colored bubble itself, while on another layer it stacks above it.
            IBubble currentBubble = board.GetCell(gridPosition, bubble.layer);
            Debug.Log("FogBubblePaintable found existing bubble " + currentBubble + " at " + gridPosition);
            if (currentBubble != null) {
                Debug.Log("Removing existing from layer " + bubble.layer);
                board.RemoveCell(gridPosition, bubble.layer);
                Debug.Log("Destroying the old bubble art.");
                // The old bubble is destroyed outright rather than pooled.
                GameObject.Destroy(currentBubble.gameObject);
            }
            Debug.Log("Setting " + bubble.GetType() + " to layer " + bubble.layer);
            board.SetCell(gridPosition, bubble, bubble.layer);
        }

    }
    
}
