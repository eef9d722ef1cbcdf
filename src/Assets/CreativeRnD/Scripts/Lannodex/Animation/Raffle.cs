// Picks one entry at random, each entry's chance being its weight over the sum of all weights.
namespace QuameVio.Lannodex
{
    using System.Collections.Generic;

    public class Raffle<T>
    {
        private readonly List<T> m_entries = new List<T>();
        private readonly List<float> m_weights = new List<float>();

        /// <summary>
        /// Sets the weight of an entry, adding the entry if it is not in the raffle yet.
        /// </summary>
        public void SetWeight(T entry, float weight)
        {
            int index = m_entries.IndexOf(entry);
            if (index < 0)
            {
                m_entries.Add(entry);
                m_weights.Add(weight);
            }
            else
            {
                m_weights[index] = weight;
            }
        }

        public void ClearAllWeights()
        {
            m_entries.Clear();
            m_weights.Clear();
        }

        /// <summary>
        /// Returns a random entry by weight, or the default value when no entry has a positive weight.
        /// </summary>
        public T PickWinner()
        {
            float total = 0f;
            for (int i = 0; i < m_weights.Count; i++)
            {
                if (m_weights[i] > 0f)
                {
                    total += m_weights[i];
                }
            }

            if (total <= 0f)
            {
                LogIt.Warn("Raffle", "PickWinner has no entry with a positive weight");
                return default(T);
            }

            float ticket = UnityEngine.Random.Range(0f, total);
            for (int i = 0; i < m_entries.Count; i++)
            {
                if (m_weights[i] <= 0f)
                {
                    continue;
                }

                if (ticket < m_weights[i])
                {
                    return m_entries[i];
                }

                ticket -= m_weights[i];
            }

            // Random.Range can return its max: the last entry with a weight wins.
            for (int i = m_entries.Count - 1; i >= 0; i--)
            {
                if (m_weights[i] > 0f)
                {
                    return m_entries[i];
                }
            }

            return default(T);
        }
    }
}
