/*
 * Root level-editor view that hands its own view model to the tools panel and board child views on
 * refresh, and polls the keyboard each frame so Ctrl+Z calls Undo and Ctrl+Shift+Z calls Redo.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Windowing;

namespace QuameVio.BubbleShooter.LevelEditor
{
	public class LevelEditorView : BaseView<LevelEditorViewModel>
	{
		[SerializeField] private RightToolsPanelView m_rightToolsPanelView;
		[SerializeField] private LevelEditorBoardView m_boardView;

		private void Update()
		{
			CheckForUndoRedoKeyboardInput();
		}

		private void CheckForUndoRedoKeyboardInput()
		{
			if (!Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl))
				return;

			if (!Input.GetKeyDown(KeyCode.Z))
				return;

			// Either Shift turns the undo chord into redo; Z must go down this frame while Ctrl is
			// held.
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
				ViewModel.Redo();
			else
				ViewModel.Undo();
		}

		protected override void RefreshView()
		{
			// pass the view model to all our child view models
			m_rightToolsPanelView.ViewModel = this.ViewModel;
			m_boardView.ViewModel = this.ViewModel;
		}

		protected override void RefreshProperty(string key)
		{
		}
	}
}
