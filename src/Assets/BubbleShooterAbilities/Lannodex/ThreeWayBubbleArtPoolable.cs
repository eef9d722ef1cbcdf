/*
 * Art component for the three-way blast bubble that exposes three serialized anchors. The bubble's
 * pop animation places its blast effect at one of them, chosen by BlastIndex.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class ThreeWayBubbleArtPoolable : BubbleArtPoolable
    {
        [SerializeField] private Transform m_topPosition;

        public Transform TopPosition
        {
            get { return m_topPosition; }
        }
        [SerializeField] private Transform m_leftPosition;

        public Transform LeftPosition
        {
            get { return m_leftPosition; }
        }
        [SerializeField] private Transform m_rightPosition;

        public Transform RightPosition
        {
            get { return m_rightPosition; }
        }
    }
}
