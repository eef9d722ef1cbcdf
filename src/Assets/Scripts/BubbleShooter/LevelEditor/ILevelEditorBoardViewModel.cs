using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
	// What the board views of the level editor (the board input and the selection box) read and call.
	public interface ILevelEditorBoardViewModel : IViewModel, System.ComponentModel.INotifyPropertyChanged
	{
		ILevelEditor LevelEditor { get; }

		bool SelectionToolActive { get; }

		Vector2? SelectionStartWorldPosition { get; set; }

		Vector2? SelectionLastWorldPosition { get; set; }

		Vector3 CurrentMouseWorldPosition { get; set; }

		bool PasteNegativeSpace { get; }

		LevelEditorSelection Clipboard { get; }

		void CopySelection();

		void CutSelection();

		void PasteSelection();
	}
}
