/*
 * Places prime-explode bubbles in the level editor with a preset primed state. Clicking a cell
 * that already holds the same type discards the new instance and sets primed on the existing
 * bubble. Otherwise the new bubble is placed and primed is set on it. Setting primed also updates
 * the bubble's animator.
 */
using UnityEngine;
namespace QuameVio.BubbleShooter.LevelEditor
{
    public class PrimeExplodeBubblePaintable : BubblePaintable
    {
        [SerializeField]
        bool primed = false;

        public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
        {
            IBubble bubble = GetBubble(levelEditor);
            IBubble tempBubble = levelEditor.board.GetCell(gridPosition, bubble.layer);
            if (tempBubble != null && tempBubble.bubbleType == bubble.bubbleType)
            {
                // The new instance is destroyed before the type check, so an early return leaves
                // the cell unchanged.
                Object.Destroy(bubble.gameObject);

                Lannodex.PrimeExplodeBubble tempPrimeExplodeBubble = tempBubble as Lannodex.PrimeExplodeBubble;
                if (tempPrimeExplodeBubble == null)
                {
                    Debug.LogError("How did we get a matching bubble but it's not a PrimeExplodeBubble?");
                    return;
                }

                tempPrimeExplodeBubble.primed = primed;
            }
            else
            {
                // The bubble is placed before the type check, so if the check fails it stays on
                // the board with its default primed state.
                SetCell(levelEditor.board, gridPosition, bubble);

                Lannodex.PrimeExplodeBubble primeExplodeBubble = bubble as Lannodex.PrimeExplodeBubble;
                if (primeExplodeBubble == null)
                {
                    Debug.LogError("How are we trying to put down something that is not a PrimeExplodeBubble?");
                    return;
                }

                primeExplodeBubble.primed = primed;
            }
        }
    }
}
