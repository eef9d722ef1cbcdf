// Paints one bubble of bubbleType (from the editor's bubble database) into a cell, replacing the bubble on its layer.
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor {

	public class BubblePaintable : BasePaintable {

		public int bubbleType;


		public override void OnClick (LevelEditor levelEditor, VectorHex gridPosition) {
			var bubble = GetBubble (levelEditor);
			if (bubble == null) {
				Debug.LogError ("Unable to get bubble type " + bubbleType);
				return;
			}
			SetCell (levelEditor.board, gridPosition, bubble);
		}


		/// <summary>
		/// A new bubble of bubbleType, not yet on the board.
		/// </summary>
		protected IBubble GetBubble (LevelEditor levelEditor) {
			var instance = PoolManager.GetInstance (levelEditor.bubbleDatabase.GetBubblePrefab (bubbleType));
			if (instance == null) {
				return null;
			}
			var bubble = instance.GetComponent<IBubble> ();
			bubble.board = levelEditor.board;
			bubble.bubbleType = bubbleType;
			return bubble;
		}


		protected virtual void SetCell (IBoard board, VectorHex gridPosition, IBubble bubble) {
			var existingBubble = board.GetCell (gridPosition, bubble.layer);
			if (existingBubble != null && existingBubble != bubble) {
				board.RemoveCell (gridPosition, bubble.layer);
				GameObject.Destroy (existingBubble.gameObject);
			}
			board.SetCell (gridPosition, bubble, bubble.layer);
		}
	}
}
