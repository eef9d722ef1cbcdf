/*
 * Declares the contract of the hex board. Cells are addressed either by column and row or by a
 * VectorHex, each with a layer index, and additions, removals and size changes are announced
 * through the three events. Besides reading and writing cells, the board converts between grid,
 * local and world positions, resizes itself and drops rows, and saves or restores its contents
 * through a BoardMemento.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// The hex board of bubbles (implemented by Board).
    /// </summary>
    public interface IBoard
    {
        event Action<IBubble> BubbleAddedEvent;
        event Action<IBubble> BubbleRemovedEvent;
        event Action<int, int> BoardSizeChanged;

        IBubble[] cells { get; }
        int colCount { get; }
        int rowCount { get; }
        int firstOccupiedRow { get; }
        int lastOccupiedRow { get; }
        float cellRadius { get; }
        float maxY { get; }
        Transform bubbleContainer { get; }
        Transform ceiling { get; }
        Transform Transform { get; }
        BubbleColorMask levelBubbleColors { get; set; }

        void Init();
        void Finish();
        void Clear();
        void Resize(int newColCount, int newRowCount);
        void RemoveRows(int rowIndex, int noOfRowsToRemove);
        float GetScrollAmount(int maxRowsOnScreen, bool useLastOccupiedRow = true);
        int GetSize();

        /// <summary>
        /// The layer argument defaults to 0, which is the value of BoardLayerType.BUBBLE.
        /// </summary>
        void SetCell(int col, int row, IBubble cell, int layer = 0);
        void SetCell(VectorHex gridPosition, IBubble cell, int layer = 0);
        IBubble GetCell(int col, int row, int layer = 0);
        IBubble GetCell(VectorHex gridPosition, int layer = 0);
        /// <summary>
        /// A call to GetCells() with no argument binds to the layer overload below. It therefore
        /// lists layer 0, not the cells at one position.
        /// </summary>
        List<IBubble> GetCells(VectorHex gridPosition);
        List<IBubble> GetCells(int layer = 0);
        int GetCellsNonAlloc(ref IBubble[] preAllocatedArray, int col, int row);
        int GetCellsNonAlloc(ref IBubble[] preAllocatedArray, VectorHex gridPosition);
        int GetAllCellsNonAlloc(ref IBubble[] preAllocatedArray);
        void RemoveCell(int col, int row, int layer = 0);
        void RemoveCell(VectorHex gridPosition, int layer = 0);
        void RemoveCells(VectorHex gridPosition);

        bool IsValidGridPosition(VectorHex gridPosition);
        Vector2 GetLocalPosition(VectorHex gridPosition);
        Vector2 GetWorldPosition(VectorHex boardPosition);
        VectorHex GetIndexFromWorldPoint(Vector2 worldPosition);
        bool GetNearestAvailableIndexFromWorldPoint(Vector2 worldPosition, out VectorHex gridPosition);
        BubbleColorMask GetBubbleColorsOnBoard();

        BoardMemento CreateMemento();
        /// <summary>
        /// A memento holds BubbleTypeBubbleDataPair entries rather than bubble objects, and loading
        /// is given an IBubbleDatabase along with it.
        /// </summary>
        void LoadMemento(BoardMemento memento, IBubbleDatabase bubbleDatabase);
        void ClearAndDestroyBubbles();
    }
}
