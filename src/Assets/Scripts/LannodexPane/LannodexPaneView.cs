/*
 * Shows a scrollable grid of NPC entries backed by an ILannodexPaneViewModel, and centers on a
 * newly unlocked entry. Each refresh makes the pane opaque, hooks up the info button and rebuilds
 * one NpcItemView per entry, sorted unlocked first and then by localized name. It waits for each
 * item to finish initializing before building the next one. Creation records the recently unlocked
 * item, if badging is on, and CenterOnLastUnlocked then scrolls to it, plays its unlock sequence
 * and clears the record. HidePane reverses this by making the pane transparent, stopping
 * coroutines, destroying the items and unhooking the button.
 */
using System.Collections;
using System.Collections.Generic;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class LannodexPaneView : BaseView<ILannodexPaneViewModel>
    {
        /// <summary>
        /// Visibility is switched by setting this group's alpha to 0 or 1 rather than by
        /// deactivating objects.
        /// </summary>
        [SerializeField] private CanvasGroup m_actualLannodexPaneCG;
        [SerializeField] private RectTransform m_gridParent;
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private ContentSizeFitter m_contentSizeFitter;
        [SerializeField] private Button m_infoButton;
        [SerializeField] private NpcItemView m_npcItemView;

        /// <summary>
        /// Null until the first build, and emptied whenever the items are destroyed on hide or
        /// rebuild.
        /// </summary>
        private List<NpcItemView> mivilinItems;
        /// <summary>
        /// Set during creation and read and reset to null by CenterOnLastUnlocked, so it only lives
        /// between a build and the centering that follows it.
        /// </summary>
        private NpcItemView m_lastRecentlyUnlockedMivilin;

        private void Start()
        {
            // Start runs only once, so this hides the object at startup only; later activations
            // are not undone here.
            gameObject.SetActive(false);
        }

        public void HidePane()
        {
            m_actualLannodexPaneCG.alpha = 0;
            RemoveAllLannodex();
            if (m_infoButton)
            {
                m_infoButton.onClick.RemoveListener(ViewModel.InfoButtonClicked);
            }
            
        }

        private void RemoveAllLannodex()
        {
            // Stopping coroutines first keeps a running CreateMivilinViews from adding items while
            // the list is being emptied, and keeps DelayScrollActivation from re-enabling
            // scrolling after the pane is hidden.
            StopAllCoroutines();
            if (mivilinItems != null && mivilinItems.Count > 0)
            {
                for (int index = 0; index < mivilinItems.Count; index++)
                {
                    Destroy(mivilinItems[index].gameObject);
                }

                mivilinItems.Clear();
            }

        }

        private IEnumerator SetDisplayRoutine()
        {
            if (m_infoButton)
            {
                m_infoButton.onClick.AddListener(ViewModel.InfoButtonClicked);
            }
           
            m_actualLannodexPaneCG.alpha = 1;

            // Centering must wait until every item exists and the content has been resized, so the
            // nested routine is awaited.
            yield return StartCoroutine(CreateMivilinViews());

            CenterOnLastUnlocked();
        }

        private List<LannodexPaneViewModel.LannodexItemData> GetSortedLannodexList(List<LannodexPaneViewModel.LannodexItemData> unsortedList)
        {
            // The sort runs on a copy, so the view model's own list keeps its order.
            List<LannodexPaneViewModel.LannodexItemData> sortedList = new List<LannodexPaneViewModel.LannodexItemData>(unsortedList);

            sortedList.Sort(new LannodexSorter());

            return sortedList;
        }

        private IEnumerator CreateMivilinViews()
        {
            if (mivilinItems != null)
            {
                for (int index = 0; index < mivilinItems.Count; index++)
                {
                    Destroy(mivilinItems[index].gameObject);
                }

                mivilinItems.Clear();
            }
            else
            {
                mivilinItems = new List<NpcItemView>();
            }

            List<LannodexPaneViewModel.LannodexItemData> sortedLannodexList = GetSortedLannodexList(ViewModel.LannodexList);

            for (int index = 0; index < sortedLannodexList.Count; index++)
            {
                LannodexPaneViewModel.LannodexItemData tempLannodexItemData = sortedLannodexList[index];

                // Each item is parented under the grid, and its local position is reset to zero.
                NpcItemView tempItemView = Instantiate(m_npcItemView, Vector3.zero, Quaternion.identity, m_gridParent);
                tempItemView.transform.localPosition = Vector3.zero;

                // Each item gets its own callback that passes placement requests on to the pane
                // view model.
                System.Action<Vector3, string> npcPlaceAction = (position, npcId) =>
                {
                    ViewModel.PlaceMivilin(position, npcId);
                };

                bool isRecentlyUnlocked = false;
                if (tempLannodexItemData.isUnlocked)
                {
                    // Only an unlocked entry can count as recently unlocked. If its id matches,
                    // the item is flagged, and it is also kept for centering when ShouldBadge is
                    // true.
                    isRecentlyUnlocked = ViewModel.RecentlyUnlockedMivilinId == tempLannodexItemData.mivilinId;
                    if (isRecentlyUnlocked && ViewModel.ShouldBadge)
                    {
                        m_lastRecentlyUnlockedMivilin = tempItemView;
                    }
                }

                NpcItemViewModel tempItemViewModel = new NpcItemViewModel(tempLannodexItemData.mivilinData, tempLannodexItemData.mivilinData.price, tempLannodexItemData.isStored, tempLannodexItemData.isUnlocked, false, isRecentlyUnlocked, tempLannodexItemData.isSeenByPlayer, npcPlaceAction, null);

                tempItemView.ViewModel = tempItemViewModel;

                mivilinItems.Add(tempItemView);

                // Items are built one at a time. The next one starts only after this item's view
                // model reports IsInitDone, so creation stalls if that never becomes true.
                yield return new WaitWhile(() =>
                {
                    return !tempItemViewModel.IsInitDone;
                });

                if (m_contentSizeFitter)
                {
                    // Turning the fitter off and on again makes it recompute the content size
                    // after each item is added.
                    m_contentSizeFitter.enabled = false;
                    m_contentSizeFitter.enabled = true;
                }
            }
        }

        private void CenterOnLastUnlocked()
        {
            // Vertical scrolling is off while centering. It is turned back on 0.8 seconds later
            // when an item was centered, or right away when there was none.
            DeactivateScrollView();
            if (m_lastRecentlyUnlockedMivilin != null)
            {
                CenterOnItem(m_lastRecentlyUnlockedMivilin.transform);
                m_lastRecentlyUnlockedMivilin.ShowUnlockSequence();
                StartCoroutine(DelayScrollActivation());
            }
            else
            {
                ActiveScrollView();
            }
            // Clearing the record means a later refresh centers only on an item found during that
            // refresh's build.
            m_lastRecentlyUnlockedMivilin = null;
        }

        private IEnumerator DelayScrollActivation()
        {
            yield return new WaitForSeconds(0.8f);
            if (scrollRect != null)
            {
                scrollRect.vertical = true;
            }
        }

        private void ActiveScrollView()
        {
            if (scrollRect != null)
            {
                scrollRect.vertical = true;
            }
        }

        private void DeactivateScrollView()
        {
            if (scrollRect != null)
            {
                scrollRect.vertical = false;
            }
        }

        private void CenterOnItem(Transform target)
        {
            // Calculate how far off we are from centering and move the content there.
            var yOffset = -target.position.y;
            // Moving the content by the target's negative world y puts the target at world y = 0.
            scrollRect.content.position += Vector3.up * yOffset;

            // Limit the content from scrolling out of the scrollview by
            //      checking how far it can be over/undershot from the bounds of its
            //      parent scrollview.

            // Spot of inspiration:
            //      http://answers.unity3d.com/questions/1073619/check-if-ui-element-is-within-a-scroll-view.html
            var viewportBounds = new Bounds(scrollRect.GetComponent<RectTransform>().rect.center, scrollRect.GetComponent<RectTransform>().rect.size);

            // these values will later determine the screen coords for the corners of content (the grid layout)
            Vector3 minCoords = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 maxCoords = new Vector3(float.MinValue, float.MinValue, float.MinValue);

            // create a rect to get the 4 corners of the scroll view content (the grid layout)
            Matrix4x4 viewportLocalToWorld = scrollRect.GetComponent<RectTransform>().worldToLocalMatrix;
            var contentCorners = new Vector3[4];
            scrollRect.content.GetWorldCorners(contentCorners);

            for (int j = 0; j < 4; j++)
            {
                // The matrix maps world to local despite its name, so the corners end up in the
                // scroll rect's local space, the same space as viewportBounds.
                Vector3 viewportLocalPos = viewportLocalToWorld.MultiplyPoint3x4(contentCorners[j]);
                minCoords = Vector3.Min(viewportLocalPos, minCoords);
                maxCoords = Vector3.Max(viewportLocalPos, maxCoords);
            }

            // again, the corner coordinates of the scroll view content
            var contentBounds = new Bounds(minCoords, Vector3.zero);
            contentBounds.Encapsulate(maxCoords);

            // minCoords and maxCoords are a place holder for our x,y position in 'content-space' coords, reset them
            minCoords = contentBounds.min;
            maxCoords = contentBounds.max;

            // move content up if it overshoots the scrollview bottom
            if (minCoords.y > viewportBounds.min.y)
            {
                // Example: if the content's bottom is at -100 and the viewport's bottom is at
                // -300, deltaY is 200. The content then moves down 200, so its bottom meets the
                // viewport's bottom.
                float deltaY = minCoords.y - viewportBounds.min.y;
                scrollRect.content.anchoredPosition -= Vector2.up * deltaY;
            }

            // move content down if it overshoots the scrollview top
            else if (maxCoords.y < viewportBounds.max.y)
            {
                // Because this is an else-if, only one edge is corrected, and the top is checked
                // only when the bottom leaves no gap.
                float deltaY = viewportBounds.max.y - maxCoords.y;
                scrollRect.content.anchoredPosition += Vector2.up * deltaY;
            }
        }

        protected override void RefreshView()
        {
            // Each refresh starts a new display routine, which adds the info button listener again
            // and rebuilds every item.
            StartCoroutine(SetDisplayRoutine());
        }

        protected override void RefreshProperty(string key)
        {
            // Every property change, whatever the key, triggers a full refresh.
            RefreshView();
        }

        private class LannodexSorter : IComparer<LannodexPaneViewModel.LannodexItemData>
        {
            /// <summary>
            /// Null entries sort last and unlocked entries come before locked ones. Ties are broken
            /// by string.Compare on the localized names, which is culture-sensitive. Example: an
            /// unlocked "Zed" comes before a locked "Abe", while two unlocked entries "Bo" and "Al"
            /// sort as Al, then Bo.
            /// </summary>
            public int Compare(LannodexPaneViewModel.LannodexItemData x, LannodexPaneViewModel.LannodexItemData y)
            {
                if (x == null && y == null)
                    return 0;
                if (x != null && y == null)
                    return -1;
                if (x == null)
                    return 1;

                bool isUnlockedX = x.isUnlocked;
                bool isUnlockedY = y.isUnlocked;

                if (isUnlockedX != isUnlockedY)
                    return !isUnlockedX ? 1 : -1;

                var mivilinDatabase = MivilinDatabase.Instance;
                var npcNameX = mivilinDatabase.GetLocalizedName(x.mivilinId);
                var npcNameY = mivilinDatabase.GetLocalizedName(y.mivilinId);

                return string.Compare(npcNameX, npcNameY);
            }
        }

    }
}
