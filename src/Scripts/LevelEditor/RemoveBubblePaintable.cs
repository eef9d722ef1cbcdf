/*
 * Clears every cell at the clicked position, fetching the cells before RemoveCells so their game
 * objects can still be destroyed afterwards.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor {
	public class RemoveBubblePaintable : BasePaintable {
		

		public override void OnClick (LevelEditor levelEditor, VectorHex gridPosition) {
			var cells = levelEditor.board.GetCells (gridPosition);
			levelEditor.board.RemoveCells (gridPosition);
			foreach (var cell in cells) {
				GameObject.Destroy (cell.gameObject);
			}
		}
	}
}
