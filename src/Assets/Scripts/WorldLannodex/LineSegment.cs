using System;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// One straight piece of an aim line, with its distance from the line's origin.
    /// </summary>
    [Serializable]
    public class LineSegment
    {
        public Vector2 startPoint;
        public Vector2 endPoint;
        public Vector2 normalizedDirection;
        public float length;
        public float startDistance;
    }
}
