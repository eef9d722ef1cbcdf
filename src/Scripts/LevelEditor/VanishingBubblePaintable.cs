/*
 * Paint tool that turns the bubble of a cell into a vanishing bubble, or sets isOn on one already
 * there. It looks at layer 0 first and falls back to layer 1 when layer 0 is empty.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor {
	public class VanishingBubblePaintable : BubblePaintable {

		public bool isOn = true;


		public override void OnClick (LevelEditor levelEditor, VectorHex gridPosition) {
			var cell = levelEditor.board.GetCell (gridPosition, 0);
			if (cell == null) {
				cell = levelEditor.board.GetCell (gridPosition, 1);
			}
			var bubble = cell as ColoredBubble;
			if (bubble == null) {
				return;
			}
			VanishingBubble vanishingBubble;
			// A plain ColoredBubble is replaced, copying its color mask and, when randomizable,
			// its random settings.
			if (object.ReferenceEquals (bubble.GetType (), typeof(ColoredBubble))) {
				vanishingBubble = GetBubble (levelEditor) as VanishingBubble;
				if (vanishingBubble == null) {
					LogIt.Error (this, "Cannot add a null freshVanishingBubble to the board.");
					return;
				}
				vanishingBubble.bubbleColorMask = bubble.bubbleColorMask;
				vanishingBubble.isRandomizable = bubble.isRandomizable;
				vanishingBubble.isOn = this.isOn;
				if (vanishingBubble.isRandomizable) {
					vanishingBubble.randomType = bubble.randomType;
					vanishingBubble.colorRandomizer = bubble.colorRandomizer;
					vanishingBubble.isRandomComplement = bubble.isRandomComplement;
					vanishingBubble.randomComplementMethod = bubble.randomComplementMethod;
					vanishingBubble.Normalize ();
				}
				SetCell (levelEditor.board, gridPosition, vanishingBubble);
			} else {
				// When the found cell is another subclass, layer 1 is tried: if layer 0 holds a
				// different kind of bubble and layer 1 a vanishing bubble, the layer-1 bubble is
				// updated.
				vanishingBubble = cell as VanishingBubble;
				if (vanishingBubble == null) {
					vanishingBubble = levelEditor.board.GetCell (gridPosition, 1) as VanishingBubble;
				}
				if (vanishingBubble == null) {
					return;
				}
				// The bubble is removed from its layer and stored again with the new isOn value
				// instead of being changed in place.
				levelEditor.board.RemoveCell (gridPosition, vanishingBubble.layer);
				vanishingBubble.isOn = this.isOn;
				SetCell (levelEditor.board, gridPosition, vanishingBubble);
			}
		}
	}
}
