/*
 * Level-editor painter that puts a cover bubble over an existing colored bubble in a clicked cell.
 * Whatever already sits on the new bubble's layer there is removed and destroyed first, so a cell
 * holds one cover at a time.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public class CoverBubblePaintable : BubblePaintable
    {
        public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
        {
            Debug.Log("CoverBubblePaintable.OnClick(" + levelEditor + ", " + gridPosition + ") is running.");
            //Make sure we are painting on top of a regular ol' colored bubble.
            var existingBubble = levelEditor.board.GetCell(gridPosition, 0);
            var coloredBubble = existingBubble as ColoredBubble;
            if (coloredBubble == null)
            {
                Debug.Log(System.DateTimeOffset.Now.ToString("T") + " CoverBubblePaintable could not find a regular colored bubble to cover.");
                return;
            }

            var bubble = this.GetBubble(levelEditor);
            if (bubble == null)
            {
                Debug.LogError("Unable to get bubble type " + bubbleType);
                return;
            }
            this.SetCell(levelEditor.board, gridPosition, bubble);
        }

        protected override void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble)
        {
            Debug.Log("CoverBubblePaintable is going to try to paint on the level editor. Checking for bubble at layer " + bubble.layer);
            // The layer is read from the new bubble rather than fixed, so replacement happens on
            // whichever layer that bubble type uses.
            var existingBubble = board.GetCell(gridPosition, bubble.layer);
            Debug.Log("CoverBubblePaintable found existing bubble " + existingBubble + " at " + gridPosition);
            if (existingBubble != null)
            {
                Debug.Log("Removing existing from layer " + bubble.layer);
                // Both steps are needed: removing clears the board entry, and destroying takes the
                // old art out of the scene.
                board.RemoveCell(gridPosition, bubble.layer);
                Debug.Log("Destroying the old bubble art.");
                GameObject.Destroy(existingBubble.gameObject);
            }
            Debug.Log("Setting " + bubble.GetType() + " to layer " + bubble.layer);
            board.SetCell(gridPosition, bubble, bubble.layer);
        }
    }
}
