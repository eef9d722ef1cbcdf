/*
 * Lets a level-editor button cycle a bubble color choice on pointer clicks: left click steps
 * forward and right click steps backward through the keys of the icons dictionary, wrapping at
 * either end. Setting activeColorMask does the visible work: it raises ColorChangedEvent, hides
 * the old icon and shows the new one, updates the label and resyncs activeIndex, but only when the
 * value actually changes. Awake must run before any click, since it builds the colors list that
 * activeIndex walks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using FullInspector;

/*
- Left click - Cycle through colors
- Right click - Cycle backwards through colors
 */
namespace QuameVio.BubbleShooter.LevelEditor {
    /// <summary>
    /// ### provides interface to cycle through bubble colors
    /// </summary>
    public class StartingBubbleButton : BaseBehavior, IPointerClickHandler {
        #region Event Handler Boilerplate
        /// <summary>
        /// Starts with an empty delegate so the event can be raised without a null check when
        /// nothing has subscribed.
        /// </summary>
        public event Action<BubbleColorMask> ColorChangedEvent = delegate { };
        #endregion
        public Dictionary<BubbleColorMask, GameObject> icons;
        public Text colorName;
        private BubbleColorMask m_activeColorMask;
        public BubbleColorMask activeColorMask {
            get {
                return m_activeColorMask;
            }
            set {
                var previous = m_activeColorMask;
                m_activeColorMask = value;

                if (previous != m_activeColorMask) {
                    ColorChangedEvent(m_activeColorMask);

                    if (activeIcon != null) {
                        activeIcon.SetActive(false);
                    }

                    GameObject icon = null;
                    if (icons.TryGetValue(activeColorMask, out icon)) {
                        activeIcon = icons[activeColorMask];
                        activeIcon.SetActive(true);
                    } else {
                        Debug.LogError("Unable to find icon for " + activeColorMask);
                    }

                    colorName.text = m_activeColorMask == BubbleColorMask.None ? "RANDOM"
                        : m_activeColorMask.ToString().ToUpper();

                    // Recomputes activeIndex from the mask so a value set directly from outside
                    // keeps click cycling in step; if the mask is not among the keys, activeIndex
                    // keeps its old value.
                    var index = 0;
                    foreach (BubbleColorMask mask in colors) {
                        if (mask == m_activeColorMask) {
                            activeIndex = index;
                        }
                        ++index;
                    }
                }
            }
        }
        private GameObject activeIcon;

        private List<BubbleColorMask> colors;
        private int activeIndex;

        protected override void Awake() {
            base.Awake();

            colors = new List<BubbleColorMask>();
            // Cycle order is the dictionary's key enumeration order, so a color with no icon entry
            // can never be reached by clicking.
            foreach (var mask in icons.Keys) {
                colors.Add(mask);
            }

            // The setter only reacts when the value differs from the field, which starts at the
            // enum's default value.
            activeColorMask = BubbleColorMask.None;
        }

        private void OnLeftClick(PointerEventData eventData) {
            // With three colors and activeIndex 2, the increment gives 3, which wraps to 0.
            ++activeIndex;

            if (activeIndex >= colors.Count) {
                activeIndex = 0;
            }

            activeColorMask = colors[activeIndex];
        }

        private void OnRightClick(PointerEventData eventData) {
            --activeIndex;
            // From index 0 a right click wraps to colors.Count - 1, the last color.
            if (activeIndex < 0) {
                activeIndex = (colors.Count - 1);
            }

            activeColorMask = colors[activeIndex];
        }

        /// <summary>
        /// Clicks from any other button, such as middle, are ignored.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) {
            if (eventData.button == PointerEventData.InputButton.Left) {
                OnLeftClick(eventData);
            } else if (eventData.button == PointerEventData.InputButton.Right) {
                OnRightClick(eventData);
            }
        }
    }
}
