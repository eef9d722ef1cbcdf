// An ink of the level editor: what happens to a grid cell when it is painted or hovered.
namespace QuameVio.BubbleShooter.LevelEditor {

	public interface IPaintable {

		bool isHovering { get; }

		bool clickOnly { get; }

		string iconKey { get; }

		void OnClick (LevelEditor levelEditor, VectorHex gridPosition);

		void OnHoverEnter (LevelEditor levelEditor, VectorHex gridPosition);

		void OnHoverStay (LevelEditor levelEditor, VectorHex gridPosition);

		void OnHoverExit (LevelEditor levelEditor);
	}
}
