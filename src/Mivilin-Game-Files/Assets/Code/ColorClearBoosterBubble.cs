/*
 * Defines a bubble whose layer property always returns 2 and which shows its own art on spawn. It
 * also exposes its pop-effect prefabs keyed by color, building that lookup from the serialized
 * pairs the first time it is read.
 */
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class ColorClearBoosterBubble : BaseBubble
    {
        [SerializeField] private GameObject m_artPrefab;
        [SerializeField] private ColorGameObjectPair[] popEffectPrefabPairs;

        public override int layer => 2;


        private Dictionary<BubbleColorMask, ColorGameObjectPair> m_popEffectPrefabs;
        public Dictionary<BubbleColorMask, ColorGameObjectPair> PopEffectPrefabs
        {
            get
            {
                // Built lazily and then cached, so edits to the serialized array after the first
                // read are not seen.
                if (m_popEffectPrefabs == null)
                {
                    m_popEffectPrefabs = new Dictionary<BubbleColorMask, ColorGameObjectPair>();

                    foreach (ColorGameObjectPair pair in popEffectPrefabPairs)
                    {
                        // Add throws on a repeated key, so each color may appear in only one pair.
                        m_popEffectPrefabs.Add(pair.color, pair);
                    }
                }
                return m_popEffectPrefabs;
            }
        }

        public override void OnSpawn()
        {
            // The art is placed before the base spawn logic runs.
            SetArt(m_artPrefab, artPlacement);
            base.OnSpawn();
        }
    }
}
