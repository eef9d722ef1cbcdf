/*
 * Shows decoration items for a set of location sub-tabs and rebuilds that display from the view
 * model on every refresh. RefreshView starts SetDisplayRoutine, which wires the header buttons,
 * picks the starting location and invokes that tab's click listener. HandleTabButtonClickEvent
 * then clears the grid and starts CreateDecorationViews, which sorts the location's items,
 * instantiates one NpcItemView per item a frame at a time and finally centres on any recently
 * unlocked item. The purchase FTUE methods use a second copy of the "MivilinHousePinkDecor" item
 * and a fake purchase button, so they only act after CreateDecorationViews has built that copy.
 * HidePane removes the listeners SetDisplayRoutine added and destroys the grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Eccentric;
using Functunatic;
using QuameVio.Analytics;
using QuameVio.AssetBundleManagement;
using QuameVio.Commerce;
using QuameVio.Frameworks.Audio;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex.Collection;
using QuameVio.ToolTips;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
// using AudioManager = global::AudioManager; (the alias clashes with the global class it names)
using DecorationItemData = DecorationsPaneViewModel.DecorationItemData;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Both RefreshView and RefreshProperty rebuild every tab, so no single field is ever updated
	/// on its own.
	/// </summary>
	public class DecorationsPaneView : BaseView<IDecorationsPaneViewModel>
	{
		/// <summary>
		/// Inspector-set widgets for one location tab. Being a struct, each copy kept in
		/// m_currentLocationDecorationObject or captured by a listener is a separate value, but the
		/// references inside all point at the same scene objects.
		/// </summary>
		[Serializable]
		private struct LocationDecorationUIObject
		{
			public string locationId;
			public GameObject activeTabObject;
			public Button tabButton;
			public GameObject badgeObject;
			public Text badgeNumberText;
			public Animator lockAnimator;
			public RectTransform rectTransform;
		}
		
		private class DecorationsSorter : IComparer<DecorationItemData>
		{
			/// <summary>
			/// Order is stored items first, then unlocked ones, then localized name through
			/// string.Compare, with nulls at the end. A stored, locked item sorts ahead of an
			/// unstored, unlocked one because isStored is checked first.
			/// </summary>
			public int Compare(DecorationItemData x, DecorationItemData y)
			{
				if (x == null && y == null)
				{
					return 0;
				}

				if (x != null && y == null)
				{
					return -1;
				}

				// Here y is non-null, because the cases where both are null or only y is null
				// returned above.
				if (x == null)
				{
					return 1;
				}

				if (x.isStored != y.isStored)
				{
					return x.isStored ? -1 : 1;
				}

				if (x.isUnlocked != y.isUnlocked)
				{
					return x.isUnlocked ? -1 : 1;
				}
				
				// Both names are looked up again on every comparison, not once per item.
				MivilinDatabase mivilinDB = MivilinDatabase.Instance;
				string thisName = mivilinDB.GetLocalizedName(x.decorationId);
				string otherName = mivilinDB.GetLocalizedName(y.decorationId);

				return string.Compare(thisName, otherName);
			}
		}

		[SerializeField] private CanvasGroup m_decorationsPaneCG;
		[SerializeField] private RectTransform m_gridParent;
		[SerializeField] private ScrollRect scrollRect;
		[SerializeField] private ScrollRect m_bottomScrollRect;
		[SerializeField] private ContentSizeFitter m_contentSizeFitter;
		[SerializeField] private Button m_infoButton;
		/// <summary>
		/// Tab order is array order, and m_currentSubTabIndex and the next/previous buttons index
		/// into this array.
		/// </summary>
		[SerializeField] private LocationDecorationUIObject[] m_locationDecorationUIObjects;
		[SerializeField] private DecorationDetailView m_decorationDetailView;
		[SerializeField] private NpcItemView m_npcItemView;

		[SerializeField] private Transform m_fakePinkHouseParent;
		[SerializeField] private Transform m_fakePinkHousePurchaseParent;
		[SerializeField] private Button m_fakePurchaseButtonParent;

		[SerializeField] private Button m_nextSubTabButton;
		[SerializeField] private Button m_previousSubTabButton;
		
		[SerializeField] private AudioClip m_purchaseSFX;
		
		[SerializeField] private GameObject m_ftueScrimObject;

		/// <summary>
		/// Location id whose decorations the grid shows.
		/// </summary>
		private string m_currentSubTabLocation = string.Empty;
		/// <summary>
		/// Set during a grid build when an unlocked item matches the recently unlocked id.
		/// CenterOnLastUnlocked uses it and then resets it to null.
		/// </summary>
		private NpcItemView m_lastRecentlyUnlockedMivilin;
		/// <summary>
		/// The real grid item and its overlay copy for "MivilinHousePinkDecor". They are assigned
		/// only while the store FTUE has not been shown.
		/// </summary>
		private NpcItemView m_pinkHouseForFTUE;
		private NpcItemView m_fakePinkHouseForFTUE;
		/// <summary>
		/// Holds every instantiated item view, including the FTUE copy, so RemoveAllDecorations can
		/// destroy them all. It is null until the first grid build.
		/// </summary>
		private List<NpcItemView> decorationItems;
		private LocationDecorationUIObject m_currentLocationDecorationObject;
		/// <summary>
		/// Reused buffer for GetWorldCorners, so a tab change allocates no array.
		/// </summary>
		private Vector3[] m_worldCornersCache = new Vector3[4];	
		private bool m_isLoadingDecorations = false;

		/// <summary>
		/// The pink house's purchase callback, kept so ClearPurchaseFTUE2 runs the same steps as
		/// confirming a purchase in the detail view.
		/// </summary>
		private Action m_FTUEBuyAction;
		private int m_currentSubTabIndex;

		private IEnumerator Start()
		{
			// The scrim starts hidden; CreateDecorationViews and SetupPurchaseFTUE1 turn it on
			// later.
			m_ftueScrimObject.SetActive(false);
			yield return null;
			
			//Make sure decoration pane view is turned off,
			//since inactive gameObject receives OnEnables and other uGUI Messages :)
			gameObject.SetActive(false);
		}
		
		public void HidePane()
		{
			// This also stops coroutines, so a grid build that is only partly done adds no more
			// items. Alpha 0 hides the pane without deactivating it.
			RemoveAllDecorations();
			m_decorationsPaneCG.alpha = 0;
			if (m_infoButton)
			{
				// Removing these three listeners undoes SetDisplayRoutine, so the next refresh
				// does not stack a second copy of each.
				m_infoButton.onClick.RemoveListener(ViewModel.InfoButtonClicked);
			}
			if (m_previousSubTabButton)
			{
				m_previousSubTabButton.onClick.RemoveListener(HandlePreviousSubTabButtonClick);
			}
			if (m_nextSubTabButton)
			{
				m_nextSubTabButton.onClick.RemoveListener(HandleNextSubTabButtonClick);
			}
			if (m_decorationDetailView.gameObject.activeSelf)
			{
				m_decorationDetailView.HideView();
			}
		}

		public void SetupPurchaseFTUE1(UnityAction onClick)
		{
			// Does nothing unless a grid build has already created the fake copy.
			if (m_fakePinkHouseForFTUE != null)
			{
				m_ftueScrimObject.SetActive(true);
				m_fakePinkHouseForFTUE.AddButtonEvent(onClick);
				StartCoroutine(DelaySetupPurchaseFtue1());
			}
		}

		/// <summary>
		/// Waits a frame so the real item has a position, then scrolls to it. The fake holder is
		/// parented under it at zero anchored position to sit exactly on top. After another frame
		/// it is reparented back with worldPositionStays true, which keeps that on-screen spot
		/// while it leaves the grid hierarchy.
		/// </summary>
		private IEnumerator DelaySetupPurchaseFtue1()
		{
			yield return null;
			CenterOnItem(m_pinkHouseForFTUE.transform);
			Transform originalParent = m_fakePinkHouseParent.parent;
			m_fakePinkHouseParent.SetParent(m_pinkHouseForFTUE.transform);
			m_fakePinkHouseParent.gameObject.SetActive(true);
			m_fakePinkHouseParent.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
			// Registered here so that clicking the copy also hides it.
			m_fakePinkHouseForFTUE.AddButtonEvent(ClearPurchaseFTUE1);
			yield return null;
			m_fakePinkHouseParent.SetParent(originalParent, true);
		}
		
		public void ClearPurchaseFTUE1()
		{
			m_fakePinkHouseParent.gameObject.SetActive(false);
			// Because this method is itself a button event on the copy, it removes itself after
			// the first click.
			m_fakePinkHouseForFTUE.RemoveButtonEvent(ClearPurchaseFTUE1);
		}
		
		public void SetupPurchaseFTUE2(UnityAction onClick)
		{
			m_ftueScrimObject.SetActive(false);
			// The detail view shows the localized "Free" text in place of the item's price.
			// Listeners run in the order added, so onClick fires before ClearPurchaseFTUE2.
			m_decorationDetailView.ForcePriceForFTUE(Localization.GetText("Free"));
			m_fakePinkHousePurchaseParent.gameObject.SetActive(true);
			m_fakePurchaseButtonParent.onClick.AddListener(onClick);
			m_fakePurchaseButtonParent.onClick.AddListener(ClearPurchaseFTUE2);
		}
		
		public void ClearPurchaseFTUE2()
		{
			// Runs the pink house's confirmed-purchase steps: quantity, place button and
			// ViewModel.BuyDecoration.
			m_FTUEBuyAction();
			m_fakePinkHousePurchaseParent.gameObject.SetActive(false);
			m_fakePurchaseButtonParent.onClick.RemoveListener(ClearPurchaseFTUE2);
		}

		private void RemoveAllDecorations()
		{
			// Stopping every coroutine here also cancels a pending DelayScrollActivation, not just
			// the grid build.
			StopAllCoroutines();
			if (decorationItems != null && decorationItems.Count > 0)
			{
				for (int n = 0; n < decorationItems.Count; n++)
				{
					Destroy(decorationItems[n].gameObject);
				}
				
				decorationItems.Clear();
			}
		}
		
		
		private IEnumerator SetDisplayRoutine()
		{
			if (m_infoButton)
			{
				m_infoButton.onClick.AddListener(ViewModel.InfoButtonClicked);
			}
			if (m_previousSubTabButton)
			{
				m_previousSubTabButton.onClick.AddListener(HandlePreviousSubTabButtonClick);
			}
			if (m_nextSubTabButton)
			{
				m_nextSubTabButton.onClick.AddListener(HandleNextSubTabButtonClick);
			}

			m_decorationsPaneCG.alpha = 1;
			
			// Until the store FTUE has been shown, the pane opens on "villageLocation". After that
			// it follows the view model's current location.
			if (!ViewModel.IsStoreFTUEShown())
			{
				m_currentSubTabLocation = "villageLocation";
			}
			else
			{
				m_currentSubTabLocation = ViewModel.GetCurrentLocation();
			}

			for (int n = 0; n < m_locationDecorationUIObjects.Length; n++)
			{
				LocationDecorationUIObject tempLocationDecorationUiObject = m_locationDecorationUIObjects[n];
				
				// Fallback when the location id is empty: the first tab's location is used.
				if (String.IsNullOrEmpty(m_currentSubTabLocation) && n == 0)
				{
					m_currentSubTabLocation = tempLocationDecorationUiObject.locationId;
					m_currentLocationDecorationObject = tempLocationDecorationUiObject;
				}

				// Points the current-tab record at the matching tab before its listener is invoked
				// below.
				if (!String.IsNullOrEmpty(m_currentSubTabLocation) && tempLocationDecorationUiObject.locationId == m_currentSubTabLocation)
				{
					m_currentLocationDecorationObject = tempLocationDecorationUiObject;
				}
				
				CollectionLocationData? tempLocationData = CollectionLocationDatabase.Instance.GetLocationData(tempLocationDecorationUiObject.locationId);
				bool tempIsLocationUnlocked = ViewModel.IsLocationUnlocked(tempLocationDecorationUiObject.locationId);

				// Clearing first matters because this routine runs on every refresh and would
				// otherwise pile up handlers.
				tempLocationDecorationUiObject.tabButton.onClick.RemoveAllListeners();
				// Copied each iteration so each lambda captures its own index; the for variable n
				// is shared by all iterations.
				int tabIndex = n;
				if (tempIsLocationUnlocked)
				{
					tempLocationDecorationUiObject.lockAnimator.SetBool("isLocked", false);
					tempLocationDecorationUiObject.lockAnimator.SetTrigger("Reset");
					tempLocationDecorationUiObject.tabButton.onClick.AddListener( () =>
					{
						HandleTabButtonClickEvent(tabIndex, tempLocationDecorationUiObject);
					});
				} 
				else
				{
					tempLocationDecorationUiObject.lockAnimator.SetBool("isLocked", true);
					tempLocationDecorationUiObject.lockAnimator.SetTrigger("Reset");
					tempLocationDecorationUiObject.tabButton.onClick.AddListener( () =>
					{
						// Clicking a locked tab that has no location data does nothing.
						if (tempLocationData.HasValue)
						{
							HandleLockedTabClickEvent(tempLocationData.Value, tempLocationDecorationUiObject.tabButton.transform);
						}
					});
				}
				
				// The matching tab's marker is off before its listener runs.
				// HandleTabButtonClickEvent returns early only when the marker is active, so the
				// grid is still built even though the current-tab record already names this tab.
				tempLocationDecorationUiObject.activeTabObject.SetActive(false);

				if (tempLocationDecorationUiObject.locationId == m_currentSubTabLocation)
				{
					// Acts like a user click. If the current location is locked, this opens the
					// lock tooltip instead.
					tempLocationDecorationUiObject.tabButton.onClick.Invoke();
				}

				
				if (tempLocationDecorationUiObject.badgeObject != null)
				{
					if (tempIsLocationUnlocked)
					{
						int unseenCount = ViewModel.GetUnseenNpcCountForLocation(tempLocationDecorationUiObject.locationId);
						// A badge appears only on unlocked tabs other than the selected one. For
						// example, 3 unseen items on a background tab show "3", while the selected
						// tab's badge is hidden.
						if (unseenCount > 0 && m_currentSubTabLocation != tempLocationDecorationUiObject.locationId)
						{
							tempLocationDecorationUiObject.badgeObject.SetActive(true);
							tempLocationDecorationUiObject.badgeNumberText.text = unseenCount.ToString();
						}
						else
						{
							tempLocationDecorationUiObject.badgeObject.SetActive(false);
						}
					}
					else
					{
						tempLocationDecorationUiObject.badgeObject.SetActive(false);
					}
				}
			}
			yield return null;
		}
		
		private void HandleTabButtonClickEvent(int tabIndex, LocationDecorationUIObject uiLocationDecorationUiObject)
		{			
			// The index is stored even on an early return, so next/previous step from the tab just
			// clicked.
			m_currentSubTabIndex = tabIndex;
			
			// Re-clicking the tab already shown does nothing, so its grid is not rebuilt.
			if (m_currentLocationDecorationObject.locationId == uiLocationDecorationUiObject.locationId && m_currentLocationDecorationObject.activeTabObject.activeSelf)
			{
				return;
			}

			if (uiLocationDecorationUiObject.badgeObject != null)
			{
				uiLocationDecorationUiObject.badgeObject.SetActive(false);
			}
			
			
			m_currentLocationDecorationObject.activeTabObject.SetActive(false);
			m_currentLocationDecorationObject = uiLocationDecorationUiObject;
			m_currentSubTabLocation = uiLocationDecorationUiObject.locationId;
			
			uiLocationDecorationUiObject.activeTabObject.SetActive(true);
			AdjustTabPositionIfOutsideViewport();
			
			
			RemoveAllDecorations();
			// StartCoroutine runs CreateDecorationViews up to its first yield at once, so the
			// first item already exists when the view model is told below.
			StartCoroutine(CreateDecorationViews());

			ViewModel.HandleTabClickedEvent(m_currentSubTabLocation);
		}

		/// <summary>
		/// Shifts the tab strip by the amount the tab sticks out. If the tab's left edge is at
		/// world x 2 and the viewport's left edge is at 5, the adjustment is -3 and the content
		/// moves 3 to the right. A tab fully inside the viewport gives 0.
		/// </summary>
		private void AdjustTabPositionIfOutsideViewport()
		{
			RectTransform childRect = m_locationDecorationUIObjects[m_currentSubTabIndex].rectTransform;
			childRect.GetWorldCorners(m_worldCornersCache);

			// Corners 0 and 3 are bottom-left and bottom-right, which give the left and right x.
			float childLeft = m_worldCornersCache[0].x;
			float childRight = m_worldCornersCache[3].x;
			
			
			// The buffer can be reused because the child's x values were already read out.
			m_bottomScrollRect.viewport.GetWorldCorners(m_worldCornersCache);
			float viewportLeft = m_worldCornersCache[0].x;
			float viewportRight = m_worldCornersCache[3].x;
			float adjustmentValue = 0;

			if (childLeft < viewportLeft)
			{
				adjustmentValue = childLeft - viewportLeft;
			}
			else if (childRight > viewportRight)
			{
				adjustmentValue = childRight - viewportRight;
			}
			
			RectTransform viewContent = m_bottomScrollRect.content;
			viewContent.position -= Vector3.right * adjustmentValue;
		}
		
		private void HandleLockedTabClickEvent(CollectionLocationData collectionLocationData, Transform positionOfButton)
		{
			// The tooltip text is filled with the location's required level and opened half a unit
			// above the tab button.
			ToolTipText toolTipText = ToolTipService.instance.GetToolTip<ToolTipText>("DecorationTabLockedText");
			toolTipText.toolTipText.fields = new[] { collectionLocationData.RequiredLevelNumber.ToString() };
			toolTipText.toolTipText.id = "DecorationSubTabLocked_Text";
			
			ToolTipService.instance.OpenAt(toolTipText, positionOfButton.position + new Vector3(0f,0.5f,0f));
		}
		
		/// <summary>
		/// Moves one tab right. Nothing happens at the last tab or when the next tab is locked, so
		/// locked tabs are never skipped over. With 4 tabs, index 3 gives 4, which fails the bound
		/// check.
		/// </summary>
		private void HandleNextSubTabButtonClick()
		{
			int subTabIndex = 0;
			subTabIndex = m_currentSubTabIndex;
			
			subTabIndex ++;

			if (subTabIndex <= m_locationDecorationUIObjects.Length - 1)
			{
				LocationDecorationUIObject tempLocationDecorationUiObject = m_locationDecorationUIObjects[subTabIndex];

				if (ViewModel.IsLocationUnlocked(tempLocationDecorationUiObject.locationId))
				{
					HandleTabButtonClickEvent(subTabIndex, tempLocationDecorationUiObject); 
				}
			}
		}
		
		/// <summary>
		/// Mirror of the next-tab handler. Index 0 gives -1, so nothing happens.
		/// </summary>
		private void HandlePreviousSubTabButtonClick()
		{
			int subTabIndex = 0;
			subTabIndex = m_currentSubTabIndex;
			
			subTabIndex --;
			
			if (subTabIndex >= 0)
			{
				LocationDecorationUIObject tempLocationDecorationUiObject = m_locationDecorationUIObjects[subTabIndex];
				if (ViewModel.IsLocationUnlocked(tempLocationDecorationUiObject.locationId))
				{
					HandleTabButtonClickEvent(subTabIndex, tempLocationDecorationUiObject); 
				}
			}
		}
		
		private List<DecorationItemData> GetSortedDecorationList(List<DecorationItemData> unsortedList)
		{
			// Sorts a copy, so the list returned by the view model keeps its order.
			List<DecorationItemData> returnList = new List<DecorationItemData>(unsortedList);

			returnList.Sort(new DecorationsSorter());

			return returnList;
		}

		IEnumerator CreateDecorationViews()
		{
			// Start scroll from the bottom
			Vector2 contentAnchoredPosition = scrollRect.content.anchoredPosition;
			contentAnchoredPosition.y = 0;
			scrollRect.content.anchoredPosition = contentAnchoredPosition;
			
			decorationItems = new List<NpcItemView>();
			List<DecorationItemData> locationDecorationsList = ViewModel.GetDecorationsForLocation(m_currentSubTabLocation);
			List<DecorationItemData> sortedList = GetSortedDecorationList(locationDecorationsList);
			string recentlyUnlockedId = ViewModel.GetRecentlyUnlockedId(m_currentSubTabLocation);
			// True while the store FTUE has not yet been shown, the inverse of the view model's
			// flag.
			bool isShowingStoreFtue = !ViewModel.IsStoreFTUEShown();
			
			for (int i = 0; i < sortedList.Count; i++)
			{
				if (sortedList[i] == null)
				{
					// Null entries, which the sorter puts last, are logged and left out of the
					// grid.
					LogIt.Error(this, "null sortedList["+i+"]");
					continue;
				}

				DecorationItemData tempDecorationItemData = sortedList[i];
				NpcItemView tempItemView = Instantiate<NpcItemView>(m_npcItemView, Vector3.zero, Quaternion.identity, m_gridParent);
				tempItemView.transform.localPosition = Vector3.zero;

				// Each closure captures this iteration's item view and data, so every grid item's
				// buttons act on their own entry.
				var npcPlaceAction = new Action<Vector3, string>((position, npcId)=>
				{
					ViewModel.PlaceDecoration(position,npcId);
				});
				
				// Runs when a purchase is confirmed in the detail view. It shows the info button
				// again, updates this item's place button and quantity, and asks the view model to
				// buy at the item's position.
				var buyActionFromDetailView = new Action(() =>
				{
					if (m_infoButton)
					{
						m_infoButton.gameObject.SetActive(true);
					}
					tempItemView.ShowPlaceButton();
					tempItemView.IncrementQuanity();
					ViewModel.BuyDecoration(tempDecorationItemData, tempItemView.transform.position);

					if (m_purchaseSFX)
					{
						AudioManager.instance.PlaySoundEffect(m_purchaseSFX);
					}
				});
				
				var cancelActionFromDetailView = new Action(() =>
				{
					if (m_infoButton)
					{
						m_infoButton.gameObject.SetActive(true);
					}
				});
				
				var openCoinShopAction = new Action(() =>
				{
					ViewModel.OpenCoinShop();
				});

				// Every click builds a fresh DecorationDetailViewModel for this item and assigns
				// it to the one shared detail view. The info button is hidden until buy or cancel
				// shows it again.
				Action buyButtonAction = new Action(() => {
					// open confirm view
					DecorationDetailViewModel tempDecorationDetailViewModel = new DecorationDetailViewModel(tempDecorationItemData.mivilinData, tempDecorationItemData.npcItemPrice, buyActionFromDetailView, cancelActionFromDetailView, 
						openCoinShopAction);
							
					m_decorationDetailView.gameObject.SetActive(true);
					m_decorationDetailView.ViewModel = tempDecorationDetailViewModel;

					if (m_infoButton)
					{
						m_infoButton.gameObject.SetActive(false);
					}
				});
				
				bool isRecentlyUnlocked = false;
				// Only an unlocked item can be flagged as recently unlocked. If several items
				// match, the last one in sorted order is remembered.
				if (sortedList[i].isUnlocked)
				{
					isRecentlyUnlocked = recentlyUnlockedId == sortedList[i].decorationId;
					
					if (isRecentlyUnlocked)
					{
						m_lastRecentlyUnlockedMivilin = tempItemView;
					}
				}
				
				NpcItemViewModel tempItemViewModel = new NpcItemViewModel(sortedList[i].mivilinData, sortedList[i].npcItemPrice, 
					sortedList[i].isStored, sortedList[i].quantityStored, sortedList[i].isUnlocked, 
					sortedList[i].isBuyable, isRecentlyUnlocked, sortedList[i].isSeenByPlayer,
					npcPlaceAction, buyButtonAction);
				tempItemView.ViewModel = tempItemViewModel;
				decorationItems.Add(tempItemView);
				
				//Wait a frame while ViewModel setter run async calls within.
				//If missing, a following mile item could override ViewModel when getting real data, via recursion
				//like happened when all items were bought at once with a remaining mile item
				yield return null;

				// During the store FTUE, a second item view is built under the fake holder, and
				// both it and the real item get the same view model. The loop then waits until
				// that view model reports IsInitDone.
				if (sortedList[i].decorationId == "MivilinHousePinkDecor")
				{
					if (isShowingStoreFtue)
					{
						m_FTUEBuyAction = buyActionFromDetailView;
						m_pinkHouseForFTUE = tempItemView;
						m_fakePinkHouseForFTUE = Instantiate<NpcItemView>(m_npcItemView, Vector3.zero, Quaternion.identity, m_fakePinkHouseParent);
						m_fakePinkHouseForFTUE.transform.localPosition = Vector3.zero;
						NpcItemViewModel tempItemViewModel2 = new NpcItemViewModel(sortedList[i].mivilinData, sortedList[i].npcItemPrice, false, true, true, false, true, npcPlaceAction, buyButtonAction);
						m_fakePinkHouseParent.gameObject.SetActive(true);
						m_fakePinkHouseForFTUE.ViewModel = tempItemViewModel2;
						decorationItems.Add(m_fakePinkHouseForFTUE);
						// Parks the holder far off-screen until DelaySetupPurchaseFtue1 moves it
						// over the real item.
						m_fakePinkHouseParent.transform.position = Vector3.left * 10000;
						m_ftueScrimObject.SetActive(true);
						tempItemView.ViewModel = tempItemViewModel2;
						yield return new WaitWhile(() => !tempItemViewModel2.IsInitDone);
					}
				}
				
				if(m_contentSizeFitter) {
					// to reset the size of parent.
					m_contentSizeFitter.enabled = false;
					m_contentSizeFitter.enabled = true;
				}
			}
			
			// Runs only after every item is built, so centring sees the final content size.
			CenterOnLastUnlocked();
			ViewModel.PaneLoaded();
		}
		
		private void CenterOnLastUnlocked()
		{
			// Vertical scrolling is off while centring. If there is a recently unlocked item, its
			// unlock sequence plays, the view model's id is cleared so it is not replayed, and
			// scrolling returns after 0.8 s. Otherwise scrolling returns at once.
			DeactivateScrollView();
			
			if (m_lastRecentlyUnlockedMivilin != null)
			{
				CenterOnItem(m_lastRecentlyUnlockedMivilin.transform);
				m_lastRecentlyUnlockedMivilin.ShowUnlockSequence();
				ViewModel.ClearRecentlyUnlockedId(m_currentSubTabLocation);
				StartCoroutine(DelayScrollActivation());
			}
			else
			{
				ActiveScrollView();
			}

			m_lastRecentlyUnlockedMivilin = null;
		}
		
		private IEnumerator DelayScrollActivation()
		{
			yield return new WaitForSeconds(0.8f);
			ActiveScrollView();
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
			float viewPos;
			// Shifts the content by minus the target's world y, so a target that moves with the
			// content lands at world y 0. The content's box is then clamped against the scroll
			// rect.
			Vector3 globalPos = target.position;
			viewPos = -globalPos.y;
			scrollRect.content.position += Vector3.up * viewPos;

			// Look if the object is inside the rect we are scrolling:
			RectTransform myRekt = scrollRect.GetComponent<RectTransform>();
			Bounds scrollArea = new Bounds(myRekt.rect.center, myRekt.rect.size);
			
			var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			// Content corners are converted into the scroll rect's local space, the same space as
			// its rect.
			Matrix4x4 toParent = myRekt.worldToLocalMatrix;
			Vector3[] worldcorners = new Vector3[4];
			
			scrollRect.content.GetWorldCorners(worldcorners);
			
			for (int i = 0; i < 4; ++i)
			{
				Vector3 converted = toParent.MultiplyPoint3x4(worldcorners[i]);
				min = Vector3.Min(converted, min);
				max = Vector3.Max(converted, max);
			}
			
			// Starts from a zero-size box at min and grows it to max, giving the content's box.
			Bounds newBounds = new Bounds(min, Vector3.zero);
			newBounds.Encapsulate(max);
			
			// If the content's bottom sits above the rect's bottom, it is pulled down by the gap;
			// for example, a 40-unit gap lowers anchoredPosition by 40. Otherwise, if its top sits
			// below the rect's top, it is pushed up by that gap.
			if (newBounds.min.y > scrollArea.min.y)
			{
				float toMove = newBounds.min.y - scrollArea.min.y;
				scrollRect.content.anchoredPosition -= Vector2.up * toMove;
			}
			else
			{
				if (newBounds.max.y < scrollArea.max.y)
				{
					float toMove = scrollArea.max.y - newBounds.max.y;
					scrollRect.content.anchoredPosition += Vector2.up * toMove;
				}
			}
		}


		protected override void RefreshView()
		{
			// Every refresh reruns SetDisplayRoutine and so rebuilds all tabs and their listeners.
			StartCoroutine(SetDisplayRoutine());
		}

		protected override void RefreshProperty(string key)
		{
			// The key is ignored, so any property change triggers a full refresh.
			RefreshView();
		}
	}
}
