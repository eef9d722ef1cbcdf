// Stand-in for the LoopScrollRect UI plugin (UnityEngine.UI: LoopScrollRect, LoopScrollDataSource, LoopScrollArraySource<T>):
// keeps the data source and the first index asked for; no cells are laid out.
namespace UnityEngine.UI
{
    public abstract class LoopScrollDataSource
    {
    }

    public class LoopScrollArraySource<T> : LoopScrollDataSource
    {
        public readonly T[] objectsToFill;

        public LoopScrollArraySource(T[] objectsToFill)
        {
            this.objectsToFill = objectsToFill;
        }
    }

    public class LoopScrollRect : MonoBehaviour
    {
        public LoopScrollDataSource dataSource;

        internal int m_firstIndex;

        public void RefillCells(int offset = 0)
        {
            m_firstIndex = offset;
        }
    }
}
