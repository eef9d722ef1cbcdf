/*
 * On the first request, builds a lookup from bubble type id to prefab out of the serialized pairs,
 * then answers every request from it; an unknown id logs an error and returns null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// The table of every bubble type id and its prefab.
    /// </summary>
    [CreateAssetMenu]
    public class BubbleDatabase : ScriptableObject, IBubbleDatabase
    {
        [Serializable]
        public class BubbleTypePrefabPair
        {
            public int bubbleType;
            public GameObject prefab;
        }

        [SerializeField]
        private BubbleTypePrefabPair[] m_bubbles;

        /// <summary>
        /// Stays null until the first GetBubblePrefab call. Once built, later changes to m_bubbles
        /// are not seen.
        /// </summary>
        private Dictionary<int, GameObject> m_prefabsByType;

        public GameObject GetBubblePrefab(int bubbleType)
        {
            if (m_prefabsByType == null)
            {
                m_prefabsByType = new Dictionary<int, GameObject>();
                if (m_bubbles != null)
                {
                    foreach (var pair in m_bubbles)
                    {
                        // With duplicate ids the last pair in the array wins, because the indexer
                        // overwrites.
                        m_prefabsByType[pair.bubbleType] = pair.prefab;
                    }
                }
            }

            GameObject prefab;
            if (!m_prefabsByType.TryGetValue(bubbleType, out prefab))
            {
                LogIt.Error("BubbleDatabase", "No bubble prefab for bubble type " + bubbleType);
                return null;
            }
            return prefab;
        }
    }
}
