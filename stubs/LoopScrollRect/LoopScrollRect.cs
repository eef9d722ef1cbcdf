// Stand-in for the LoopScrollRect UI plugin (UnityEngine.UI: LoopScrollRect, LoopScrollDataSource, LoopScrollArraySource<T>):
// RefillCells lays out one cell of the cell prefab per item of the data source, from the first index asked for (the
// items before it ahead of it, as a list that has room for all), each given its item by the data source.
using System.Collections.Generic;
using StandIn;

namespace UnityEngine.UI
{
    public abstract class LoopScrollDataSource
    {
        internal abstract int Count { get; }

        internal abstract void ProvideData(Transform transform, int idx);
    }

    public class LoopScrollArraySource<T> : LoopScrollDataSource
    {
        public readonly T[] objectsToFill;

        public LoopScrollArraySource(T[] objectsToFill)
        {
            this.objectsToFill = objectsToFill;
        }

        internal override int Count { get { return objectsToFill.Length; } }

        // the item goes to the cell's components as the ScrollCellContent message
        internal override void ProvideData(Transform transform, int idx)
        {
            foreach (Component c in transform.gameObject.m_components.ToArray())
            {
                World.Send(c, "ScrollCellContent", objectsToFill[idx]);
            }
        }
    }

    public class LoopScrollRect : MonoBehaviour
    {
        public LoopScrollDataSource dataSource;

        public GameObject cellPrefab;

        readonly List<GameObject> m_cells = new List<GameObject>();

        public void RefillCells(int offset = 0)
        {
            foreach (GameObject cell in m_cells)
            {
                Destroy(cell);
            }
            m_cells.Clear();
            for (int i = offset; i < dataSource.Count; i++)
            {
                NewCell(i);
            }
            for (int i = offset - 1; i >= 0; i--)
            {
                NewCell(i).transform.SetAsFirstSibling();
            }
        }

        GameObject NewCell(int idx)
        {
            GameObject cell = Instantiate(cellPrefab, transform);
            m_cells.Add(cell);
            dataSource.ProvideData(cell.transform, idx);
            return cell;
        }
    }
}
