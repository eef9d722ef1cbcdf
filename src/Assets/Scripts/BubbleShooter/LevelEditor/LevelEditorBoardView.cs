using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
	// The board part of the level editor: follows the mouse over the board and, while the selection tool is on,
	// drags the selection box (left mouse button) and copies (Ctrl+C), cuts (Ctrl+X) and pastes at the mouse (Ctrl+V).
	public class LevelEditorBoardView : BaseView<ILevelEditorBoardViewModel>
	{
		[SerializeField] private SelectionBoxView m_selectionBoxView;

		private void Update()
		{
			Vector3 mouseWorldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			ViewModel.CurrentMouseWorldPosition = mouseWorldPosition;

			if (!ViewModel.SelectionToolActive)
				return;

			if (Input.GetMouseButtonDown(0))
			{
				ViewModel.SelectionStartWorldPosition = mouseWorldPosition;
				ViewModel.SelectionLastWorldPosition = mouseWorldPosition;
			}
			else if (Input.GetMouseButton(0))
			{
				ViewModel.SelectionLastWorldPosition = mouseWorldPosition;
			}

			if (!InputHelper.Ctrl)
				return;

			if (Input.GetKeyDown(KeyCode.C))
				ViewModel.CopySelection();
			else if (Input.GetKeyDown(KeyCode.X))
				ViewModel.CutSelection();
			else if (Input.GetKeyDown(KeyCode.V))
				ViewModel.PasteSelection();
		}

		protected override void RefreshView()
		{
			// pass the view model on to the selection box
			m_selectionBoxView.ViewModel = this.ViewModel;
		}

		protected override void RefreshProperty(string key)
		{
		}
	}
}
