using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// The launcher's aim line: keeps the trajectory points and the colour of the bubble about to be shot,
    /// and draws them with a NormalAimLine (dots moving along the line).
    /// </summary>
    public class AimLine : MonoBehaviour
    {
        [SerializeField]
        private NormalAimLine m_normalAimLine;

        [SerializeField]
        private ColorUnityColorPair[] m_colorPairsArray;

        private Dictionary<int, ColorUnityColorPair> m_colorPairsDict;
        private bool m_isDisabled;

        protected Dictionary<int, ColorUnityColorPair> colorPairsDict
        {
            get
            {
                if (m_colorPairsDict == null)
                {
                    m_colorPairsDict = new Dictionary<int, ColorUnityColorPair>();
                    if (m_colorPairsArray != null)
                    {
                        foreach (ColorUnityColorPair pair in m_colorPairsArray)
                        {
                            m_colorPairsDict[(int)pair.m_colorMask] = pair;
                        }
                    }
                }

                return m_colorPairsDict;
            }
        }

        /// <summary>
        /// World space points of the trajectory; null when there is nothing to draw.
        /// </summary>
        protected Vector3[] points { get; private set; }

        public BubbleColorMask currentBubbleColorMask { get; private set; }

        /// <summary>
        /// The board bubble the trajectory ends on, if any.
        /// </summary>
        public IBubble bubbleBeingHit { get; set; }

        /// <summary>
        /// True when the launcher shows the basic (one bounce) aim line.
        /// </summary>
        public bool isNormal { get; set; }

        public virtual bool isDisabled
        {
            get { return m_isDisabled; }
            set { m_isDisabled = value; }
        }

        public void SetColorMask(BubbleColorMask colorMask)
        {
            currentBubbleColorMask = colorMask;
        }

        public virtual void SetWorldSpacePoints(Vector2[] worldSpacePoints)
        {
            var newPoints = new Vector3[worldSpacePoints.Length];
            for (int i = 0; i < worldSpacePoints.Length; i++)
            {
                newPoints[i] = worldSpacePoints[i];
            }
            points = newPoints;
        }

        public virtual void Clear()
        {
            points = null;
            bubbleBeingHit = null;
        }

        protected virtual void Update()
        {
            if (m_normalAimLine == null)
            {
                return;
            }

            ColorUnityColorPair colorPair;
            if (colorPairsDict.TryGetValue((int)currentBubbleColorMask, out colorPair))
            {
                m_normalAimLine.color = colorPair.m_unityColor;
            }
            m_normalAimLine.points = isDisabled ? null : points;
        }
    }
}
