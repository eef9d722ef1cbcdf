/*
 * Backs the level editor's selection tool. A rectangle dragged in world space picks hex cells on
 * the board, and those cells can be copied, cut, transformed and pasted at the mouse.
 * CopySelection puts the bubbles under the rectangle into a clipboard, with coordinates moved
 * relative to the selection's smallest row and column. CutSelection and PasteSelection both depend
 * on the position set that CopySelection caches. Paste anchors the clipboard offsets at the board
 * cell under the mouse, clears the target cells, then spawns pooled bubbles from the clipboard
 * data. A cut that removes cells, and every paste that gets past its guard, ends with an undo
 * snapshot when the editor supports undo.
 */
using System.Collections.Generic;
using System.Linq;
using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
	// this is the root view model for the whole level editor
	// it provides property and method calls for others in the level editor view
	public class LevelEditorViewModel : BaseViewModel, IRightToolsPanelViewModel, ILevelEditorBoardViewModel
	{
		#region Public Properties
		public ILevelEditor LevelEditor { get; private set; }

		private bool _mSelectionToolActive = false;
		public bool SelectionToolActive
		{
			get { return _mSelectionToolActive; }
			set { SetProperty(ref _mSelectionToolActive, value); }
		}

		/// <summary>
		/// Null while no rectangle has been dragged; copy, cut and paste all return early unless
		/// both corners are set.
		/// </summary>
		private Vector2? _mSelectionStartWorldPosition = null;
		public Vector2? SelectionStartWorldPosition
		{
			get { return _mSelectionStartWorldPosition; }
			set { SetProperty(ref _mSelectionStartWorldPosition, value); }
		}
		private Vector2? _mSelectionLastWorldPosition = null;
		public Vector2? SelectionLastWorldPosition
		{
			get { return _mSelectionLastWorldPosition; }
			set { SetProperty(ref _mSelectionLastWorldPosition, value); }
		}
		private Vector3 _mCurrentMouseWorldPosition;
		public Vector3 CurrentMouseWorldPosition
		{
			get { return _mCurrentMouseWorldPosition; }
			set { SetProperty(ref _mCurrentMouseWorldPosition, value); }
		}

		public bool PasteNegativeSpace
		{
			get
			{
				// Read from PlayerPrefs on every access, so the setting persists across sessions;
				// with no stored value it defaults to on.
				return PlayerPrefs.GetInt(PasteNegativeSpaceKey, 1) != 0;
			}
		}
		private const string PasteNegativeSpaceKey = "EditorNegSpacePaste";

		private LevelEditorSelection _mClipboard;
		public LevelEditorSelection Clipboard
		{
			// Returns a new selection built from the stored one rather than the field itself;
			// paste reads the clipboard through here too.
			get { return new LevelEditorSelection(_mClipboard); } 
		}
		#endregion

		#region Constructor(s)
		public LevelEditorViewModel(ILevelEditor levelEditor)
		{
			this.LevelEditor = levelEditor;
		}
		#endregion
		
		#region Click Events
		public void CopySelection()
		{
			if (!SelectionStartWorldPosition.HasValue || !SelectionLastWorldPosition.HasValue)
				return;

			// cache the selected position so we aren't recalculating per bubble
			cachedSelectionPositions.Clear();

			// Scans only the occupied row range across every column, converting each cell position
			// to world space through the bubble container so it can be compared with the
			// world-space rectangle.
			for (int row = LevelEditor.board.firstOccupiedRow;
				row <= LevelEditor.board.lastOccupiedRow; row++)
			{
				for (int col = 0; col < LevelEditor.board.colCount; col++)
				{
					var boardPosition = VectorHex.FromColumnRowCoordinates(col, row);
					var localPosition = LevelEditor.board.GetLocalPosition(boardPosition);
					var worldPosition = (Vector2)LevelEditor.board.bubbleContainer.TransformPoint(localPosition);
					if (IsInsideSelection(worldPosition))
						cachedSelectionPositions.Add(boardPosition);
				}
			}

			// When nothing falls inside the rectangle, the previous clipboard is kept unchanged.
			if (cachedSelectionPositions.Count <= 0)
				return;

			var allCells = LevelEditor.board.cells;
			var validCells = new List<IBubble>();
			for (int i = 0; i < allCells.Length; i++)
			{
				if (allCells[i] == null)
					LogIt.Warn(this, "Unexpected null bubble[" + i + "]");
				else if (cachedSelectionPositions.Contains(allCells[i].Position))
					validCells.Add(allCells[i]);
			}

			// The clipboard keeps every selected position, empty or not, while bubble data holds
			// only the occupied ones; paste relies on that split when clearing negative space.
			_mClipboard = new LevelEditorSelection(cachedSelectionPositions.ToArray(), new BubbleTypeBubbleDataPair[validCells.Count]);
			for (int i = 0; i < validCells.Count; i++)
			{
				_mClipboard.BubbleData[i] = BubbleTypeBubbleDataPair.FromBubble(validCells[i]);
			}
			int? highestRow = default(int?);
			int? rightestColumn = default(int?);
			// Despite their names, both trackers keep the smallest row and the smallest column in
			// the selection, which become the clipboard's origin.
			foreach (var position in _mClipboard.SelectionPositions)
			{
				if (!highestRow.HasValue || highestRow.Value > position.row)
					highestRow = position.row;
				if (!rightestColumn.HasValue || rightestColumn.Value > position.col)
					rightestColumn = position.col;
			}
			if (!rightestColumn.HasValue || !highestRow.HasValue)
			{
				LogIt.Error(this, "Could not have been missing row or column coordinates.");
				return;
			}
			// center the copy to the lower left if it's not a valid row (copy anchors are defined as hex offsets from the lower left)
			var xOffset = VectorHex.Zero;
			// For a positive row, an odd minimum is moved to the even row below and the lost row
			// is made up with an UpRight step, e.g. minimum row 3 becomes 2; minimum row 0 or 4 is
			// left as is.
			if (highestRow.Value > 0 && (highestRow.Value % 2 == 1))
			{
				highestRow = highestRow.GetValueOrDefault() - 1;
				xOffset = VectorHex.UpRight;
			}
			VectorHex normalizeOffset = VectorHex.FromColumnRowCoordinates(-rightestColumn.Value, -highestRow.Value);
			// The same offset is applied to both the serialized col/row entries and the selection
			// positions, so the two stay aligned for paste.
			foreach (var bubbleData in _mClipboard.BubbleData)
			{
				var col = (int)bubbleData.bubbleData["col"];
				var row = (int)bubbleData.bubbleData["row"];
				var vHex = VectorHex.FromColumnRowCoordinates(col, row);
				var final = vHex + normalizeOffset + xOffset;
				bubbleData.bubbleData["row"] = final.row;
				bubbleData.bubbleData["col"] = final.col;
			}
			for (int i = 0; i < _mClipboard.SelectionPositions.Length; i++)
			{
				_mClipboard.SelectionPositions[i] += normalizeOffset + xOffset;
			}

			OnPropertyChanged(nameof(Clipboard));
		}

		/// <summary>
		/// Filled by CopySelection and read by CutSelection right after it calls CopySelection;
		/// cleared at the start of every copy that has a selection.
		/// </summary>
		private HashSet<VectorHex> cachedSelectionPositions = new HashSet<VectorHex>();
		private bool IsInsideSelection(Vector2 worldPosition)
		{
			if (!SelectionStartWorldPosition.HasValue || !SelectionLastWorldPosition.HasValue)
				return false;

			// Taking the min and max of the two corners makes the test independent of drag
			// direction, e.g. start (3,1) and last (1,4) give the box x 1..3, y 1..4; points on
			// the edges count as inside.
			var minPoint = new Vector2(Mathf.Min(SelectionStartWorldPosition.Value.x, SelectionLastWorldPosition.Value.x),
				Mathf.Min(SelectionStartWorldPosition.Value.y, SelectionLastWorldPosition.Value.y));
			var maxPoint = new Vector2(Mathf.Max(SelectionStartWorldPosition.Value.x, SelectionLastWorldPosition.Value.x),
				Mathf.Max(SelectionStartWorldPosition.Value.y, SelectionLastWorldPosition.Value.y));

			// simple case, simple intersection check; most expensive is getting selected tile world point
			return (minPoint.x <= worldPosition.x && worldPosition.x <= maxPoint.x &&
				minPoint.y <= worldPosition.y && worldPosition.y <= maxPoint.y);
		}

		public void CutSelection()
		{
			// Copies first because the removal below reuses the position set that CopySelection
			// caches; if the copy found nothing, that set is empty and nothing is removed.
			CopySelection();

			if (!SelectionStartWorldPosition.HasValue || !SelectionLastWorldPosition.HasValue)
				return;
			var allCells = LevelEditor.board.cells;
			// Copied into a new set so the loop doesn't iterate the shared cache directly.
			var destroyPositions = new HashSet<VectorHex>(cachedSelectionPositions);
			if (destroyPositions.Count <= 0)
				return;
			foreach (var pos in destroyPositions)
			{
				// Cells are fetched before RemoveCells so their game objects are still in hand to
				// be destroyed after the board entry is removed.
				var numCells = LevelEditor.board.GetCells(pos);
				LevelEditor.board.RemoveCells(pos);
				for (int i = numCells.Count - 1; i >= 0; i--)
				{
					UnityEngine.Object.Destroy(numCells[i].gameObject);
				}
			}

			if (LevelEditor is IUndo undoableLevelEditor)
				undoableLevelEditor.TakeSnapshot();
		}

		public void PasteSelection()
		{
			if (!SelectionStartWorldPosition.HasValue || !SelectionLastWorldPosition.HasValue || _mClipboard == null)
				return;

			// The paste anchor is the board cell under the mouse at call time, not the selection
			// rectangle.
			var mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			VectorHex pasteStartPosition;
			pasteStartPosition = LevelEditor.board.GetIndexFromWorldPoint(mousePosition);

			// With negative space on, every selected position is cleared, so empty cells in the
			// copy erase whatever lies under them; otherwise only cells that will receive a bubble
			// are cleared.
			if (PasteNegativeSpace)
			{
				foreach (var clipboardSelection in _mClipboard.SelectionPositions)
				{
					VectorHex removePosition = pasteStartPosition + clipboardSelection;
					var removeCells = LevelEditor.board.GetCells(removePosition);
					if (removeCells == null || removeCells.Count <= 0)
						continue;

					LevelEditor.board.RemoveCells(removePosition);
					foreach (var removeCell in removeCells)
					{
						UnityEngine.Object.Destroy(removeCell.gameObject);
					}
				}
			}
			else
			{
				var clipboard = Clipboard;
				foreach (var clipboardBubbleData in clipboard.BubbleData)
				{
					var col = (int)clipboardBubbleData.bubbleData["col"];
					var row = (int)clipboardBubbleData.bubbleData["row"];
					var cellHex = VectorHex.FromColumnRowCoordinates(col, row);
					var finalHex = pasteStartPosition + cellHex;
					if (!LevelEditor.board.IsValidGridPosition(finalHex))
						continue;

					var numCell = LevelEditor.board.GetCells(finalHex);
					if (numCell == null || numCell.Count <= 0)
						continue;
					LevelEditor.board.RemoveCells(finalHex);
					foreach (var removeCell in numCell)
					{
						UnityEngine.Object.Destroy(removeCell.gameObject);
					}
				}
			}
			// Placement runs after all clearing, so the cleared targets are free; positions
			// outside the grid are skipped.
			var pasteDataRef2 = Clipboard;
			foreach (var clipboardBubbleData in pasteDataRef2.BubbleData)
			{
				var col = (int)clipboardBubbleData.bubbleData["col"];
				var row = (int)clipboardBubbleData.bubbleData["row"];
				var cellHex = VectorHex.FromColumnRowCoordinates(col, row);
				var finalHex = pasteStartPosition + cellHex;
				if (!LevelEditor.board.IsValidGridPosition(finalHex))
					continue;

				int type = clipboardBubbleData.bubbleType;
				var prefab = LevelEditor.bubbleDatabase.GetBubblePrefab(type);
				// Each bubble comes from the pool for its type's prefab and is restored from its
				// saved data before being registered on the board at its own layer.
				var instance = PoolManager.GetInstance(prefab);
				var newBubble = instance.GetComponent<IBubble>();
				newBubble.Position = finalHex;
				newBubble.board = LevelEditor.board;
				newBubble.bubbleType = type;
				newBubble.Load(clipboardBubbleData.bubbleData);
				LevelEditor.board.SetCell(finalHex, newBubble, newBubble.layer);
			}

			// take a snapshot for undo
			if (LevelEditor is IUndo undoableLevelEditor)
				undoableLevelEditor.TakeSnapshot();

			OnPropertyChanged(nameof(Clipboard));
		}

		public void ToggleSelectionTool()
		{
			SelectionToolActive = !SelectionToolActive;
		}

		/// <summary>
		/// Stores 1 or 0 in PlayerPrefs and raises a change for PasteNegativeSpace by hand, since
		/// that property has no backing field for SetProperty.
		/// </summary>
		public void SetPasteNegativeSpace(bool shouldPasteNegativeSpace)
		{
			PlayerPrefs.SetInt(PasteNegativeSpaceKey, shouldPasteNegativeSpace ? 1 : 0);
			OnPropertyChanged(nameof(PasteNegativeSpace));
		}

		/// <summary>
		/// Rotations and flips work only while the selection tool is active and something has been
		/// copied; each replaces the clipboard with the transformed selection.
		/// </summary>
		public void RotateSelectionClockwise()
		{
			if (!SelectionToolActive || _mClipboard == null)
				return;

			_mClipboard = _mClipboard.RotateClockwise();
			OnPropertyChanged(nameof(Clipboard));
		}

		public void RotateSelectionCounterClockwise()
		{
			if (!SelectionToolActive || _mClipboard == null)
				return;

			_mClipboard = _mClipboard.RotateCounterClockwise();
			OnPropertyChanged(nameof(Clipboard));
		}

		public void FlipSelectionVertically()
		{
			if (!SelectionToolActive || _mClipboard == null)
				return;

			_mClipboard = _mClipboard.FlipVertically();
			OnPropertyChanged(nameof(Clipboard));
		}

		public void FlipSelectionHorizontally()
		{
			if (!SelectionToolActive || _mClipboard == null)
				return;

			_mClipboard = _mClipboard.FlipHorizontally();
			OnPropertyChanged(nameof(Clipboard));
		}

		/// <summary>
		/// Undo and redo do nothing when the editor does not implement IUndo.
		/// </summary>
		public void Undo()
		{
			if (LevelEditor is IUndo undoableLevelEditor)
				undoableLevelEditor.Undo();
		}

		public void Redo()
		{
			if (LevelEditor is IUndo undoableLevelEditor)
				undoableLevelEditor.Redo();
		}
		#endregion

	}
}
