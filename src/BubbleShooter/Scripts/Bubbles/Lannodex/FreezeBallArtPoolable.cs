/*
 * Art component exposing a serialized freeze effect object, which FreezeBallBubble hides at spawn
 * and reveals during its cast.
 */
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class FreezeBallArtPoolable : BubbleArtPoolable {

        [SerializeField]
        private GameObject m_freezeBubbleEffect;

        public GameObject FreezeBubbleEffect {
            get { return m_freezeBubbleEffect; }
        }

    }
}
