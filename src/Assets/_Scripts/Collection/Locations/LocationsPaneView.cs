/*
 * Builds and shows the grid of location tiles. A refresh makes the pane visible and reuses or
 * instantiates one LocationItemView per location, cached by id in the pane view model. It binds a
 * new LocationItemViewModel to each tile and appends a coming-soon tile. It then re-runs the
 * content layout and shows the FTUE location screen when the view model asks. HidePane makes the
 * pane transparent and destroys the tile objects under the grid.
 */
using System.Collections;
using System.Collections.Generic;
using QuameVio.Lannodex.Collection;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class LocationsPaneView : BaseView<ILocationsPaneViewModel>
	{
		[SerializeField]
		private CanvasGroup m_actualLocationsPaneCanvasGroup;
		
		[SerializeField]
		private LocationItemView m_LocationItemViewPrefab;

		[SerializeField]
		private GridLayoutGroup m_listItemParent;

		[SerializeField]
		private GameObject m_badgeObject;

		[SerializeField]
		private ContentSizeFitter m_contentSizeFitter;

		[SerializeField]
		private GameObject m_ftueScreenLocation;

		[SerializeField]
		private Button m_ftueButton;

		private void Start()
		{
			gameObject.SetActive(false);
		}

		private IEnumerator SetDisplayRoutine()
		{
			m_actualLocationsPaneCanvasGroup.alpha = 1f;
			yield return StartCoroutine ( CreateLocationViews() );

			//need to delay before turning the filler off and on again
			yield return new WaitForEndOfFrame();
			// Toggling the fitter off and on after the tiles exist makes it recompute the content
			// size for the new children.
			if(m_contentSizeFitter)
			{
				m_contentSizeFitter.enabled = false;
				m_contentSizeFitter.enabled = true;
			}
			//then delay again before updating the background behind
			yield return new WaitForEndOfFrame();
			m_ftueScreenLocation.SetActive ( ViewModel.ShouldShowFTUELocation );
			if(m_ftueButton)
			{
				m_ftueButton.onClick.AddListener(HandleFtueButtonClicked);
			}
		}

		private IEnumerator CreateLocationViews()
		{
			// Waits one frame before reading the location list.
			yield return null;

			bool shouldBadge = false;

			CollectionLocationData[] locations = ViewModel.GetAllLocations();

			for(int i = 0 ; i<locations.Length ; i++)
			{
				LocationItemView locationViewInstance;

				string locationId = locations[i].Id;

				// Tile objects are reused by location id across refreshes, but a new view model is
				// bound every time.
				if(!ViewModel.LocationItemViews.TryGetValue(locationId, out locationViewInstance))
				{
					locationViewInstance = Instantiate( m_LocationItemViewPrefab, m_listItemParent.transform );
					ViewModel.LocationItemViews[locationId] = locationViewInstance;	
				}

				var locationItemViewModel = new LocationItemViewModel(locations[i], ViewModel.CollectionFSM, false);
				locationViewInstance.ViewModel = locationItemViewModel as ILocationItemViewModel;
				ViewModel.LocationItemViewModels[locationId] = locationItemViewModel;

				// One unseen, unlocked location is enough to turn on the pane's badge.
				if(!locationItemViewModel.IsLocationSeen && !locationItemViewModel.LocationIsLocked)
				{
					shouldBadge = true;
				}

				// The local function captures this iteration's locationId, so each tile marks its
				// own id as seen before the pane view model handles the click.
				void locationClickedMethod()
				{
					ViewModel.SaveLocationSeen ( locationId );
					ViewModel.HandleLocationClicked();
				}
				locationItemViewModel.LocationClickedEvent -= locationClickedMethod;
				locationItemViewModel.LocationClickedEvent += locationClickedMethod;
			}

			// The coming-soon tile is cached under a fixed key and bound to the last location's
			// data with the coming-soon flag set, which makes the item view ignore clicks and use
			// art state 5.
			if(!ViewModel.LocationItemViews.TryGetValue("comingSoonItem", out var ComingSoonItemInstance))
			{
				ComingSoonItemInstance = Instantiate( m_LocationItemViewPrefab, m_listItemParent.transform );
				ViewModel.LocationItemViews["comingSoonItem"] = ComingSoonItemInstance;	
			}

			var comingSoonItemViewModel = new LocationItemViewModel(locations[locations.Length-1], ViewModel.CollectionFSM, true);
			ComingSoonItemInstance.ViewModel = comingSoonItemViewModel;

			m_badgeObject.SetActive(shouldBadge);
		}

		private void HandleFtueButtonClicked()
		{
			ViewModel.FtueButtonClicked();
		}

		public void HidePane()
		{
			m_actualLocationsPaneCanvasGroup.alpha = 0f;
			var numChildren = m_listItemParent.transform.childCount;

			// Destroy takes effect at the end of the frame, so childCount and the indices stay
			// valid while the loop runs.
			for(int i = 0; i<numChildren ; i++)
			{
				Destroy(m_listItemParent.transform.GetChild(i).gameObject);
			}

			if(m_ftueButton)
			{
				// Matches the AddListener in SetDisplayRoutine.
				m_ftueButton.onClick.RemoveListener(HandleFtueButtonClicked);
			}
		}

		protected override void RefreshView()
		{
			StartCoroutine(SetDisplayRoutine());
		}

		protected override void RefreshProperty(string key)
		{
			RefreshView();
		}
	}
}
