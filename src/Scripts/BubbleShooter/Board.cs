using System;
using System.Collections.Generic;
using QuameVio;
using QuameVio.Lannodex.Bubbles;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace QuameVio.BubbleShooter
{
	public class Board : BaseGrid<IBubble>, IBoard
	{
		[SerializeField]
		[FormerlySerializedAs("bubbleContainer")]
		private Transform m_bubbleContainer;
		public Transform bubbleContainer
		{
			get { return m_bubbleContainer; }
		}


		[SerializeField] private float m_cellRadius = 0.5f;

		[SerializeField]
		[FormerlySerializedAs("ceiling")]
		private Transform m_ceiling;
		public Transform ceiling
		{
			get { return m_ceiling; }
		}

		public Transform Transform {
			get { return transform; }
		}

		public event Action<IBubble> BubbleAddedEvent;
		public event Action<IBubble> BubbleRemovedEvent;
		public event Action<int, int> BoardSizeChanged;

		public BubbleColorMask levelBubbleColors {
			get;
			set;
		}

		public float cellRadius {
			get { return m_cellRadius; }
		}
		
		public float verticalDistanceBetweenBubbles {
			get {
				// Row pitch of the hex packing: sqrt(3 * r * r) = r * sqrt(3). With the default
				// radius 0.5 that is about 0.866.
				return Mathf.Sqrt (3 * (cellRadius * cellRadius));
			}
		}

		/// <summary>
		/// Default -1.2f. Smaller value means less space above the play area. Sometimes
		/// you push this up to make room for UI elements.
		/// </summary>
		public float topOfScreenOffset = -1.2f;

		public int maxRowsOnScreen = 10;

		public float maxY
		{
			get { 
				// Reads Camera.main on every call, so a camera tagged MainCamera must exist
				// whenever maxY, minY or GetScrollAmount is used.
				var topOfScreen = Camera.main.ScreenToWorldPoint (Vector3.up * Screen.height).y;
				return topOfScreen + topOfScreenOffset;
			}
		}

		public float minY
		{
			get {
				// With 10 rows and a radius of 0.5 this is maxY - 8.66.
				return maxY - maxRowsOnScreen * verticalDistanceBetweenBubbles;
			}
		}

		public virtual void Init()
		{
			// After Init, bubbleContainer falls back to this transform, so later position maths
			// never sees a missing container.
			if (!m_bubbleContainer)
			{
				m_bubbleContainer = transform;
			}
		}

		public override void SetCell (int col, int row, IBubble bubble, int layer = (int) BoardLayerType.BUBBLE)
		{
			VectorHex gridPosition = VectorHex.FromColumnRowCoordinates (col, row);
			// Invalid positions are logged and dropped. Nothing is stored and BubbleAddedEvent is
			// not raised.
			if (!IsValidGridPosition (gridPosition))
			{
				LogIt.Warn (gridPosition + " is not a valid grid position");
				return;
			}

			base.SetCell (col, row, bubble, layer);

			// Reparent our bubble
			bubble.gameObject.transform.parent = bubbleContainer;
			bubble.gameObject.transform.localPosition = GetLocalPosition(gridPosition);
			bubble.gameObject.transform.localRotation = Quaternion.identity;
			bubble.gameObject.layer = (int)LayerType.CS_BOARD;

			// Raised only after the bubble is reparented and placed, so listeners see its final
			// local position.
			if (BubbleAddedEvent != null)
			{
				BubbleAddedEvent (bubble);
			}
		}

		public override void RemoveCell (int col, int row, int layer = (int) BoardLayerType.BUBBLE)
		{
			// The bubble has to be fetched before base.RemoveCell, because afterwards the cell no
			// longer holds it.
			IBubble bubble = GetCell (col, row, layer);

			if (bubble == null)
			{
				LogIt.Error ("Board", "RemoveCell was asked to remove a bubble at col " + col + ", row " + row + " that does not exist on layer " + layer);
				return;
			}

			// The bubble is detached, not destroyed. The caller still owns its GameObject.
			base.RemoveCell (col, row, layer);

			// Unparent our bubble
			bubble.gameObject.transform.parent = null;

			if (BubbleRemovedEvent != null)
			{
				BubbleRemovedEvent (bubble);
			}
		}

		public override void Resize(int newColCount, int newRowCount)
		{
			base.Resize (newColCount, newRowCount);

			// Reposition our bubbles because they are now offset by 
			// the amount that our ceiling had to move.
			RepositionBubbles();

			if (BoardSizeChanged != null)
			{
				BoardSizeChanged (newColCount, newRowCount);
			}
		}

		public virtual VectorHex GetIndexFromLocalPoint(Vector2 localPosition) {

			// y row decision
			float height = Mathf.Sqrt (3 * (cellRadius * cellRadius));
			// smallRowSpace works out to 2r - (2r - height) = height, so j = floor(-y / (r * sqrt
			// 3)).
			float smallColSpace = 2 * cellRadius - height;
			float largeRowSpace = 2 * cellRadius;
			float smallRowSpace = 2 * cellRadius - smallColSpace;
			int j = Mathf.FloorToInt (-localPosition.y / smallRowSpace);

			// x col decision
			int i;
			// Odd rows sit r further right, so x is shifted back by r before bucketing. For a
			// negative odd j, j % 2 is -1 and also takes this branch.
			if (j % 2 == 0)
			{
				i = Mathf.FloorToInt (localPosition.x / largeRowSpace);
			}
			else
			{
				i = Mathf.FloorToInt ((localPosition.x - cellRadius) / largeRowSpace);
			}

			return VectorHex.FromColumnRowCoordinates(i, j);
		}

		public VectorHex GetIndexFromWorldPoint(Vector2 worldPosition) 
		{
			return GetIndexFromLocalPoint (worldPosition - (Vector2) bubbleContainer.position);
		}

		public bool GetNearestAvailableIndexFromLocalPoint (Vector2 localPosition, out VectorHex gridPosition)
		{
			// Get our coords into cell space
			gridPosition = GetIndexFromLocalPoint(localPosition);

			// If we're in an empty bucket, that's the bubble we want
			if (IsValidGridPosition (gridPosition) && GetCell (gridPosition) == null)
			{
				return true;
			}

			// Otherwise, we'll have to look thru our neighbors, and
			// find the closest one that is empty.
			var gridPositionNeighbors = new VectorHex[6];
			gridPosition.GetNeighborsNonAlloc (gridPositionNeighbors);

			VectorHex closestGridPosition = new VectorHex();
			float? closestSquareDistanceToNeighbor = null;
			for (int i = 0; i < gridPositionNeighbors.Length; ++i)
			{
				VectorHex gridPositionNeighbor = gridPositionNeighbors [i];

				// If our neighbor row is above our first occupied row,
				// then don't consider it here. 
				if (gridPositionNeighbor.row < firstOccupiedRow)
				{
					continue;
				}

				// If this neighbor is not a valid position we should 
				// not consider it as a closest neighbor
				if (!IsValidGridPosition (gridPositionNeighbor))
				{
					continue;
				}


				// If there's already a bubble at this position, it's
				// not empty so we should not consider it as a closest
				// neighbor.
				var board = GetCell (gridPositionNeighbor);
				if (board != null)
				{
					continue;
				}

				// Setup
				Vector2 insertionPosition = (Vector2) bubbleContainer.position + localPosition;
				Vector2 bubbleNeighborPosition = GetWorldPosition (gridPositionNeighbor);

				// See if it's closer than anything we've seen so far
				var squareDistance = (bubbleNeighborPosition - insertionPosition).sqrMagnitude;

				// A null distance means no candidate has been found yet.
				if (closestSquareDistanceToNeighbor == null)
				{
					closestSquareDistanceToNeighbor = squareDistance;
					closestGridPosition = gridPositionNeighbor;
				}
				else
				{
					// The comparison is strict, so on equal distances the neighbour found first
					// wins.
					closestGridPosition = (squareDistance < closestSquareDistanceToNeighbor.Value) ? gridPositionNeighbor : closestGridPosition;
					closestSquareDistanceToNeighbor = (squareDistance < closestSquareDistanceToNeighbor.Value) ? squareDistance : closestSquareDistanceToNeighbor.Value;
				}
			}

			// If we got something, return that.
			if (closestSquareDistanceToNeighbor != null)
			{
				// On failure gridPosition keeps the index under the point, not a neighbour.
				gridPosition = closestGridPosition;
				return true;
			}

			// Otherwise, return failed.
			return false;
		}

		public void Finish ()
		{
			// Clears the grid without destroying bubbles or raising BubbleRemovedEvent.
			m_grids.Clear ();
		}

		public bool GetNearestAvailableIndexFromWorldPoint (Vector2 worldPosition, out VectorHex gridPosition)
		{
			// Convert to local position
			var localPosition = worldPosition - (Vector2) bubbleContainer.position;

			// Actually look for the nearest.
			return GetNearestAvailableIndexFromLocalPoint (localPosition, out gridPosition);
		}
			
		/// <summary>
		/// Even rows start at x = r and odd rows at x = 2r, with 2r between columns and r * sqrt 3
		/// between rows. With r = 0.5, col 0 row 0 is (0.5, -0.5) and col 0 row 1 is (1.0, -1.366).
		/// </summary>
		public virtual Vector2 GetLocalPosition(VectorHex gridPosition)
		{
			float x;
			float y;

			float smallColSpace2 = cellRadius;
			float smallRowOffset;
			if (gridPosition.row % 2 == 0)
			{
				smallRowOffset = cellRadius;
			}
			else
			{
				smallRowOffset = 2 * cellRadius;
			}

			x = smallRowOffset + 2 * gridPosition.col * cellRadius;

			float height2 = Mathf.Sqrt (3 * (cellRadius * cellRadius));
			y = -smallColSpace2 - gridPosition.row * height2;

			return new Vector2 (x, y);
		}

		public Vector2 GetWorldPosition(VectorHex boardPosition)
		{
			var localPosition = GetLocalPosition(boardPosition);
			return bubbleContainer.TransformPoint (localPosition);
		}
		
		public virtual bool IsValidGridPosition(VectorHex gridPosition)
		{
			if (gridPosition.col < 0 || gridPosition.row < 0 || gridPosition.col >= colCount) {
				return false;
			}

			// The shift of r leaves odd rows one column short. With colCount 8, odd rows hold
			// columns 0 to 6.
			if (gridPosition.row % 2 != 0 && gridPosition.col >= this.colCount - 1) {
				// Can't have an odd row with too large a column index
				return false;
			}
			return true;
		}

		public BubbleColorMask[] GetBubbleColorsOnBoardAsArray()
		{
			var colors = new HashSet<BubbleColorMask>();
			foreach (var keyValuePair2 in m_grids)
			{
				var key = keyValuePair2.Key;
				var item = keyValuePair2.Value;
				foreach (var keyValuePair in item)
				{
					var key2 = keyValuePair.Key;
					var bubble = keyValuePair.Value;

					if (bubble == null)
					{
						continue;
					}

					// Popped, dropped and pop-scheduled bubbles count as already gone.
					if (bubble.isPopped || bubble.isDropped || bubble.isScheduledToPop)
					{
						continue;
					}

					foreach (BubbleColorMask each in Enum.GetValues(typeof(BubbleColorMask)))
					{
						// A bubble whose mask is everything adds no colour here. The combined-mask
						// version below still ORs it in.
						if (bubble.bubbleColorMask.IsColor(each) && !bubble.bubbleColorMask.IsEverything())
						{
							colors.Add(each);
						}
					}
				}
			}

			// Duplicates are removed by the set, and the array order is not defined.
			return new List<BubbleColorMask> ( colors ).ToArray();
		}

		public BubbleColorMask GetBubbleColorsOnBoard()
		{
			var bubbleColorMask = BubbleColorMask.None;
			foreach (var keyValuePair2 in m_grids) {
				var item = keyValuePair2.Value;
				foreach (var keyValuePair in item) {
					var bubble = keyValuePair.Value;

					if (bubble == null)
					{
						continue;
					}

					if (bubble.isPopped || bubble.isDropped || bubble.isScheduledToPop)
					{
						continue;
					}

					bubbleColorMask |= bubble.bubbleColorMask;
				}
			}

			return bubbleColorMask;
		}

		/// <summary>
		/// Given a maximum number of rows that can be visible on screen at one time,
		/// returns the amount we should scroll the board in parent-space by in order
		/// to execute a proper shoot.
		/// </summary>
		/// <param name="maxRowsOnScreen"></param>
		/// <returns></returns>
		public float GetScrollAmount(int maxRowsOnScreen, bool useLastOccupiedRow = true)
		{
			// Where does our board start, and end?
			int minRow = firstOccupiedRow;
			// The parameter hides the maxRowsOnScreen field.
			int maxRow = (useLastOccupiedRow) ? lastOccupiedRow : rowCount - 1;

			// How many rows do we currently occupy?
			int rowsOccupied = (maxRow - minRow) + 1;

			if (rowsOccupied < maxRowsOnScreen)
			{
				// If we don't occupy enough rows to fill the screen,
				// then just align the first occupied row with the top.

				var diff = maxY - bubbleContainer.position.y + (minRow * verticalDistanceBetweenBubbles);
				return diff;
			}

			// Each row past the visible limit moves the board one more row pitch. For rows 0 to 13
			// with a limit of 10, that adds 4 * 0.866 = 3.464.
			var diff2 = (maxY + ((rowsOccupied - maxRowsOnScreen) * verticalDistanceBetweenBubbles)) - bubbleContainer.position.y + (minRow * verticalDistanceBetweenBubbles);
			// Otherwise return the amount to shift our board up by.
			return diff2;
		}

		/// <summary>
		/// Repositions our bubbles in local space based off of our grid positions
		/// in board-space
		/// </summary>
		public void RepositionBubbles()
		{
			foreach (var keyValuePair2 in m_grids) {
				var item = keyValuePair2.Value;
				foreach (var keyValuePair in item) {
					var bubble = keyValuePair.Value;

					// Every stored entry must be non-null, because it is used without a check.
					bubble.gameObject.transform.parent = bubbleContainer;
					bubble.gameObject.transform.localPosition = GetLocalPosition(bubble.Position);
				}
			}
		}

		public BoardMemento CreateMemento()
		{
			var bubbles = new List<BubbleTypeBubbleDataPair>();
			for (int col = 0; col < colCount; ++col)
			{
				for (int row = 0; row < rowCount; ++row)
				{
					var gridPosition = VectorHex.FromColumnRowCoordinates(col, row);
					// All layers of each cell are saved, column by column.
					var foundBubbles = GetCells(gridPosition);
					if (foundBubbles == null) {
						continue;
					}
					foreach (var bubble in foundBubbles) {
						if (bubble == null) {
							continue;
						}
						var bubbleTypeBubbleData = new BubbleTypeBubbleDataPair();
						bubbleTypeBubbleData.bubbleType = bubble.bubbleType;
						bubbleTypeBubbleData.bubbleData = bubble.GetSaveData();
						bubbles.Add(bubbleTypeBubbleData);
					}
				}
			}

			var boardMemento = new BoardMemento();
			boardMemento.Bubbles = bubbles;
			// The same dictionary instance is saved, not a copy.
			boardMemento.ColorRandomizers = this.currentColorRandomizers;
			return boardMemento;
		}

		public void LoadMemento(BoardMemento memento, IBubbleDatabase bubbleDatabase)
		{
			ClearAndDestroyBubbles();
			// Pre-existing bubbles are destroyed and the board is cut to one row before any saved
			// bubble is placed.
			Resize(colCount, 1);

			// The randomizers are restored before the bubbles, whose saved random types refer to
			// them.
			currentColorRandomizers = memento.ColorRandomizers;
			foreach (var bubbleTypeBubbleDataPair in memento.Bubbles)
			{
				int bubbleType = bubbleTypeBubbleDataPair.bubbleType;
				var namedBubble = bubbleDatabase.GetBubblePrefab(bubbleType);

				// If we don't have that bubble, spawn backup 'random' bubble.
				if (namedBubble == null) {
					// An unknown saved type is rebuilt as the random bubble.
					bubbleType = BubbleTypes.RANDOM_BUBBLE;
					namedBubble = bubbleDatabase.GetBubblePrefab(bubbleType);
				}

				var newBubbleObject = Object.Instantiate(namedBubble);
				var newBubble = newBubbleObject.GetComponent<IBubble>();
				newBubble.board = this;
				newBubble.bubbleType = bubbleType;
				// Load must run before SetCell below, because the position and layer come from the
				// saved data.
				newBubble.Load(bubbleTypeBubbleDataPair.bubbleData);

				var asColoredBubble = newBubble as ColoredBubble;
				if (asColoredBubble != null)
				{
					// A randomizable bubble whose random type has no saved randomizer is made
					// fixed, so Normalize is never run without one.
					if (asColoredBubble.isRandomizable && !memento.ColorRandomizers.ContainsKey(asColoredBubble.randomType))
					{
						asColoredBubble.isRandomizable = false;
					}
					
					// Restore current state of the randomizer
					if (asColoredBubble.isRandomizable && memento.ColorRandomizers.ContainsKey(asColoredBubble.randomType))
					{
						asColoredBubble.colorRandomizer = memento.ColorRandomizers[asColoredBubble.randomType];

						// Call normalize to setup art (could have been serialized wrong).
						asColoredBubble.Normalize();
					}
				}

				var asDoubleColorBubble = newBubble as DoubleColorBubble;
				if (asDoubleColorBubble != null)
				{
					// Restore current state of the randomizer
					if (asDoubleColorBubble.isRightRandomizable && memento.ColorRandomizers.ContainsKey(asDoubleColorBubble.rightRandomType))
					{
						asDoubleColorBubble.rightColorRandomizer = memento.ColorRandomizers[asDoubleColorBubble.rightRandomType];
					}
					
					// Restore current state of the randomizer
					if (asDoubleColorBubble.isLeftRandomizable && memento.ColorRandomizers.ContainsKey(asDoubleColorBubble.leftRandomType))
					{
						asDoubleColorBubble.leftColorRandomizer = memento.ColorRandomizers[asDoubleColorBubble.leftRandomType];
					}

					if (asDoubleColorBubble.isRandomizable)
					{
						// Call normalize to setup art (could have been serialized wrong).
						asDoubleColorBubble.Normalize();
					}
				}

				SetCell (newBubble.col, newBubble.row, newBubble, newBubble.layer);
			}
		}
		
		/// <summary>
		/// Empty out the grid AND destroy any bubbles that are in it.
		/// </summary>
		public void ClearAndDestroyBubbles ()
		{
			// Get the cells before they're cleared
			var currentCells = cells;

			// Clear our grids.
			Clear();

			// Destroy our bubbles
			foreach (IBubble bubble in currentCells)
			{
				// Destroy goes straight to the GameObject, not through RemoveCell, so
				// BubbleRemovedEvent is not raised here.
				Object.Destroy(bubble.gameObject);
			}
		}

		private Dictionary<RandomType, ColorRandomizer> currentColorRandomizers;

		int IBoard.colCount {
			get {
				return colCount;
			}
		}
		int IBoard.firstOccupiedRow {
			get {
				return firstOccupiedRow;
			}
		}
		int IBoard.lastOccupiedRow {
			get {
				return lastOccupiedRow;
			}
		}
		IBubble[] IBoard.cells {
			get {
				return cells;
			}
		}

		void IBoard.SetCell (VectorHex gridPosition, IBubble cell, int layer)
		{
			this.SetCell (gridPosition, cell, layer);
		}
		
		int IBoard.rowCount { get { return this.rowCount; } }
	}
}
