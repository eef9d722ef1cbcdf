/*
 * Draws line markers beside the board's rows every SegmentSize rows, parented to this object,
 * which follows the bubble container in LateUpdate. Init subscribes to BoardSizeChanged and waits
 * five frames before the first draw so the board has settled. After that, toggling isVisible,
 * changing SegmentSize or resizing the board each rebuild the markers. The board must be assigned
 * before Init.
 */
namespace QuameVio.BubbleShooter.LevelEditor
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Will show visual separators in the level editor between (chunks of) segments.
    /// </summary>
    public class SegmentSeparator : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_linePrefab;

        private const float Y_OFFSET = -0.45f;
        private const float X_OFFSET = 5.18f;
        private const float Y_OFFSET_GHOST_HOUSE = -0.92f;
        private const float X_OFFSET_GHOST_HOUSE = 4.5f;

        public IBoard board { get; set; }
        private bool m_isVisible;
        /// <summary>
        /// Setting true redraws and setting false clears, even when the value is unchanged.
        /// </summary>
        public bool isVisible
        {
            get
            {
                return m_isVisible;
            }
            set
            {
                m_isVisible = value;

                if (m_isVisible)
                {
                    this.Redraw();
                }
                else
                {
                    this.Clear();
                }
            }
        }

        private int m_segmentSize = 10;
        private List<GameObject> m_Instances = new List<GameObject>();

        private void OnDestroy()
        {
            if (this.board != null)
            {
                board.BoardSizeChanged -= OnBoardSizeChanged;
            }
        }

        public void Init()
        {
            // Removing before adding keeps a repeated Init from subscribing twice.
            board.BoardSizeChanged -= OnBoardSizeChanged;
            board.BoardSizeChanged += OnBoardSizeChanged;

            m_Instances.Clear();

            StartCoroutine(this.WaitThenDisplay());
        }

        private IEnumerator WaitThenDisplay()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            // now refresh it after the initialize so we can place it properly
            this.isVisible = this.isVisible;
        }

        private void LateUpdate()
        {
            this.transform.position = board.bubbleContainer.transform.position;
        }

        /// <summary>
        /// Redraw the segment separator indicators based off of segment size.
        /// </summary>
        public void Redraw()
        {
            Clear();

            if (!isVisible)
            {
                return;
            }

            int rowsSinceLastSegmentMarker = 0;
            for (int row = board.firstOccupiedRow; row < board.lastOccupiedRow; row++)
            {
                rowsSinceLastSegmentMarker++;
                int actualRowIndex = row;
                bool needsSegmentMarker = false;
                if (rowsSinceLastSegmentMarker >= SegmentSize)
                {
                    rowsSinceLastSegmentMarker = 0;
                    needsSegmentMarker = true;
                }

                if (row == board.firstOccupiedRow)
                {
                    needsSegmentMarker = true;
                    // The first marker sits one row above the first occupied row, so it lies above
                    // the top row of bubbles.
                    actualRowIndex--;
                }

                if (needsSegmentMarker)
                {
                    var obj = UnityEngine.Object.Instantiate(m_linePrefab);

                    // set local position without taking into account bubble container x for determining row x position,
                    // then set given the bubble container's board position if available.
                    VectorHex rowHex = VectorHex.FromColumnRowCoordinates(0, actualRowIndex);

                    Vector2 rowPosition = board.GetLocalPosition(rowHex);
                    obj.transform.parent = this.transform;
                    // The world position comes from the row's board-local position plus the
                    // container's position. The fixed offsets are then added in this object's
                    // local space.
                    obj.transform.position = rowPosition + (Vector2)board.bubbleContainer.transform.position;
                    obj.transform.localPosition = obj.transform.localPosition + new Vector3(X_OFFSET, Y_OFFSET, 0);

                    m_Instances.Add(obj);
                }
            }
        }

        /// <summary>
        /// Object.Destroy is deferred to the end of the frame, but the list is emptied at once so
        /// the next Redraw starts fresh.
        /// </summary>
        public void Clear()
        {
            if (m_Instances.Count > 0)
            {
                foreach (var obj in m_Instances)
                {
                    UnityEngine.Object.Destroy(obj);
                }
            }

            m_Instances.Clear();
        }

        /// <summary>
        /// the size we should expect are any reasonable ints, unlike bubble size which will be a float
        /// </summary>
        public int SegmentSize
        {
            get { return m_segmentSize; }
            // A new size redraws immediately. It stays visible-aware because Redraw returns early
            // when hidden.
            set
            {
                m_segmentSize = value;

                Redraw();
            }
        }

        private void OnBoardSizeChanged(int col, int row)
        {
            Redraw();
        }
    }
}
