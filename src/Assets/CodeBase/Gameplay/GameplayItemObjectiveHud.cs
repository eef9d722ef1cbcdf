/*
 * Fills the per-item goal widgets shown during collection levels and keeps their counts current.
 * Setup reads the goals from the bubble shooter once, stamping each widget with an item id and its
 * current and required quantities. UpdateProgress then finds a widget by that id and changes only
 * its completed count. GetItemTransform uses the same ids to hand back an icon's RectTransform, so
 * Setup must run before either lookup can match anything.
 */
using System.Linq;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	// displays the wispies needed for goals under 'seconds left'
	public class GameplayItemObjectiveHud : MonoBehaviour
	{
		[SerializeField]
		public SingleItemObjectiveHud[] m_objectiveHuds;

		/// <summary>
		/// Null when the array is empty or unassigned, so callers must check before using it.
		/// </summary>
		public RectTransform firstIconTransform
		{
			get
			{
				if (m_objectiveHuds != null && m_objectiveHuds.Length >= 1)
				{
					return m_objectiveHuds[0].iconTransform;
				}

				return null;
			}
		}

		public RectTransform secondIconTransform
		{
			get
			{
				if (m_objectiveHuds != null && m_objectiveHuds.Length >= 2)
				{
					return m_objectiveHuds[1].iconTransform;
				}

				return null;
			}
		}

		// initialize the hud
		public void Setup(BubbleShooter.BubbleShooter bubbleShooter)
		{
			// Both casts are needed: the collection interface supplies the goals, while only the
			// concrete Lannodex type exposes levelData for the boss check.
			var collectionBubbleShooter = bubbleShooter as ICollectionBubbleShooter;

			if (collectionBubbleShooter == null)
			{
				var className = (bubbleShooter != null) ? bubbleShooter.GetType().ToString() : "null";
				Debug.LogError("LannodexGameplayHud expected to receive am ICollectionBubbleShooter but instead we got a bubble shooter of type " + className);
				return;
			}

			var lannodexBubbleShooter = bubbleShooter as LannodexBubbleShooter;
			if (lannodexBubbleShooter != null)
			{
				// turn off this object for non-collections levels
				var lData = lannodexBubbleShooter.levelData;

				// Boss levels hide the widgets even when they have collection goals.
				if (!collectionBubbleShooter.isCollectionLevel || IsBossLevel(lData))
				{
					Hide();
				}
				else
				{
					Show();

					var itemGoals = collectionBubbleShooter.collectionGoals;

					// Widgets beyond the number of goals are switched off again after Show. With
					// three widgets and two goals, widgets 0 and 1 get data and widget 2 is
					// hidden.
					for (var i = 0; i < m_objectiveHuds.Length; i++)
					{
						var index = i + 1;

						// do we have data for this index?
						bool hasData = (index <= itemGoals.Length);

						// get the gameobject serialized from the list
						m_objectiveHuds[i].gameObject.SetActive(hasData);

						if (hasData)
						{
							m_objectiveHuds[i].itemId = itemGoals[i].itemName;
							m_objectiveHuds[i].completedQuantity = itemGoals[i].currentQuantity;
							m_objectiveHuds[i].requiredQuantity = itemGoals[i].totalQuantity;
						}
					}
				}
			}
		}

		private void Show()
		{
			for (var i = 0; i < m_objectiveHuds.Length; i++)
			{
				if (m_objectiveHuds[i] != null && m_objectiveHuds[i].gameObject != null)
				{
					m_objectiveHuds[i].gameObject.SetActive(true);
				}
			}
		}

		private void Hide()
		{
			for (var i = 0; i < m_objectiveHuds.Length; i++)
			{
				if (m_objectiveHuds[i] != null && m_objectiveHuds[i].gameObject != null)
				{
					m_objectiveHuds[i].gameObject.SetActive(false);
				}
			}
		}

		private bool IsBossLevel(ILevelData lData)
		{
			// GameMode is held as a string, so it is compared against the enum member names.
			return lData.GameMode == GameMode.BossOnly.ToString() || lData.GameMode == GameMode.BossWithNpc.ToString();
		}

		// goal info has come back from LannodexBubbleShooter - update our hud, if we have one
		public void UpdateProgress(ItemProgress itemProgress)
		{
			if (string.IsNullOrEmpty(itemProgress.stringId))
			{
				LogIt.Error("GameplayItemObjectiveHud", "Received a null or empty id");
				return;
			}

			// Only the first widget whose id matches is updated.
			for (int i = 0; i < m_objectiveHuds.Length; i++)
			{
				if (m_objectiveHuds[i].itemId == itemProgress.stringId)
				{
					// Clamping keeps the count between 0 and the total. An afterQuantity of 12
					// with a total of 10 shows 10, and -1 shows 0.
					m_objectiveHuds[i].completedQuantity = Mathf.Clamp(itemProgress.afterQuantity, 0, itemProgress.totalQuantity);
					return;
				}
			}
		}

		// returns the transform of the item of the object you want to modify - if it's one of the ObjectiveHuds
		public RectTransform GetItemTransform(string itemId)
		{
			if (m_objectiveHuds == null || m_objectiveHuds.Length <= 0 || string.IsNullOrEmpty(itemId))
			{
				LogIt.Error("GameplayItemObjectiveHud", "Missing m_objectiveHuds or bad item");
				return null;
			}
			for (int i = 0; i < m_objectiveHuds.Length; i++)
			{
				if (m_objectiveHuds[i] != null && m_objectiveHuds[i].itemId == itemId)
				{
					return m_objectiveHuds[i].iconTransform;
				}
			}

			LogIt.Warn("Could not find item transform for " + itemId + ". So, using the first icon transform from objective hud.");
			// An id that matches no widget falls back to the first widget's icon rather than
			// returning null.
			return m_objectiveHuds[0].iconTransform;
		}
	}
}
