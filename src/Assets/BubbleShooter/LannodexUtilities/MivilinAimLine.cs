/*
 * Draws the shooter's aim line through a MivilinLine when one is assigned, tinting it each frame
 * with the solid, gradient and end-gradient colours looked up for the current bubble colour mask;
 * without one it falls back to the base aim line. In non-static aim mode, SetWorldSpacePoints
 * shortens the trajectory's last segment before passing it on, and for short trajectories computes
 * an impact point and grid cell for the default impact aim line to draw. m_hasLastPoint and
 * m_lastPoint record the last drawn impact, and Clear, ClearImpacts and the isDisabled setter
 * reset them and erase the marker.
 */
using HutongGames.PlayMaker;
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class MivilinAimLine : AimLine
    {
        /// <summary>
        /// Pairs a bubble colour mask with a Unity gradient; arrays of these are set in the
        /// inspector and looked up by mask through the lazy dictionaries below.
        /// </summary>
        [Serializable]
        public class GradientColorUnityColorPair
        {
            [BitMask(typeof(BubbleColorMask))]
            public BubbleColorMask m_colorMask;
            public Gradient m_unitygradientColor;

            public GradientColorUnityColorPair(BubbleColorMask colorMask, Gradient color)
            {
                m_colorMask = colorMask;
                m_unitygradientColor = color;
            }
        }

        [SerializeField]
        private MivilinLine m_mivilinLine;
        [SerializeField]
        private GradientColorUnityColorPair[] m_gradientcolorPairsArray;
        [SerializeField]
        private BubbleLauncher m_bubbleLauncher;
        [SerializeField]
        private BaseImpactAimline m_defaultImpactAimLine;

        /// <summary>
        /// Built from m_gradientcolorPairsArray on first access and then cached: Dictionary.Add
        /// throws if two entries share a mask, and later edits to the array are not picked up.
        /// </summary>
        protected Dictionary<int, GradientColorUnityColorPair> gradientcolorPairsDict
        {
            get
            {
                if (m_gradientcolorPairsDict == null)
                {
                    m_gradientcolorPairsDict = new Dictionary<int, GradientColorUnityColorPair>();
                    foreach (GradientColorUnityColorPair pair in m_gradientcolorPairsArray)
                    {
                        m_gradientcolorPairsDict.Add((int)pair.m_colorMask, pair);
                    }
                }

                return m_gradientcolorPairsDict;
            }
        }

        private bool m_hasLastPoint;
        /// <summary>
        /// -9999 on both axes is the reset value, also written by ClearImpacts, that a new
        /// trajectory end is compared against.
        /// </summary>
        private Vector2 m_lastPoint = new Vector2(-9999, -9999);
        private Dictionary<int, GradientColorUnityColorPair> m_gradientcolorPairsDict;

        /// <summary>
        /// Passed to GetNearestAvailableIndexFromLocalPoint as its list of bubble types to ignore.
        /// </summary>
        readonly List<int> m_ignoredBubbleTypes = new List<int>() { 91 };
        [SerializeField]
        private GradientColorUnityColorPair[] m_endgradientcolorPairsArray;
        private Dictionary<int, GradientColorUnityColorPair> m_endgradientcolorPairsDict;
        /// <summary>
        /// Same lazy build as gradientcolorPairsDict, from m_endgradientcolorPairsArray, feeding
        /// MivilinLine.endGradientColor.
        /// </summary>
        protected Dictionary<int, GradientColorUnityColorPair> endgradientcolorPairsDict
        {
            get
            {
                if (m_endgradientcolorPairsDict == null)
                {
                    m_endgradientcolorPairsDict = new Dictionary<int, GradientColorUnityColorPair>();
                    foreach (GradientColorUnityColorPair pair in m_endgradientcolorPairsArray)
                    {
                        m_endgradientcolorPairsDict.Add((int)pair.m_colorMask, pair);
                    }
                }

                return m_endgradientcolorPairsDict;
            }
        }

        /// <summary>
        /// Only the setter is overridden: it writes 1 or 0 into the beam material's _Disable float,
        /// and disabling also removes the impact marker.
        /// </summary>
        public override bool isDisabled
        {
            set
            {
                if (m_mivilinLine != null
                    && m_mivilinLine.SharedBeamMaterial != null)
                {
                    m_mivilinLine.SharedBeamMaterial.SetFloat("_Disable", (value) ? 1 : 0);
                }

                if (value)
                {
                    ClearImpacts();
                }
            }
        }

        override protected void Update()
        {
            // Without a MivilinLine the base aim line handles the frame instead.
            if (m_mivilinLine == null)
            {
                base.Update();
                return;
            }

            // With no main camera nothing is drawn this frame.
            if (!Camera.main)
            {
                return;
            }

            // All three lookups index by the current bubble mask, so every mask in play needs an
            // entry in the base colour pairs and in both gradient arrays, or the indexer throws
            // KeyNotFoundException.
            ColorUnityColorPair _colorpair = colorPairsDict[(int)currentBubbleColorMask];
            m_mivilinLine.color = _colorpair.m_unityColor;

            GradientColorUnityColorPair _gradientcolorpair = gradientcolorPairsDict[(int)currentBubbleColorMask];
            m_mivilinLine.gradientColor = _gradientcolorpair.m_unitygradientColor;
            GradientColorUnityColorPair _gradientendcolorpair = endgradientcolorPairsDict[(int)currentBubbleColorMask];
            m_mivilinLine.endGradientColor = _gradientendcolorpair.m_unitygradientColor;
            m_mivilinLine.points = points;
        }

        public override void SetWorldSpacePoints(Vector2[] points)
        {
            // Static mode passes the points straight to the base class and skips both the
            // shortening and the impact handling below.
            if (m_bubbleLauncher.aimLineMode == BubbleLauncher.AimLineMode.Static)
            {
                base.SetWorldSpacePoints(points);
                return;
            }

            if (points.Length >= 2)
            {
                List<Vector2> _pointList = new List<Vector2>();
                // Copies every point except the last, which is replaced by a pulled-back point.
                for (int i = 0; i < points.Length - 1; i++)
                {
                    _pointList.Add(new Vector2(points[i].x, points[i].y));
                }

                Vector2 _normalizedDirection = points[points.Length - 1] - points[points.Length - 2];
                _normalizedDirection.Normalize();
                // Moves the end back along the final segment by two cell radii; e.g. a final
                // segment pointing (0,1) with cellRadius 0.5 turns an end at (x, 5) into (x, 4).
                Vector2 _lastPoint = points[points.Length - 1] - _normalizedDirection * m_bubbleLauncher.board.cellRadius * 2;
                _pointList.Add(_lastPoint);
                base.SetWorldSpacePoints(_pointList.ToArray());
                // Red debug lines show the shortened path in the Scene view.
                for (int i = 1; i < _pointList.Count; i++)
                {
                    Debug.DrawLine(_pointList[i - 1], _pointList[i], Color.red);
                }
            }
            else
            {
                base.SetWorldSpacePoints(points);
            }

            // The impact handling below runs only when both the x and the y of the trajectory end
            // differ from m_lastPoint.
            if (points[points.Length - 1].x != m_lastPoint.x
                && points[points.Length - 1].y != m_lastPoint.y)
            {
                // Trajectories of four or more points clear the impact marker instead of drawing
                // one.
                if (points.Length < 4)
                {
                    m_hasLastPoint = true;
                    m_lastPoint = new Vector2(points[points.Length - 1].x, points[points.Length - 1].y);
                    Vector2 _normalizedDirection = points[points.Length - 1] - points[points.Length - 2];
                    _normalizedDirection.Normalize();
                    // The impact point sits one cell radius back from the end, half the line's
                    // pull-back; with the same example an end at (x, 5) gives (x, 4.5).
                    Vector2 _impactPoint = points[points.Length - 1] - _normalizedDirection * m_bubbleLauncher.board.cellRadius;

                    // For a ColorClearBoosterBubble with a bubble being hit, the hit bubble's
                    // position replaces the computed point.
                    if (m_bubbleLauncher.bubbleQueue.activeBubble is ColorClearBoosterBubble
                        && bubbleBeingHit != null)
                    {
                        _impactPoint = bubbleBeingHit.gameObject.transform.position;
                    }

                    VectorHex _impactHexIndex = m_bubbleLauncher.board.GetIndexFromWorldPoint(_impactPoint);
                    // If the point maps to no valid cell, a MivilinBoard searches for the nearest
                    // available index; on other boards the invalid index is kept, and a failed
                    // search is only logged before drawing goes ahead.
                    if (!m_bubbleLauncher.board.IsValidGridPosition(_impactHexIndex))
                    {
                        MivilinBoard _mivilinBoard = m_bubbleLauncher.board as MivilinBoard;
                        if (_mivilinBoard != null && !_mivilinBoard.GetNearestAvailableIndexFromLocalPoint(_impactPoint, m_ignoredBubbleTypes, out _impactHexIndex))
                        {
                            LogIt.Error(this, "Cannot get board position from Aimline impact.");
                        }
                    }
                    // Receives the original, unshortened points.
                    m_defaultImpactAimLine.DrawImpactAimline(m_bubbleLauncher, points, _impactPoint, _impactHexIndex);
                }
                else
                {
                    ClearImpacts();
                }
            }
        }

        public override void Clear()
        {
            base.Clear();
            // Impacts are cleared only if one was drawn since the last reset, avoiding a redundant
            // ClearImpactAimline call.
            if (m_hasLastPoint)
            {
                ClearImpacts();
            }
        }

        /// <summary>
        /// Resets the stored impact so the next trajectory end is compared against the reset
        /// values, then asks the default impact aim line to erase its marker.
        /// </summary>
        private void ClearImpacts()
        {
            m_hasLastPoint = false;
            m_lastPoint = new Vector2(-9999, -9999);
            m_defaultImpactAimLine.ClearImpactAimline(m_bubbleLauncher);
        }
    }
}
