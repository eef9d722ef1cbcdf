/*
 * Keeps all items in one list with a position marking the end of the part not yet drawn. Next
 * swaps a random undrawn item to that end and moves the position down. Add appends copies and
 * makes every item drawable again.
 */
using System.Collections.Generic;

namespace QuameVio.Lannodex
{
    // Hands out its items in random order without repeating one until all have been handed out; then starts over.
    public class ShuffleBag<T>
    {
        private readonly List<T> m_data;
        private int m_currentPosition = -1;

        public ShuffleBag(int initCapacity)
        {
            m_data = new List<T>(initCapacity);
        }

        public int Size
        {
            get
            {
                return m_data.Count;
            }
        }

        public void Add(T item, int amount)
        {
            for (int i = 0; i < amount; i++)
            {
                m_data.Add(item);
            }
            m_currentPosition = Size - 1;
        }

        public T Next()
        {
            // Below 1, only index 0 is still undrawn: it is returned and the whole list becomes
            // drawable again. With three items: draws at positions 2 and 1, then index 0, then a
            // reset to 2.
            if (m_currentPosition < 1)
            {
                m_currentPosition = Size - 1;
                return m_data[0];
            }

            // Random.Range with ints excludes its upper bound, so the + 1 includes the current
            // position.
            int position = UnityEngine.Random.Range(0, m_currentPosition + 1);
            T currentItem = m_data[position];
            m_data[position] = m_data[m_currentPosition];
            m_data[m_currentPosition] = currentItem;
            m_currentPosition--;
            return currentItem;
        }
    }
}
