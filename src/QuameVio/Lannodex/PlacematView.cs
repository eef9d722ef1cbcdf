namespace QuameVio.Lannodex
{
	using System.Collections.Generic;
	using System.Linq;
	using Windowing;
	using UnityEngine;

	/// <summary>
	///     Display Npcs as placed by a Model.
	/// </summary>
	public class PlacematView : BaseView<IPlacematViewModel>
	{
		[SerializeField]
		private PlacematViewModel m_placematViewModel;
		
		[SerializeField]
		private PlacematNpcView m_placematNpcViewPrefab;

        [SerializeField]
        private Transform m_npcsParent;

		private readonly List<PlacematNpcView> m_workingListForReorderingTransforms = new List<PlacematNpcView>();
        private HashSet<IPlacematNpcViewModel> m_oldNpcViewModelsToRemove = new HashSet<IPlacematNpcViewModel>();

        private readonly Dictionary<IPlacematNpcViewModel, PlacematNpcView> m_placematNpcViews = new Dictionary<IPlacematNpcViewModel, PlacematNpcView>();

		private void Start()
		{
			if (m_placematViewModel == null)
			{
				LogIt.Error(this, "PlacematView expected a PlacematViewModel to be assigned in the Inspector.");
			}
			
			// Assigned even after the error, so a missing Inspector reference leaves ViewModel
			// null.
			ViewModel = m_placematViewModel;
		}

		protected override void RefreshView()
		{
			RefreshNpcs();
		}

		/// <summary>
		///     Adds new npc views and removes old npc views in order to show the new ViewModel's Npcs.
		/// </summary>
		private void RefreshNpcs()
        {
            // Removal runs before adding so that stale views are destroyed first. Reordering runs
            // last so it sees only the final set of views.
            RemoveOldNpcViews();
            AddNewNpcsViews();
            ReorderNpcTransform();
        }

		/// <summary>
		///     Sort the npc views by Unity's Z-Axis sorting constraints.
		/// </summary>
		private void ReorderNpcTransform()
        {
			if (m_workingListForReorderingTransforms == null)
			{
				LogIt.Error(this, "null m_workingListForReorderingTransforms");
				return;
			}
			
			if (m_placematNpcViews == null)
			{
				return;
			}

			m_workingListForReorderingTransforms.Clear();
			m_workingListForReorderingTransforms.AddRange(m_placematNpcViews.Values);
			// The sort is ascending by local Y, then X. The loop below walks the list from the
			// end.
			m_workingListForReorderingTransforms.Sort(NpcViewTransformComparer);

			// The loop walks backwards so that RemoveAt does not shift entries that have not been
			// visited yet.
			for (var i = m_workingListForReorderingTransforms.Count - 1; i >= 0; i--)
			{
				var npcView = m_workingListForReorderingTransforms[i];

				if (npcView == null || !npcView.gameObject.activeInHierarchy)
				{
					// Remove it from the working list
					LogIt.Error(this, "m_workingListForReorderingTransforms[" + i + "] had a null PlacematNpcView or gameObject is not active.");
					m_workingListForReorderingTransforms.RemoveAt(i);
					continue;
				}

				// HACK: Setting sibling on rect transform, but also using the Z transform on components because rect transform Z doesn't get used.
				npcView.rectTransform.SetSiblingIndex(m_workingListForReorderingTransforms.Count - (i + 1));
				
				// Rect transform Z isn't taken into account when sorting, so drive the local Z from the local Y.
				var localPosition = npcView.transform.localPosition;
				// For example, a local Y of 250 gives a Z of 0.5.
				localPosition.z = localPosition.y / 500;
				npcView.transform.localPosition = localPosition;
				
				// Lower npcs draw in front; within a row, npcs further left draw in front.
				int drawOrder;
				drawOrder = (int)npcView.rectTransform.anchoredPosition.y;

				float drawOrderWithinSpace;
			
				// Y is truncated before mapping. -800 or below gives 999, 800 or above gives 1,
				// and 0 gives 500.
				drawOrderWithinSpace = Mathf.InverseLerp(-800, 800, (int)npcView.rectTransform.anchoredPosition.y);

				drawOrder = (int)Mathf.Lerp(999, 1, drawOrderWithinSpace);

				var tempMath = (int)npcView.rectTransform.anchoredPosition.x;
				
				drawOrderWithinSpace = Mathf.InverseLerp(-1600, 1600, tempMath);
				
				// Adds 50 at x -1600 and 1 at x 1600, and 25 at x 0. For example, y 0 and x 0 give
				// a total of 525. Totals range from 2 to 1049.
				drawOrder += (int)Mathf.Lerp(50, 1, drawOrderWithinSpace);

				npcView.SetSortingOrder(drawOrder);
			}
		}

		private int NpcViewTransformComparer(PlacematNpcView left, PlacematNpcView right)
		{
			// Null views sort before non-null ones.
			if (left == null || right == null)
			{
				if (left == null && right == null)
				{
					return 0;
				}
				if (left == null)
				{
					return -1;
				}
				return 1;
			}

			// From back to front, sorted by Y then X.
			var lTransform = left.transform;
			if (lTransform.localPosition.y < right.transform.localPosition.y)
			{
				return -1;
			}

			if (lTransform.localPosition.y > right.transform.localPosition.y)
			{
				return 1;
			}

			// Y is the same, sort by x
			if (lTransform.localPosition.x < right.transform.localPosition.x)
			{
				return -1;
			}

			if (lTransform.localPosition.x > right.transform.localPosition.x)
			{
				return 1;
			}
			
			return 0;
		}

		private void AddNewNpcsViews()
		{
			// Nothing is added here; RemoveOldNpcViews has already destroyed every view when
			// ViewModel is null.
			if (ViewModel == null)
			{
				// This happens a lot when the Placemat is temporarily nulling the model.
				return;
			}

			if (m_placematNpcViewPrefab == null)
			{
				LogIt.Error(this, "null m_placematNpcViewPrefab. This probably needs to be assigned in the Inspector.");
				return;
			}

			if (m_npcsParent == null)
			{
				LogIt.Warn(this, "null m_npcsParent. This probably should be assigned in the Inspector.");
			}
			
			var npcVms = ViewModel.NpcViewModels;
			foreach (var npcViewModel in npcVms)
			{
				if (npcViewModel == null)
				{
					LogIt.Error(this, "Unexpected null npcViewModel");
					continue;
				}

				// Views are keyed by view model instance, so an entry that is still present keeps
				// its existing view.
				if (m_placematNpcViews.ContainsKey(npcViewModel))
				{
					continue;
				}

				// With a null m_npcsParent, the view is created at the scene root.
				var placematNpcView = Instantiate(m_placematNpcViewPrefab, m_npcsParent);

				placematNpcView.ViewModel = npcViewModel;
				m_placematNpcViews[npcViewModel] = placematNpcView;
			}
		}

		private void RemoveOldNpcViews()
		{
			if (m_oldNpcViewModelsToRemove == null)
			{
				m_oldNpcViewModelsToRemove = new HashSet<IPlacematNpcViewModel>();
			}
			// Keys are collected first because the dictionary cannot be changed while it is being
			// enumerated.
			m_oldNpcViewModelsToRemove.Clear();

			foreach (var kvp in m_placematNpcViews)
			{
				// If the ViewModel is now null, or the ViewModel doesn't contain this NpcViewModel...
				var isNpcViewModelGone = ViewModel == null || !ViewModel.NpcViewModels.Contains(kvp.Key);
				if (isNpcViewModelGone)
				{
					// Remove it.
					m_oldNpcViewModelsToRemove.Add(kvp.Key);
				}
			}

			// Destroy the gameObjects.
			foreach (var npcViewModel in m_oldNpcViewModelsToRemove)
			{
				PlacematNpcView npcView;
				if (m_placematNpcViews.TryGetValue(npcViewModel, out npcView))
				{
					if (npcView == null)
					{
						LogIt.Error(this, "RemoveOldNpcViews received a null or destroyed npcView.");
					}
					else
					{
						Destroy(npcView.gameObject);
					}
				}

				// Remove them from the collection of PlacematNpcView objects.
				m_placematNpcViews.Remove(npcViewModel);
			}
		}

		protected override void RefreshProperty(string key)
		{
			switch (key)
			{
				case "NpcViewModels":
					RefreshNpcs();
					break;
				case "Model":
					// RefreshView calls RefreshNpcs.
					RefreshView(); // includes calling RefreshNpcs()
					break;
				case "LocationId":
					// This key is only logged; nothing is redrawn.
					LogIt.Garth(this, "PlacematView does nothing with LocationId.");
					break;
				default:
					LogIt.Error(this, "Unknown key " + key);
					break;
			}
		}
	}
}
