/*
 * Paint tool that turns cells into randomizable complement bubbles using the method held in
 * randomComplementMethod. Init gives it the shared ColorRandomizer, which must happen before
 * OnClick, since both branches read its randomType. OnClick follows the same path as the plain
 * random paint but sets isRandomComplement to true.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor {
	public class RandomComplementBubblePaintable : BubblePaintable {

		/// <summary>
		/// Copied onto every bubble this paint creates or changes.
		/// </summary>
		public RandomComplementMethod randomComplementMethod;
		public ColorRandomizer colorRandomizer;


		public void Init (ColorRandomizer colorRandomizer) {
			this.colorRandomizer = colorRandomizer;
		}


		private void OnDestroy () {
			if (colorRandomizer != null) {
			}
		}


		public override void OnClick (LevelEditor levelEditor, VectorHex gridPosition) {
			var cells = levelEditor.board.GetCells (gridPosition);
			// An empty or null cell list gets a new bubble; otherwise existing cells are changed
			// or replaced.
			if (cells == null || cells.Count == 0) {
				var coloredBubble = GetBubble (levelEditor) as ColoredBubble;
				if (coloredBubble == null) {
					LogIt.Error (this, "null coloredBubble. Cannot add to the board.");
					return;
				}
				coloredBubble.isRandomizable = true;
				coloredBubble.colorRandomizer = colorRandomizer;
				coloredBubble.randomType = colorRandomizer.randomType;
				coloredBubble.isRandomComplement = true;
				coloredBubble.randomComplementMethod = randomComplementMethod;
				coloredBubble.Normalize ();
				SetCell (levelEditor.board, gridPosition, coloredBubble);
			} else {
				foreach (var cell in cells) {
					var bubble = cell as ColoredBubble;
					// Same rule as the random paint: exactly ColoredBubble or a layer bubble is
					// kept, anything else is replaced with a new bubble.
					if (bubble != null && !bubble.GetType ().Equals (typeof(ColoredBubble)) && !bubble.isLayer) {
						bubble = null;
					}
					if (bubble == null) {
						bubble = GetBubble (levelEditor) as ColoredBubble;
					}
					if (bubble == null) {
						LogIt.Error (this, "null coloredBubble. Cannot randomize or add to the board.");
						continue;
					}
					bubble.isRandomizable = true;
					bubble.colorRandomizer = colorRandomizer;
					bubble.randomType = colorRandomizer.randomType;
					bubble.isRandomComplement = true;
					bubble.randomComplementMethod = randomComplementMethod;
					bubble.Normalize ();
					// Only a newly made bubble is stored; a reused one is already on the board.
					if (cell != bubble) {
						SetCell (levelEditor.board, gridPosition, bubble);
					}
				}
			}
		}
	}
}
