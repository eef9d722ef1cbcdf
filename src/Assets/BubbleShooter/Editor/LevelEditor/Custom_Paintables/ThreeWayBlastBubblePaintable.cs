/*
 * Level-editor brush for three-way blast bubbles. A click on a cell that already holds a bubble of
 * the same type in that layer edits the existing bubble and destroys the spare one. Otherwise the
 * new bubble is placed. Either way, the brush's serialized blast index and rotation direction are
 * copied onto the bubble, and UpdateTheArt turns its art to match.
 */
using System;
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
	public class ThreeWayBlastBubblePaintable : BubblePaintable
	{
		/// <summary>
		/// Serialized brush settings. When copied onto the bubble, the RotationDirection setter
		/// turns 0 or anything above 1 into 1, and anything below -1 into -1.
		/// </summary>
		[SerializeField] private int m_blastIndex;
		[SerializeField] private int m_rotationDirection;
		public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
		{
            // A bubble is made first so that its layer and type can be compared with what the cell
            // already holds.
            IBubble bubble = GetBubble(levelEditor);

            IBubble matchingBubble = levelEditor.board.GetCell(gridPosition, bubble.layer);

            // Same type in the same layer counts as an edit, not a replacement, so only the
            // settings change.
            if (matchingBubble != null && matchingBubble.bubbleType == bubble.bubbleType)
            {
                UnityEngine.Object.Destroy(bubble.gameObject);
                ThreeWayBlastBubble existingBubble = matchingBubble as ThreeWayBlastBubble;
                if (existingBubble == null)
                {
                    Debug.LogError("How did we get a matching bubble but it's not a ThreeWayBlastBubble?");
                    return;
                }
                existingBubble.BlastIndex = m_blastIndex;
                existingBubble.RotationDirection = m_rotationDirection;
				existingBubble.UpdateTheArt();
            }
            else
            {
                // Settings are applied after placement, and UpdateTheArt then rotates the art for
                // the new BlastIndex.
                SetCell(levelEditor.board, gridPosition, bubble);
                ThreeWayBlastBubble newest = bubble as ThreeWayBlastBubble;
                if (newest == null)
                {
                    Debug.LogError("How are we trying to put down something that is not a ThreeWayBlastBubble?");
                    return;
                }
                newest.BlastIndex = m_blastIndex;
                newest.RotationDirection = m_rotationDirection;
				newest.UpdateTheArt();
            }
        }
    }
}
