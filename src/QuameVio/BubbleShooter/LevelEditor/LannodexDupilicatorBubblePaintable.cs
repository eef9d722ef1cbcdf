/*
 * Paints a bubble into a board cell for the level editor: any bubbles already on layer 1 or layer
 * 0 there are removed and their game objects destroyed, then the new bubble is set on layer 1.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor {
	public class LannodexDuplicatorBubblePaintable : BubblePaintable {
		protected override void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble) {
			IBubble cell = board.GetCell( gridPosition, 1 );
			if( cell != null )
			{
				board.RemoveCell( gridPosition, 1 );
				GameObject.Destroy( cell.gameObject );
			}
			cell = board.GetCell( gridPosition, 0 );
			if( cell != null )
			{
				board.RemoveCell( gridPosition, 0 );
				GameObject.Destroy( cell.gameObject );
			}
			Debug.Log( "Setting " + bubble.GetType() + " to layer " + bubble.layer );
			board.SetCell( gridPosition, bubble, 1 );
		}
	}
}
