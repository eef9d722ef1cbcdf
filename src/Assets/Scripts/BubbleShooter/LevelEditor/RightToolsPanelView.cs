/*
 * Tool panel view that wires the selection, rotate, flip and negative-space controls to the panel
 * view model and mirrors that model's state back onto them. RefreshView keeps exactly one view
 * model bound: when the assigned model changes, the old one's listeners are removed before the new
 * one's are added. It then recolours the selection button and enables the four transform buttons
 * only while the selection tool is active. Update adds keyboard shortcuts for the same actions.
 */
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter.LevelEditor
{
	public class RightToolsPanelView : BaseView<IRightToolsPanelViewModel>
	{
		[SerializeField] private Button mSelectionToolButton;
		[SerializeField] private Button mRotateClockwiseButton;
		[SerializeField] private Button mRotateCounterClockwiseButton;
		[SerializeField] private Button mHorizontalFlipButton;
		[SerializeField] private Button mVerticalFlipButton;
		[SerializeField] private Toggle mNegSpaceToggle;

		[SerializeField] private ColorBlock mNormalColorBlock;
		[SerializeField] private ColorBlock mHighlightedColorBlock;

		private IRightToolsPanelViewModel _mCachedViewModel;

		/// <summary>
		/// Passes method groups of vm so that Unbind, given the same vm, builds equal delegates and
		/// RemoveListener finds them.
		/// </summary>
		private void Bind(IRightToolsPanelViewModel vm)
		{
			mSelectionToolButton.onClick.AddListener(vm.ToggleSelectionTool);
			mRotateClockwiseButton.onClick.AddListener(vm.RotateSelectionClockwise);
			mRotateCounterClockwiseButton.onClick.AddListener(vm.RotateSelectionCounterClockwise);
			mHorizontalFlipButton.onClick.AddListener(vm.FlipSelectionHorizontally);
			mVerticalFlipButton.onClick.AddListener(vm.FlipSelectionVertically);
			mNegSpaceToggle.onValueChanged.AddListener(vm.SetPasteNegativeSpace);
		}

		private void Unbind(IRightToolsPanelViewModel vm)
		{
			mSelectionToolButton.onClick.RemoveListener(vm.ToggleSelectionTool);
			mRotateClockwiseButton.onClick.RemoveListener(vm.RotateSelectionClockwise);
			mRotateCounterClockwiseButton.onClick.RemoveListener(vm.RotateSelectionCounterClockwise);
			mHorizontalFlipButton.onClick.RemoveListener(vm.FlipSelectionHorizontally);
			mVerticalFlipButton.onClick.RemoveListener(vm.FlipSelectionVertically);
			mNegSpaceToggle.onValueChanged.RemoveListener(vm.SetPasteNegativeSpace);
		}

		protected override void RefreshView()
		{
			// Without this guard, every refresh would add another set of listeners, and one click
			// would invoke the action several times.
			if (_mCachedViewModel != ViewModel)
			{
				if (_mCachedViewModel != null)
					Unbind(_mCachedViewModel);

				_mCachedViewModel = ViewModel;

				if (_mCachedViewModel != null)
					Bind(_mCachedViewModel);
			}
			
			mSelectionToolButton.colors = ViewModel.SelectionToolActive ? mHighlightedColorBlock : mNormalColorBlock;
			// In Unity, assigning a different isOn raises onValueChanged, so this can call
			// SetPasteNegativeSpace with the value the model already holds.
			mNegSpaceToggle.isOn = ViewModel.PasteNegativeSpace;

			mRotateClockwiseButton.interactable = ViewModel.SelectionToolActive;
			mRotateCounterClockwiseButton.interactable = ViewModel.SelectionToolActive;
			mHorizontalFlipButton.interactable = ViewModel.SelectionToolActive;
			mVerticalFlipButton.interactable = ViewModel.SelectionToolActive;
		}

		protected override void RefreshProperty(string key)
		{
			// Any property change redraws the whole panel, since it has only a few controls.
			RefreshView();
		}

		/// <summary>
		/// These shortcuts call the view model directly and are not limited by the buttons'
		/// interactable state. With Shift, A rotates counter-clockwise and D flips vertically.
		/// Without it, A rotates clockwise and D flips horizontally.
		/// </summary>
		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.L))
				ViewModel.ToggleSelectionTool();

			if (Input.GetKeyDown(KeyCode.A))
			{
				if (InputHelper.Shift)
					ViewModel.RotateSelectionCounterClockwise();
				else
					ViewModel.RotateSelectionClockwise();
			}

			if (Input.GetKeyDown(KeyCode.D))
			{
				if (InputHelper.Shift)
					ViewModel.FlipSelectionVertically();
				else
					ViewModel.FlipSelectionHorizontally();
			}
		}
	}
}
