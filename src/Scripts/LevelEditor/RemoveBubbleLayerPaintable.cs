/*
 * Removes layers from a cell in two passes. The first pass swaps each layer bubble for a new
 * bubble loaded from the old one's save data, keeping its randomizer, and the second removes and
 * destroys every cell whose layer is above zero.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor {
	public class RemoveBubbleLayerPaintable : BubblePaintable {

		public override void OnClick (LevelEditor levelEditor, VectorHex gridPosition) {
			var cells = levelEditor.board.GetCells (gridPosition);
			foreach (var cell in cells) {
				ColoredBubble bubble = null;
				if (cell != null) {
					bubble = cell as ColoredBubble;
				}
				if (bubble != null && bubble.isLayer) {
					var saveData = bubble.GetSaveData ();
					var newColoredBubble = GetBubble (levelEditor) as ColoredBubble;
					if (newColoredBubble == null) {
						LogIt.Error (this, "Cannot add a null newColoredBubble to the board.");
						continue;
					}
					newColoredBubble.Load (saveData);
					// Only randomizable bubbles take the old bubble's randomizer before Normalize.
					if (newColoredBubble.isRandomizable) {
						newColoredBubble.colorRandomizer = bubble.colorRandomizer;
						newColoredBubble.Normalize ();
					}

					// The old bubble is taken off its layer and destroyed before the replacement
					// is stored at the same position.
					levelEditor.board.RemoveCell (gridPosition, bubble.layer);
					GameObject.Destroy (bubble.gameObject);
					SetCell (levelEditor.board, gridPosition, newColoredBubble);
				}
			}

			// Cells are fetched again so the second pass sees the bubbles placed by the first.
			cells = levelEditor.board.GetCells (gridPosition);
			foreach (var cell in cells) {
				if (cell.layer > 0) {
					levelEditor.board.RemoveCell (cell.col, cell.row, cell.layer);
					GameObject.Destroy (cell.gameObject);
				}
			}
		}
	}
}
