/*
 * Level-editor brush that paints a magic mirror only over a cell whose layer-0 occupant is a
 * colored bubble, and does nothing otherwise. Its SetCell override clears whatever sits in the
 * placed bubble's own layer, removing it from the board and destroying its object, before setting
 * the new bubble. A bubble in another layer, such as the colored bubble underneath, is left as it
 * is.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
	public class LannodexMagicMirrorPaintable : BubblePaintable
	{

		public override void OnClick( LevelEditor levelEditor, VectorHex gridPosition )
		{

			Debug.Log( "LannodexMagicMirrorPaintable.OnClick(" + levelEditor + ", " + gridPosition + ") is running." );

			// Get any matching bubble.
			IBubble bubbleOnGrid = levelEditor.board.GetCell( gridPosition, 0 );

			// The cast yields null both for an empty cell and for any non-colored bubble, and
			// either case returns before a bubble is created.
			ColoredBubble coloredBubble = bubbleOnGrid as ColoredBubble;

			if ( coloredBubble == null )
			{
				Debug.Log( System.DateTimeOffset.Now.ToString( "T" )+ " LannodexMagicMirrorPaintable could not find a regular colored bubble to cover." );
				return;
			}

			var bubble = GetBubble( levelEditor );

			if ( bubble == null )
			{
				Debug.LogError( "Unable to get bubble type " + bubbleType );
				return;
			}

			SetCell( levelEditor.board, gridPosition, bubble );

		}

		protected override void SetCell( IBoard board, VectorHex gridPosition, IBubble bubble )
		{

			Debug.Log( "LannodexMagicMirrorPaintable is going to try to paint on the level editor. Checking for bubble at layer " + bubble.layer );

			// Only the placed bubble's layer is checked, so repainting replaces an earlier bubble
			// in that layer rather than the one it covers.
			IBubble existing = board.GetCell( gridPosition, bubble.layer );

			Debug.Log( "LannodexMagicMirrorPaintable found existing bubble " + existing + " at " + gridPosition );

			if ( existing != null )
			{

				Debug.Log( "Removing existing from layer " + bubble.layer );
				// The board entry is cleared first and the old object destroyed next, so that
				// layer of the cell is empty when the new bubble is set.
				board.RemoveCell( gridPosition, bubble.layer );

				Debug.Log( "Destroying the old bubble art." );
				Object.Destroy( existing.gameObject );
			}

			Debug.Log( "Setting " + bubble.GetType() + " to layer " + bubble.layer );
			board.SetCell( gridPosition, bubble, bubble.layer );
		}

	}
}
