/*
 * Level editor brush that turns a cell holding a colored bubble on layer 0 into a free floating
 * bubble. If the new bubble's layer in that cell is already occupied, the new bubble takes the old
 * bubble's color mask. When both are ColoredBubbles it also takes the old bubble's randomization
 * settings. The old bubble is then removed from the board and destroyed.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public class FreeFloatingBubblePaintable : BubblePaintable {

        public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition) {
            Debug.Log("FreeFloatingBubblePaintable.OnClick(" + levelEditor + ", " + gridPosition + ") is running.");

            IBubble bubbleAtGridPosition = levelEditor.board.GetCell(gridPosition, 0);
            ColoredBubble coloredBubbleOnBoard = bubbleAtGridPosition as ColoredBubble;
            // Checked before GetBubble, so nothing is created when the cell lacks a colored
            // bubble.
            if (coloredBubbleOnBoard == null) {
                Debug.Log(
                    System.DateTimeOffset.Now.ToString("T") +
                    " FreeFloatingBubblePaintable could not find a regular colored bubble to cover."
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
            Debug.Log("FreeFloatingBubblePaintable is going to try to paint on the level editor. Checking for bubble at layer " + bubble.layer);
            // Looks at the new bubble's layer rather than layer 0; when that layer is 0, the
            // colored bubble being covered is the one whose settings are copied.
            IBubble currentBubble = board.GetCell(gridPosition, bubble.layer);
            ColoredBubble currentColoredBubble = currentBubble as ColoredBubble;
            Debug.Log("FreeFloatingBubblePaintable found existing bubble " + currentBubble + " at " + gridPosition);
            if (currentBubble != null) {
                //Copy the color over to the FreeFloatingBubble
                bubble.bubbleColorMask = currentBubble.bubbleColorMask;

                ColoredBubble freeFloatingAsColored = bubble as ColoredBubble;
                // If either side is not a ColoredBubble, the copied color mask is kept and only
                // the randomizer settings are skipped.
                if (freeFloatingAsColored == null || currentColoredBubble == null) {
                    global::LogIt.Error(this,
                        "A ColoredBubble was not passed into SetCell or " +
                        "coloredBubbleOnBoard is null. Cannot copy random settings."
                    );
                }
                else {
                    //Copy the settings over that you see in the inspector.
                    freeFloatingAsColored.isRandomizable = currentColoredBubble.isRandomizable;
                    freeFloatingAsColored.colorRandomizer = currentColoredBubble.colorRandomizer;
                    freeFloatingAsColored.randomType = currentColoredBubble.randomType;
                    freeFloatingAsColored.isRandomComplement = currentColoredBubble.isRandomComplement;
                    freeFloatingAsColored.randomComplementMethod = currentColoredBubble.randomComplementMethod;
                    // Normalize runs after all five settings are copied, so it sees the final
                    // combination.
                    freeFloatingAsColored.Normalize();
                }
                Debug.Log("Removing existing from layer " + bubble.layer);
                // Removal uses the layer the new bubble is about to fill, so that slot is empty
                // when the new bubble is set.
                board.RemoveCell(gridPosition, bubble.layer);
                Debug.Log("Destroying the old bubble art.");
                GameObject.Destroy(currentBubble.gameObject);
            }
            Debug.Log("Setting " + bubble.GetType() + " to layer " + bubble.layer);
            board.SetCell(gridPosition, bubble, bubble.layer);
        }

    }
    
}
