/*
 * Draws the selection tool's feedback on the board. While the user drags, a LineRenderer outlines
 * the rectangle between the start and last world positions. Once the mouse is released, a ghost
 * board built from the clipboard bubbles follows the mouse. The ghost's bubbles are built once and
 * then reused, being rebuilt only when the Clipboard property changes. Every other refresh only
 * moves the ghost and recreates its eraser indicators. If the tool is off, the clipboard is empty
 * or a mouse button is held, the outline or ghost is removed.
 */
using System.Collections.Generic;
using System.Linq;
using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
	public class SelectionBoxView : BaseView<ILevelEditorBoardViewModel>
	{
		/// <summary>
		/// Shared depth for the outline corners, the ghost board and every eraser indicator.
		/// </summary>
		[SerializeField] private float zPosition = -5f;
		[SerializeField] private Board mGhostBoardPrefab;
		/// <summary>
		/// Added to the mouse world position so the ghost sits up and to the left of the cursor.
		/// </summary>
		[SerializeField] private Vector2 ghostOffset = new Vector2(-0.15f, 0.25f);

		[SerializeField] private GameObject m_willEraseIndicatorPrefab;

		/// <summary>
		/// Null means no ghost exists. UpdateGhost creates it lazily and DestroyGhost clears it.
		/// </summary>
		private IBoard mGhostBoard;

		private LineRenderer mLineRenderer;

		private void Awake()
		{
			mLineRenderer = GetComponentInChildren<LineRenderer>();
			mLineRenderer.useWorldSpace = true;
			// The fifth point repeats the first corner to close the outline.
			mLineRenderer.positionCount = 5;

			ClearRect();
		}

		private void Update()
		{
			// The ghost is hidden while the button is held, so the release is when it must
			// reappear.
			if (Input.GetMouseButtonUp(0))
			{
				RefreshView();
			}
		}
		
		private void ClearRect()
		{
			if (mLineRenderer == null)
				return;
			mLineRenderer.enabled = false;
		}

		private void UpdateRect()
		{
			if (!ViewModel.SelectionToolActive || 
				!ViewModel.SelectionStartWorldPosition.HasValue || !ViewModel.SelectionLastWorldPosition.HasValue)
			{
				ClearRect();
				return;
			}

			var startPosition = ViewModel.SelectionStartWorldPosition.Value;
			var lastPosition = ViewModel.SelectionLastWorldPosition.Value;

			// Min/max make the corners independent of drag direction: start (2,1) and last (0,3)
			// give topLeft (0,3) and bottomRight (2,1).
			var topLeft = new Vector3(Mathf.Min(startPosition.x, lastPosition.x), Mathf.Max(startPosition.y, lastPosition.y));
			var topRight = new Vector3(Mathf.Max(startPosition.x, lastPosition.x), Mathf.Max(startPosition.y, lastPosition.y));
			var bottomLeft = new Vector3(Mathf.Min(startPosition.x, lastPosition.x), Mathf.Min(startPosition.y, lastPosition.y));
			var bottomRight = new Vector3(Mathf.Max(startPosition.x, lastPosition.x), Mathf.Min(startPosition.y, lastPosition.y));

			topLeft.z = topRight.z = bottomLeft.z = bottomRight.z = zPosition;

			mLineRenderer.enabled = true;
			mLineRenderer.SetPosition(0, topLeft);
			mLineRenderer.SetPosition(1, topRight);
			mLineRenderer.SetPosition(2, bottomRight);
			mLineRenderer.SetPosition(3, bottomLeft);
			mLineRenderer.SetPosition(4, topLeft);
		}

		protected override void RefreshView()
		{
			UpdateRect();
			UpdateGhost();
		}

		protected override void RefreshProperty(string key)
		{
			switch (key)
			{
				// A new clipboard needs new bubbles, and UpdateGhost only builds bubbles when no
				// ghost exists, so the old one is destroyed first.
				case nameof(ViewModel.Clipboard):
					DestroyGhost();
					UpdateGhost();
					break;
				default:
					RefreshView();
					break;
			}
		}

		private void UpdateGhost()
		{
			// The ghost shows only when no left button is held, the tool is active and the
			// clipboard has selection positions.
			if (!Input.GetMouseButton(0) && ViewModel.SelectionToolActive
				&& ViewModel.Clipboard.SelectionPositions != null && ViewModel.Clipboard.SelectionPositions.Length > 0)
				UpdateGhost(ViewModel.Clipboard);
			else
				DestroyGhost();
		}
		
		private void UpdateGhost(LevelEditorSelection clipboard)
		{
			if (clipboard.SelectionPositions == null || clipboard.SelectionPositions.Length <= 0)
			{
				DestroyGhost();
				return;
			}

			// Bubbles are placed only when creating the ghost; later calls reuse them and just
			// move the board.
			if (mGhostBoard == null)
			{
				var instance = Instantiate(mGhostBoardPrefab);
				mGhostBoard = instance as IBoard;
				foreach (var bubbleData in clipboard.BubbleData)
				{
					// Each bubble's cell comes from the col and row stored in its saved data,
					// converted to hex coordinates.
					var col = (int)bubbleData.bubbleData["col"];
					var row = (int)bubbleData.bubbleData["row"];
					var cellHex = VectorHex.FromColumnRowCoordinates(col, row);
					var position = VectorHex.Zero + cellHex;
					int type = bubbleData.bubbleType;
					var prefab = ViewModel.LevelEditor.bubbleDatabase.GetBubblePrefab(type);
					// Bubble objects come from the pool, keyed by the prefab for the bubble's
					// type.
					var goInstance = PoolManager.GetInstance(prefab);
					var newBubble = goInstance.GetComponent<IBubble>();
					newBubble.Position = position;
					newBubble.board = mGhostBoard;
					newBubble.bubbleType = type;
					newBubble.Load(bubbleData.bubbleData);
					// The cell is registered on the layer reported by the bubble itself after
					// Load.
					mGhostBoard.SetCell(position, newBubble, newBubble.layer);
				}
			}

			// Runs on every refresh, so indicators are rebuilt whenever the ghost moves or any
			// property changes.
			UpdateEraseIndicators(clipboard);

			var mouseWorldPoint = ViewModel.CurrentMouseWorldPosition + (Vector3)ghostOffset; // offset the ghost a bit up and to the left
			mouseWorldPoint.z = this.zPosition;
			mGhostBoard.Transform.position = mouseWorldPoint;
		}

		private void UpdateEraseIndicators(LevelEditorSelection clipboard)
		{
			if (mGhostBoard == null)
			{
				if (clipboard.SelectionPositions != null && clipboard.SelectionPositions.Length > 0)
					LogIt.Error(this, "Cannot update eraser indicators without an already existing GhostBoard.");
				return;
			}

			// The previous container is found by name and destroyed, so indicators don't pile up
			// across refreshes.
			var currentIndicatorContainer = mGhostBoard.Transform.Find("EraserIndicators");
			if (currentIndicatorContainer != null)
			{
				Destroy(currentIndicatorContainer.gameObject);
			}

			// With negative space off, only the removal above happens and no indicators remain.
			if (!ViewModel.PasteNegativeSpace)
				return;

			GameObject indicatorContainer = new GameObject("EraserIndicators");
			indicatorContainer.transform.SetParent(mGhostBoard.Transform);
			indicatorContainer.transform.localPosition = Vector3.zero;
			indicatorContainer.transform.localScale = Vector3.one;

			// Collects the cells holding clipboard bubbles, using the same col/row decoding as the
			// ghost build.
			HashSet<VectorHex> occupiedBubblePositions = new HashSet<VectorHex>();
			foreach (var bubbleData in clipboard.BubbleData)
			{
				var col = (int)bubbleData.bubbleData["col"];
				var row = (int)bubbleData.bubbleData["row"];
				var cellHex = VectorHex.FromColumnRowCoordinates(col, row);
				occupiedBubblePositions.Add(cellHex);
			}

			// Each selection cell without a clipboard bubble gets one indicator. For example,
			// three selected cells with two bubbles produce one indicator.
			foreach (var pos in clipboard.SelectionPositions)
			{
				if (occupiedBubblePositions.Contains(pos))
					continue;

				GameObject eraserIndicator = Instantiate(m_willEraseIndicatorPrefab, indicatorContainer.transform);
				// Positions come from the ghost board, and the container is its child, so the
				// indicators move with it.
				Vector3 worldPosition = mGhostBoard.GetWorldPosition(pos);
				worldPosition.z = zPosition;
				eraserIndicator.transform.position = worldPosition;
			}
		}

		private void DestroyGhost()
		{
			if (mGhostBoard != null)
				Destroy(mGhostBoard.Transform.gameObject);
			// Reset even when already null so that the next UpdateGhost rebuilds from the current
			// clipboard.
			mGhostBoard = null;
		}
	}
}
