/*
 * Level editor brush for ghost bubbles, with an inspector option to start them invisible. Clicking
 * a cell that already holds a bubble of the same type on that layer only updates its invisibility.
 * Otherwise the ghost is placed only over a colored bubble on layer 0. In every case where it is
 * not placed, the fetched bubble is destroyed.
 */
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
	public class GhostBubblePaintable : BubblePaintable
	{
		[SerializeField]
		private bool m_startInvisible = false;

		public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
		{
			IBubble readyBubble = GetBubble(levelEditor);

			IBubble coloredBubbleOnBoard = levelEditor.board.GetCell(gridPosition, readyBubble.layer);

			// A type match makes the fetched bubble a duplicate, so it is destroyed and the
			// existing one is edited instead.
			if (coloredBubbleOnBoard != null && coloredBubbleOnBoard.bubbleType == readyBubble.bubbleType)
			{
				GameObject.Destroy(readyBubble.gameObject);
				GhostBubble existingGhostBubble = coloredBubbleOnBoard as GhostBubble;
				if (existingGhostBubble == null)
				{
					Debug.LogError("How did we get a matching bubble but it's not a PrimeExplodeBubble?");
					return;
				}
				existingGhostBubble.IsInvisible = m_startInvisible;
			}
			else if (levelEditor.board.GetCell(gridPosition, 0) is ColoredBubble)
			{
				readyBubble.Position = gridPosition;
				SetCell(levelEditor.board, gridPosition, readyBubble);
				GhostBubble ghostBubble = readyBubble as GhostBubble;
				if (ghostBubble == null)
				{
					Debug.LogError("How are we trying to put down something that is not a PrimeExplodeBubble?");
				}
				else
				{
					ghostBubble.IsInvisible = m_startInvisible;
				}
			}
			else
			{
				LogIt.Warn(this, "Cannot place a Ghost bubble on a non basic colored bubble. It only goes on basic colored bubbles.");
				GameObject.Destroy(readyBubble.gameObject);
			}
		}

		protected override void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble)
		{
			// Clears layer 1 of the cell before placing the bubble on its own layer.
			IBubble coloredBubbleOnBoard = board.GetCell(gridPosition, 1);
			if (coloredBubbleOnBoard != null)
			{
				board.RemoveCell(gridPosition, 1);
				GameObject.Destroy(coloredBubbleOnBoard.gameObject);
			}

			bubble.Position = gridPosition;
			board.SetCell(gridPosition, bubble, bubble.layer);
		}
	}
}
