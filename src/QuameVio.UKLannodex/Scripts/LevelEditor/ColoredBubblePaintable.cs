// Paints a plain bubble of one colour, or recolours the plain/layer coloured bubbles already in the cell.
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
	/// <summary>
	/// The ink's inherited bubbleType must name a ColoredBubble prefab, or GetBubble's result fails
	/// the cast and the click only logs an error.
	/// </summary>
	public class ColoredBubblePaintable : BubblePaintable
	{
		public BubbleColorMask color;

		public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
		{
			var cells = levelEditor.board.GetCells(gridPosition);
			// An empty cell gets a new bubble, which is coloured and then placed.
			if (cells == null || cells.Count == 0)
			{
				var coloredBubble = GetBubble(levelEditor) as ColoredBubble;
				if (coloredBubble == null)
				{
					LogIt.Error(this, "Cannot add bubble to the board. Received a null coloredBubble.");
					return;
				}
				Paint(coloredBubble);
				SetCell(levelEditor.board, gridPosition, coloredBubble);
				return;
			}

			foreach (var cell in cells)
			{
				var bubble = cell as ColoredBubble;
				// A ColoredBubble subclass is kept only when it is a layer. Otherwise a fresh
				// bubble is made and put in that place through SetCell, which destroys the old
				// one.
				if (bubble != null && !bubble.GetType().Equals(typeof(ColoredBubble)) && !bubble.isLayer)
					bubble = null;
				if (bubble == null)
					bubble = GetBubble(levelEditor) as ColoredBubble;
				if (bubble == null)
				{
					LogIt.Error(this, "null coloredBubble. Cannot colour it.");
					continue;
				}
				Paint(bubble);
				// Recoloured existing bubbles are already in the cell, so only a new bubble is
				// placed.
				if (cell != bubble)
					SetCell(levelEditor.board, gridPosition, bubble);
			}
		}

		private void Paint(ColoredBubble bubble)
		{
			// The random-colour fields are cleared before the mask is set, so a painted bubble
			// carries no randomizer.
			bubble.isRandomizable = false;
			bubble.colorRandomizer = null;
			bubble.isRandomComplement = false;
			bubble.bubbleColorMask = color;
		}
	}
}
