using System;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter.LevelEditor
{
	// A copied piece of the board: the cells it covers and the bubbles in them (their "col"/"row" save data),
	// as offsets from its top left cell. Rotating and flipping turn it on the hex grid (odd rows shifted right)
	// and move it back so that its top row is row 0 and its leftmost column is column 0.
	public class LevelEditorSelection
	{
		private const string ColKey = "col";
		private const string RowKey = "row";

		public VectorHex[] SelectionPositions { get; private set; }

		public BubbleTypeBubbleDataPair[] BubbleData { get; private set; }

		public LevelEditorSelection(VectorHex[] selectionPositions, BubbleTypeBubbleDataPair[] bubbleData)
		{
			SelectionPositions = selectionPositions;
			BubbleData = bubbleData;
		}

		// A copy that can be changed without changing the original; a copy of no selection is an empty one.
		public LevelEditorSelection(LevelEditorSelection other)
		{
			if (other == null)
			{
				SelectionPositions = new VectorHex[0];
				BubbleData = new BubbleTypeBubbleDataPair[0];
				return;
			}

			SelectionPositions = new VectorHex[other.SelectionPositions.Length];
			for (int i = 0; i < SelectionPositions.Length; i++)
			{
				var position = other.SelectionPositions[i];
				SelectionPositions[i] = VectorHex.FromColumnRowCoordinates(position.col, position.row);
			}

			BubbleData = new BubbleTypeBubbleDataPair[other.BubbleData.Length];
			for (int i = 0; i < BubbleData.Length; i++)
			{
				var pair = other.BubbleData[i];
				BubbleData[i] = new BubbleTypeBubbleDataPair
				{
					bubbleType = pair.bubbleType,
					bubbleData = new Dictionary<string, object>(pair.bubbleData)
				};
			}
		}

		// The turns below are in axial hex coordinates (q, r), r being the row, rows going down the screen.

		public LevelEditorSelection RotateClockwise()
		{
			return Turned((q, r) => (-r, q + r));
		}

		public LevelEditorSelection RotateCounterClockwise()
		{
			return Turned((q, r) => (q + r, -q));
		}

		public LevelEditorSelection FlipHorizontally()
		{
			return Turned((q, r) => (-q - r, r));
		}

		public LevelEditorSelection FlipVertically()
		{
			return Turned((q, r) => (q + r, -r));
		}

		private LevelEditorSelection Turned(Func<int, int, (int q, int r)> turn)
		{
			var result = new LevelEditorSelection(this);

			var positions = new (int q, int r)[result.SelectionPositions.Length];
			for (int i = 0; i < positions.Length; i++)
				positions[i] = turn(ToAxialQ(result.SelectionPositions[i].col, result.SelectionPositions[i].row), result.SelectionPositions[i].row);

			var bubbles = new (int q, int r)[result.BubbleData.Length];
			for (int i = 0; i < bubbles.Length; i++)
			{
				var data = result.BubbleData[i].bubbleData;
				var col = (int)data[ColKey];
				var row = (int)data[RowKey];
				bubbles[i] = turn(ToAxialQ(col, row), row);
			}

			if (positions.Length == 0)
				return result;

			// move back to the top left: first the top row to row 0, then the leftmost column to column 0
			int minRow = int.MaxValue;
			foreach (var p in positions)
				minRow = Math.Min(minRow, p.r);
			int minCol = int.MaxValue;
			foreach (var p in positions)
				minCol = Math.Min(minCol, ToCol(p.q, p.r - minRow));

			for (int i = 0; i < positions.Length; i++)
			{
				int row = positions[i].r - minRow;
				result.SelectionPositions[i] = VectorHex.FromColumnRowCoordinates(ToCol(positions[i].q, row) - minCol, row);
			}
			for (int i = 0; i < bubbles.Length; i++)
			{
				int row = bubbles[i].r - minRow;
				var data = result.BubbleData[i].bubbleData;
				data[ColKey] = ToCol(bubbles[i].q, row) - minCol;
				data[RowKey] = row;
			}
			return result;
		}

		// odd rows are shifted right by half a cell
		private static int ToAxialQ(int col, int row)
		{
			return col - (row - (row & 1)) / 2;
		}

		private static int ToCol(int q, int row)
		{
			return q + (row - (row & 1)) / 2;
		}
	}
}
