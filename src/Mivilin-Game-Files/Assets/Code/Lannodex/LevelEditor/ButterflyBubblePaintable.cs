/*
 * A level-editor paint tool that lays a bubble over an existing colored bubble. OnClick first
 * checks that layer 0 at the clicked hex holds a ColoredBubble. It then creates the new bubble,
 * gives it this tool's color and passes it to SetCell. SetCell clears whatever sits on the new
 * bubble's own layer at that hex, destroying its object, and then inserts the new bubble there.
 */
using UnityEngine;
using System.Collections.Generic; // List and Dictionary
using QuameVio.BubbleShooter.LevelEditor;
using System;
using QuameVio.BubbleShooter;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public class ButterflyBubblePaintable : BubblePaintable
    {
        /// <summary>
        /// Set on each painted bubble, replacing the color GetBubble gave it.
        /// </summary>
        public BubbleColorMask color;

		public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
		{
			Debug.Log($"{nameof(ButterflyBubblePaintable)}.{nameof(OnClick)}({levelEditor}, {gridPosition}) is running.");

			// find the underlying color Bubble
            IBubble cell = levelEditor.board.GetCell(gridPosition, 0);
            // The cast gives null for an empty hex or any other bubble kind, so such clicks paint
            // nothing.
            ColoredBubble coloredBubble = cell as ColoredBubble;

            if (coloredBubble == null)
            {
                var now = DateTimeOffset.Now;
                Debug.Log($"{now.ToString("T")} {nameof(ButterflyBubblePaintable)} could not find a regular colored bubble to cover.");
                return;
            }

			// get bubble does not add us to the board.
            IBubble bubble = GetBubble(levelEditor);

			if (bubble == null)
		    {
			    Debug.LogError("Unable to get bubble type " + bubbleType);
			    return;
		    }

            // set our special color
            bubble.bubbleColorMask = color;

			// adds us to the board.
			SetCell(levelEditor.board, gridPosition, bubble);
		}

        protected override void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble)
		{
            Debug.Log($"{nameof(ButterflyBubblePaintable)} is going to try to paint on the level editor. Checking for bubble at layer {bubble.layer}");
            // The lookup uses the new bubble's layer, so only a bubble on that same layer is
            // replaced. The bubble on layer 0 stays unless the new bubble's layer is also 0.
            var existingBubble = board.GetCell(gridPosition, bubble.layer);
            Debug.Log($"{nameof(ButterflyBubblePaintable)} found existing bubble {existingBubble} at {gridPosition}");

            if (existingBubble != null)
            {
                Debug.Log("Removing existing from layer " + bubble.layer);
                board.RemoveCell(gridPosition, bubble.layer);
                Debug.Log("Destroying the old bubble art.");
                // The bubble is taken off the board before its object is destroyed, so the hex no
                // longer refers to it.
                UnityEngine.Object.Destroy(existingBubble.gameObject);
            }

            Debug.Log($"Setting {bubble.GetType()} to layer {bubble.layer}");
            board.SetCell(gridPosition, bubble, bubble.layer);
		}
    }
}
