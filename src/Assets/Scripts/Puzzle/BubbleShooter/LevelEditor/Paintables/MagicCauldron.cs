/*
 * Places magic cauldron bubbles in the level editor, or reconfigures one that is already there. On
 * a click, if a bubble of the same type already sits at that cell and layer, the new instance is
 * destroyed and the existing cauldron gets the inspector's radius and active flag. Otherwise the
 * new bubble is placed and configured the same way.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public class MagicCauldronBubblePaintable : BubblePaintable
    {
        [SerializeField]
        bool isCauldronActive = default;
        [SerializeField]
        int m_cauldronRadius = 1;
        public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
        {
            IBubble bubble = GetBubble(levelEditor);
            IBubble tempBubble = levelEditor.board.GetCell(gridPosition, bubble.layer);
            if (tempBubble!=null &&tempBubble.bubbleType == bubble.bubbleType)
            {
                // The newly created instance is discarded so the cell keeps its existing bubble.
                Object.Destroy(bubble.gameObject);
                Lannodex.LannodexMagicCauldronBubble iMagicCauldronBubble = tempBubble as Lannodex.LannodexMagicCauldronBubble;
                if(iMagicCauldronBubble != null)
                {
                    iMagicCauldronBubble.CauldronRadius = m_cauldronRadius;
                    iMagicCauldronBubble.IsCauldronActive = isCauldronActive;
                }
            }
            else
            {
                SetCell(levelEditor.board, gridPosition, bubble);
                // If the bubble is not a cauldron, the placement still happens and only the
                // configuration is skipped.
                Lannodex.LannodexMagicCauldronBubble iMagicCauldronBubble = bubble as Lannodex.LannodexMagicCauldronBubble;
                if (iMagicCauldronBubble != null)
                {
                    iMagicCauldronBubble.CauldronRadius = m_cauldronRadius;
                    iMagicCauldronBubble.IsCauldronActive = isCauldronActive;
                }
            }
        }
    }
}
