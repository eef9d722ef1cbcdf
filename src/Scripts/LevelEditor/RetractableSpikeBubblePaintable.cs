/*
 * Paint tool that turns the layer-0 bubble of a cell into a retractable spike bubble, or sets isOn
 * on one already there. Cells that are empty or not ColoredBubble are left alone.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor {
	public class RetractableSpikeBubblePaintable : BubblePaintable {

		public bool isOn = true;


		public override void OnClick (LevelEditor levelEditor, VectorHex gridPosition) {
			var cell = levelEditor.board.GetCell (gridPosition, 0);
			var bubble = cell as ColoredBubble;
			if (bubble == null) {
				return;
			}
			RetractableSpikeBubble retractableBubble;
			// Only a bubble whose type is exactly ColoredBubble is replaced; the new one copies
			// its color mask and, when randomizable, all its random settings before Normalize.
			if (object.ReferenceEquals (bubble.GetType (), typeof(ColoredBubble))) {
				retractableBubble = GetBubble (levelEditor) as RetractableSpikeBubble;
				if (retractableBubble == null) {
					LogIt.Error (this, "Cannot add a null spikeBubble to the board.");
					return;
				}
				retractableBubble.bubbleColorMask = bubble.bubbleColorMask;
				retractableBubble.isRandomizable = bubble.isRandomizable;
				retractableBubble.isOn = this.isOn;
				if (retractableBubble.isRandomizable) {
					retractableBubble.randomType = bubble.randomType;
					retractableBubble.colorRandomizer = bubble.colorRandomizer;
					retractableBubble.isRandomComplement = bubble.isRandomComplement;
					retractableBubble.randomComplementMethod = bubble.randomComplementMethod;
					retractableBubble.Normalize ();
				}
				SetCell (levelEditor.board, gridPosition, retractableBubble);
			} else {
				// Any other subclass is changed only when it already is a RetractableSpikeBubble,
				// and then only its isOn.
				retractableBubble = cell as RetractableSpikeBubble;
				if (retractableBubble != null) {
					retractableBubble.isOn = this.isOn;
				}
			}
		}
	}
}
