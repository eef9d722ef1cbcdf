/*
 * Stores grid cells in layers, each layer a sorted list keyed by col + row * colCount, and keeps
 * cached first and last occupied rows alongside. Setters grow the grid through Resize when a
 * position falls outside it, and removals refresh the cached rows when they touch the first or
 * last occupied row. Resize, InsertRows and RemoveRows rewrite every layer's keys, because keys
 * depend on the column count and on each cell's row, and they write new rows back into the cells
 * themselves. Awake must run first, since it creates the layer dictionary and sets both cached
 * rows to -1, meaning empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
// using LogIt = global::LogIt; (CS0576: an alias may not share the name of the global LogIt it points at)

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// T must be a reference type so lookups can return null for an empty slot.
    /// </summary>
    public class BaseGrid<T> : MonoBehaviour, IGrid<T> where T : class, IGridCell
    {
        #region used for WoF

        /// <summary>
        /// Maps each layer number to its cells, keyed by col + row * colCount; sorted keys keep
        /// each layer in row-major order, so its first entry has the lowest row and its last entry
        /// the highest.
        /// </summary>
        protected Dictionary<int, SortedList<int, T>> m_grids;

        /// <summary>
        /// Defaults of 10 rows and 11 columns, editable in the Inspector; SetCell and Resize change
        /// them at runtime.
        /// </summary>
        [SerializeField]
        private int m_rowCount = 10;

        [SerializeField]
        private int m_colCount = 11;

        /// <summary>
        /// Cached bounds of occupied rows across all layers, -1 when the grid is empty; kept in
        /// step by SetCell, RemoveCell and UpdateFirstAndLastOccupiedRows.
        /// </summary>
        private int m_firstOccupiedRow;
        private int m_lastOccupiedRow;

        /// <summary>
        /// Builds a new array on each read holding every layer's cells one layer after another,
        /// each layer in key order.
        /// </summary>
        public T[] cells
        {
            get
            {
                // m_grids is created in Awake, so a read before then yields an empty array.
                if (m_grids == null)
                {
                    Debug.LogError("Missing m_grids!");
                    return new T[0];
                }

                int count = 0;
                foreach (KeyValuePair<int, SortedList<int, T>> item in m_grids)
                {
                    count += item.Value.Count;
                }

                T[] cells = new T[count];
                int startIndex = 0;
                foreach (KeyValuePair<int, SortedList<int, T>> item in m_grids)
                {
                    item.Value.Values.CopyTo(cells, startIndex);
                    startIndex += item.Value.Values.Count;
                }

                return cells;
            }
        }

        public int rowCount
        {
            get { return m_rowCount; }
            protected set { m_rowCount = value; }
        }

        public int colCount
        {
            get { return m_colCount; }
            protected set { m_colCount = value; }
        }

        /// <summary>
        /// Returns -1 when no layer holds a cell.
        /// </summary>
        public int firstOccupiedRow
        {
            get
            {
                if (GetSize() <= 0)
                {
                    return -1;
                }

                // Takes from each layer its first non-null cell, which has that layer's lowest key
                // and so its lowest row, then keeps the smallest row across layers.
                int lowestRow = int.MaxValue;
                foreach (KeyValuePair<int, SortedList<int, T>> item in m_grids)
                {
                    SortedList<int, T> grid = item.Value;
                    IGridCell gridItem = null;
                    foreach (KeyValuePair<int, T> cell in grid)
                    {
                        gridItem = cell.Value as IGridCell;
                        if (gridItem != null)
                        {
                            break;
                        }
                    }

                    if (gridItem != null && gridItem.row < lowestRow)
                    {
                        lowestRow = gridItem.row;
                    }
                }

                if (lowestRow == int.MaxValue)
                {
                    Debug.LogError("Unable to find lowestRow.");
                }

                // used to check if these values are the same
                if (lowestRow != m_firstOccupiedRow)
                {
                    // When the scanned row and the cached field differ, the cached
                    // m_firstOccupiedRow is returned instead of the scanned value.
                    LogIt.Error(this, "Lannodex code and WoF code have different results!");
                    return m_firstOccupiedRow;
                }

                return lowestRow;
            }
        }

        public int lastOccupiedRow
        {
            get
            {
                if (GetSize() <= 0)
                {
                    return -1;
                }
                
                // Each layer's inner loop leaves gridItem at its last entry, the one with the
                // highest key and therefore the highest row; the largest of these across layers is
                // the result.
                int highestRow = int.MinValue;
                foreach (KeyValuePair<int, SortedList<int, T>> item in m_grids)
                {
                    IGridCell gridItem = null;
                    SortedList<int, T> grid = item.Value;
                    foreach (KeyValuePair<int, T> cell in grid)
                    {
                        gridItem = cell.Value as IGridCell;
                    }

                    if (gridItem != null && gridItem.row > highestRow)
                    {
                        highestRow = gridItem.row;
                    }
                }

                if (highestRow == int.MinValue)
                {
                    Debug.LogError("Unable to find highestRow!");
                }

                // used to check if these values are the same
                if (highestRow != m_lastOccupiedRow)
                {
                    LogIt.Error(this, "Lannodex and WoF have different values for lastOccupiedRow.");
                    // As in firstOccupiedRow, the cached field is returned when it differs from
                    // the scanned value.
                    return m_lastOccupiedRow;
                }

                return highestRow;
            }
        }

        #region set by index

        /// <summary>
        /// Grows the grid to fit a position past its current size, replaces any cell already at
        /// that layer and position, then writes the position into the cell and widens the cached
        /// row bounds. Example: with 11 columns, SetCell(12, 3, c) first calls Resize(13,
        /// rowCount), so c is keyed 12 + 3 * 13 = 51.
        /// </summary>
        public virtual void SetCell(int col, int row, T cell, int layer = 0)
        {
            if (col >= colCount || row >= rowCount)
            {
                int newColCount = col >= colCount ? col + 1 : colCount;
                int newRowCount = row >= rowCount ? row + 1 : rowCount;
                Resize(newColCount, newRowCount);
            }
            
            // Removing through RemoveCell lets it rescan the cached rows if the old cell sat on
            // the first or last occupied row.
            T existingCel = GetCell(col, row, layer);
            if (existingCel != null)
            {
                RemoveCell(col, row, layer);
            }

            // Computed after any Resize, so it uses the new column count.
            int oneDimensionalIndex = GetOneDimensionalIndex(col, row);
            if (!m_grids.ContainsKey(layer))
            {
                m_grids.Add(layer, new SortedList<int, T>());
            }

            if (m_grids[layer].ContainsKey(oneDimensionalIndex))
            {
                m_grids[layer][oneDimensionalIndex] = cell;
            }
            else
            {
                m_grids[layer].Add(oneDimensionalIndex, cell);
            }

            cell.col = col;
            cell.row = row;

            // -1 marks an empty grid, so the first cell set gives both bounds its row.
            m_firstOccupiedRow = m_firstOccupiedRow == -1 ? row : Math.Min(m_firstOccupiedRow, row);
            m_lastOccupiedRow = m_lastOccupiedRow == -1 ? row : Math.Max(m_lastOccupiedRow, row);
        }

        #endregion

        #region set by grid position

        public void SetCell(VectorHex gridPosition, T cell, int layer = 0)
        {
            VectorHex originalPosition = cell.Position;
            // Uses the col and row of gridPosition with the index overload.
            SetCell(gridPosition.col, gridPosition.row, cell, layer);
        }

        #endregion

        #region get by index

        /// <summary>
        /// Returns null for a position outside the grid, a missing layer or an empty slot. The
        /// bounds check keeps an index from mapping onto another cell: col 11 with 11 columns would
        /// otherwise land on col 0 of the next row.
        /// </summary>
        public virtual T GetCell(int col, int row, int layer = 0)
        {
            if (col < 0 || row < 0 || col >= colCount || row >= rowCount)
            {
                return null;
            }
            
            int oneDimensionalIndex = GetOneDimensionalIndex(col, row);
            SortedList<int, T> grid;
            T result;
            if (m_grids.TryGetValue(layer, out grid) && grid.TryGetValue(oneDimensionalIndex, out result))
            {
                return result;
            }

            return null;
        }

        #endregion

        #region get by grid position

        public virtual T GetCell(VectorHex gridPosition, int layer = 0)
        {
            return GetCell(gridPosition.col, gridPosition.row, layer);
        }

        /// <summary>
        /// Counts the cells at one position across all layers, replaces the array (with a warning)
        /// only when it is too short, then fills it from index 0 and returns the count; slots past
        /// the count keep their old contents. A position outside the grid returns 0 without
        /// touching the array.
        /// </summary>
        public virtual int GetCellsNonAlloc(ref T[] preAllocatedArray, int col, int row)
        {
            if (row < 0 || col < 0 || col >= colCount || row >= rowCount)
            {
                return 0;
            }

            int count = 0;
            foreach (KeyValuePair<int, SortedList<int, T>> item in m_grids)
            {
                SortedList<int, T> grid = item.Value;
                // note: The (col >= colCount || row >= rowCount) condition is checked above.
                int oneDimensionalIndex = GetOneDimensionalIndex(col, row);
                if (grid.ContainsKey(oneDimensionalIndex))
                {
                    count++;
                }
            }

            if (preAllocatedArray.Length < count)
            {
                preAllocatedArray = new T[count];
                Debug.LogWarning("To prevent resizing, make sure the preallocated size is big enough.");
            }

            int i = 0;
            foreach (KeyValuePair<int, SortedList<int, T>> item in m_grids)
            {
                SortedList<int, T> grid = item.Value;
                // note: The (col >= colCount || row >= rowCount) condition is checked above.
                int oneDimensionalIndex = GetOneDimensionalIndex(col, row);
                if (grid.ContainsKey(oneDimensionalIndex))
                {
                    preAllocatedArray[i]  = grid[oneDimensionalIndex];
                    i++;
                }
            }

            return count;
        }
        
        /// <summary>
        /// Returns null for a position outside the grid, and an empty list when no layer holds a
        /// cell there.
        /// </summary>
        public virtual List<T> GetCells(VectorHex gridPosition)
        {
            if (gridPosition.row < 0 || gridPosition.col < 0 || gridPosition.col >= colCount || gridPosition.row >= rowCount)
            {
                return null;
            }

            var list = new List<T>();
            foreach (KeyValuePair<int, SortedList<int, T>> item in m_grids)
            {
                SortedList<int, T> grid = item.Value;
                int oneDimensionalIndex = GetOneDimensionalIndex(gridPosition.col, gridPosition.row);
                if (grid.ContainsKey(oneDimensionalIndex))
                {
                    list.Add(grid[oneDimensionalIndex]);
                }
            }
            return list;
        }

        public virtual int GetCellsNonAlloc(ref T[] preAllocatedArray, VectorHex gridPosition)
        {
            return GetCellsNonAlloc(ref preAllocatedArray, gridPosition.col, gridPosition.row);
        }

        #endregion

        #region get from layer
 
        /// <summary>
        /// Returns a fresh list in key order, empty when the layer is missing or holds no cells.
        /// </summary>
        public virtual List<T> GetCells(int layer = 0)
        {
            int count = m_grids.ContainsKey(layer) ? m_grids[layer].Count : 0;

            List<T> list = new List<T>();
            if (count != 0)
            {
                list = new List<T>(m_grids[layer].Values);
            }

            return list;
        }
        
        /// <summary>
        /// Returns 0 and leaves the array untouched when the layer is missing or empty; otherwise
        /// it copies the layer into the array from index 0, replacing the array first if it is too
        /// short.
        /// </summary>
        public virtual int GetCellsNonAlloc(ref T[] preAllocatedArray, int layer = 0)
        {
            int count = m_grids.ContainsKey(layer) ? m_grids[layer].Count : 0;
            if (count == 0)
            {
                return count;
            }

            if (preAllocatedArray.Length < m_grids[layer].Values.Count)
            {
                preAllocatedArray = new T[m_grids[layer].Values.Count];
                LogIt.Warn("To prevent resizing, make sure the preallocated size is big enough.");
            }

            m_grids[layer].Values.CopyTo(preAllocatedArray, 0);

            return count;
        }

        /// <summary>
        /// Accepts a null array, replacing it as it would a short one; layers are copied one after
        /// another, each starting where the previous ended. Example: layers of 3 and 2 cells fill
        /// indices 0 to 2 and 3 to 4, and 5 is returned.
        /// </summary>
        public virtual int GetAllCellsNonAlloc(ref T[] preAllocatedArray)
        {
            int count = 0;
            foreach (KeyValuePair<int, SortedList<int, T>> item in m_grids)
            {
                count += item.Value.Values.Count;
            }

            if (preAllocatedArray == null || preAllocatedArray.Length < count)
            {
                preAllocatedArray = new T[count];
                LogIt.Warn("To prevent resizing, make sure the preallocated size is big enough.");
            }

            int startIndex = 0;
            foreach (KeyValuePair<int, SortedList<int, T>> item in m_grids)
            {
                item.Value.Values.CopyTo(preAllocatedArray, startIndex);
                startIndex += item.Value.Values.Count;
            }
            
            return count;
        }
        
        #endregion 

        #region remove cell (index)

        /// <summary>
        /// The key is built from the current column count. The cached bounds are rescanned only
        /// when the removed cell sat on the first or last occupied row.
        /// </summary>
        public virtual void RemoveCell(int col, int row, int layer = 0)
        {
            int oneDimensionalIndex = GetOneDimensionalIndex(col, row);
            if (m_grids.TryGetValue(layer, out SortedList<int, T> grid))
            {
                if (grid.ContainsKey(oneDimensionalIndex))
                {
                    grid.Remove(oneDimensionalIndex);

                    if (row == m_firstOccupiedRow || row == m_lastOccupiedRow)
                    {
                        UpdateFirstAndLastOccupiedRows();
                    }
                }
            }
        }

        #endregion

        #region removing cells per layer (grid position)

        public virtual void RemoveCell(VectorHex gridPosition, int layer = 0)
        {
            RemoveCell(gridPosition.col, gridPosition.row, layer);
        }

        /// <summary>
        /// Removes the cell at this position from every layer; RemoveCell changes only the inner
        /// sorted lists, not the dictionary being enumerated.
        /// </summary>
        public virtual void RemoveCells(int col, int row) 
        {
            foreach (KeyValuePair<int, SortedList<int, T>> item in m_grids)
            {
                int key = item.Key;
                SortedList<int, T> grid = m_grids[key];
                int oneDimensionalIndex = GetOneDimensionalIndex(col, row);
                if (grid.ContainsKey(oneDimensionalIndex))
                {
                    RemoveCell(col, row, key);
                }
            }
        }

        public virtual void RemoveCells(VectorHex gridPosition) 
        {
            RemoveCells(gridPosition.col, gridPosition.row);
        }

        #endregion changing attributes

        #region dynamic resizing (smallest to largest?)

        /// <summary>
        /// Restructures the grid to the new size.  
        /// Any cells that can not fit within the new size will be removed.
        /// </summary>
        /// <param name="newColCount">New number of columns</param>
        /// <param name="newRowCount">New number of rows</param>
        public virtual void Resize(int newColCount, int newRowCount)
        {
            // Refreshes the cached bounds even when the size is unchanged; InsertRows and
            // RemoveRows rely on this, because they set rowCount before calling Resize with equal
            // sizes.
            UpdateFirstAndLastOccupiedRows();

            if (newRowCount == rowCount && newColCount == colCount)
            {
                return;
            }
            
            // Cells are dropped while colCount and rowCount still hold their old values, so their
            // keys are computed in the old layout.
            for(int col = colCount-1; col >= newColCount; col--)
            {
                for(int row = 0; row < rowCount; row++)
                {
                    RemoveCells(col, row);
                }
            }

            for(int row = rowCount-1; row >= newRowCount; row--)
            {
                for(int col = 0; col < colCount; col++)
                {
                    RemoveCells(col, row);
                }
            }

            // Keys depend on the column count, so every layer is re-keyed with newColCount.
            // Example: the cell at col 3, row 2 has key 25 with 11 columns and 29 with 13.
            // Building a separate list avoids changing the list being enumerated.
            foreach (KeyValuePair<int, SortedList<int, T>> layerList in m_grids)
            {
                SortedList<int, T> grid = layerList.Value;
                SortedList<int, T> reorder = new SortedList<int, T>();

                // Change the one dimensional index to the new size
                foreach (KeyValuePair<int, T> item in grid)
                {
                    T cell =  item.Value;
                    int newIndex = GetOneDimensionalIndex(cell.col, cell.row, newColCount);
                    reorder.Add(newIndex, cell);
                }

                // Copy the list
                grid.Clear();
                foreach (KeyValuePair<int, T> item in reorder)
                {
                    grid.Add(item.Key, item.Value);
                }
            }
            
            // Set only after re-keying, because the removal steps above must use the old
            // dimensions.
            colCount = newColCount;
            rowCount = newRowCount;
        }

        /// <summary>
        /// Moves every cell whose row is at or past rowIndex down by noOfRowsToAdd, storing the new
        /// row in the cell, then re-keys each layer with the unchanged column count. Example:
        /// inserting 2 rows at row 3 moves the cell at col 4, row 4 to row 6, key 4 + 6 * 11 = 70
        /// with 11 columns.
        /// </summary>
        public virtual void InsertRows(int rowIndex, int noOfRowsToAdd)
        {
            if (rowIndex < 0)
            {
                throw new System.IndexOutOfRangeException("Index of out range.");
            }
            
            int currentColCount = colCount;
            int newRowCount = rowCount + noOfRowsToAdd;

            foreach (KeyValuePair<int, SortedList<int, T>> layerList in m_grids)
            {
                int key = layerList.Key;
                SortedList<int, T> grid = layerList.Value;
                SortedList<int, T> reorder = new SortedList<int, T>();
                
                // Modify row to make room for insert
                foreach (KeyValuePair<int, T> item in grid)
                {
                    IGridCell cell = item.Value as IGridCell;
                    if (cell.row >= rowIndex)
                    {
                        cell.row = cell.row + noOfRowsToAdd;
                    }

                    int oneDimensionalIndex = GetOneDimensionalIndex(cell.col, cell.row, currentColCount);
                    reorder.Add(oneDimensionalIndex, (T)cell);
                }

                // Copy the modified list
                grid.Clear();
                foreach (KeyValuePair<int, T> item in reorder)
                {
                    grid.Add(item.Key, item.Value);
                }
            }

            // Because rowCount is already updated, Resize sees no size change and only refreshes
            // the cached first and last rows.
            rowCount = newRowCount;
            Resize(colCount, rowCount);
        }

        /// <summary>
        /// Removes cells in rows rowIndex through rowIndex + noOfRowsToRemove - 1, then moves every
        /// later row up to close the gap and re-keys. Example: removing 2 rows at row 3 deletes
        /// rows 3 and 4 and moves row 5 to row 3.
        /// </summary>
        public virtual void RemoveRows(int rowIndex, int noOfRowsToRemove) 
        {
            if (rowIndex < 0)
            {
                throw new System.IndexOutOfRangeException("Index of out range.");
            }
            else if (rowIndex + noOfRowsToRemove > this.rowCount)
            {
                throw new System.IndexOutOfRangeException("Index of out range. rowIndex: " + rowIndex + " noOfRowsToRemove: " + noOfRowsToRemove + " rowCount: " + rowCount);
            }
            
            foreach (KeyValuePair<int, SortedList<int, T>> layerList in m_grids)
            {
                int key = layerList.Key;
                SortedList<int, T> grid = layerList.Value;

                // Remove existing cells
                List<IGridCell> rowsToRemove = new List<IGridCell>();
                // Matches are collected first and removed afterwards, because the sorted list
                // cannot change while it is enumerated.
                foreach (KeyValuePair<int, T> item in grid)
                {
                    IGridCell cell = item.Value as IGridCell;
                    
                    if (cell.row >= rowIndex && cell.row < rowIndex + noOfRowsToRemove)
                    {
                        rowsToRemove.Add(cell);
                    }
                }
                
                foreach (IGridCell removeCell in rowsToRemove)
                {
                    // RemoveCells clears the position in every layer, so later layers may find
                    // those cells already gone.
                    RemoveCells(removeCell.col, removeCell.row);
                }
                
                {
                    int currentColCount = colCount;
                    SortedList<int, T> reorder = new SortedList<int, T>();

                    // Modify row to close the gap left by the removed rows
                    foreach (KeyValuePair<int, T> item in grid)
                    {
                        IGridCell cell = item.Value as IGridCell;
                        if (cell.row >= (rowIndex + noOfRowsToRemove))
                        {
                            cell.row = cell.row - noOfRowsToRemove;
                        }

                        int oneDimensionalIndex = GetOneDimensionalIndex(cell.col, cell.row, currentColCount);
                        reorder.Add(oneDimensionalIndex, (T)cell);
                    }

                    // Copy the modified list
                    grid.Clear();
                    foreach (KeyValuePair<int, T> item in reorder)
                    {
                        grid.Add(item.Key, item.Value);
                    }
                }
            }

           // As in InsertRows, Resize with the updated rowCount only refreshes the cached rows.
           rowCount = rowCount - noOfRowsToRemove;
           Resize(colCount, rowCount);
        }

        public virtual void Clear()
        {
            // Removes position by position through RemoveCells, so each removal keeps the cached
            // row bounds in step; only positions inside the current size are visited.
            for(int col = 0; col < colCount; col++)
            {
                for(int row = 0; row < rowCount; row++)
                {
                    RemoveCells(col, row);
                }
            }
        }

        #endregion

        #region miscellaneous

        /// <summary>
        /// Total cell count over all layers; firstOccupiedRow and lastOccupiedRow use it to return
        /// -1 for an empty grid.
        /// </summary>
        public virtual int GetSize()
        {
            int count = 0;
            foreach (KeyValuePair<int, SortedList<int, T>> item in m_grids)
            {
                count += item.Value.Count;
            }
            return count;
        }

        #endregion
        
        #endregion
        
        #region protected methods

        /// <summary>
        /// Initialize the 2DArray
        /// </summary>
        protected virtual void Awake()
        {
            // Must run before any other member touches m_grids.
            m_grids = new Dictionary<int, SortedList<int, T>>();
            m_firstOccupiedRow = -1;
            m_lastOccupiedRow = -1;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Uses the current colCount, and keys stay unique only while col is below it. Example: col
        /// 3, row 2 with 11 columns gives 25.
        /// </summary>
        private int GetOneDimensionalIndex(int col, int row)
        {
            return col + (row * colCount);
        }
        /// <summary>
        /// Static form taking an explicit column count, for re-keying against a size other than the
        /// current one.
        /// </summary>
        public static int GetOneDimensionalIndex(int col, int row, int colCount)
        {
            return col + (row * colCount);
        }
        /// <summary>
        /// Builds one index over col, row and layer, using strides one larger than the counts.
        /// Example: col 2, row 1, layer 1 with 11 columns and 10 rows gives 2 + 12 + 132 = 146.
        /// </summary>
        public static int GetOneDimensionalIndex(int col, int row, int layer, int colCount, int rowCount)
        {
            int colSize = 1;
            int rowSize = colCount + 1;
            int layerSize = (colCount + 1) * (rowCount + 1);
            int internalIndex = 0;
            int oneDimIndex = (colSize * col) + (rowSize * row) + (layerSize * layer) + internalIndex;

            return oneDimIndex;
        }

        /// <summary>
        /// Gathers every key from all layers, sorts them, and divides the smallest and largest by
        /// colCount to get rows. Example: keys 25 and 57 with 11 columns give rows 2 and 5. With no
        /// keys, both bounds return to -1.
        /// </summary>
        private void UpdateFirstAndLastOccupiedRows()
        {
            List<int> sortedList = new List<int>();
            foreach (KeyValuePair<int, SortedList<int, T>> item in m_grids)
            {
                sortedList.AddRange(item.Value.Keys);
            }
            
            if (sortedList.Count > 0)
            {
                sortedList.Sort();

                m_firstOccupiedRow = sortedList[0] / colCount;
                m_lastOccupiedRow = sortedList[sortedList.Count - 1] / colCount;
            }
            else
            {
                m_firstOccupiedRow = -1;
                m_lastOccupiedRow = -1;
            }
        }

        #endregion
    }
}
