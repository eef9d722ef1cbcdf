/*
 * Holds one named cohort's seasonal event definitions, finds an event by ID and reorders the list
 * in place. Lookup logs an error and returns null for an empty ID or an empty or null list. It
 * logs a warning and returns null when no ID matches.
 */
namespace QuameVio.Lannodex
{
	using System;
	using System.Collections.Generic;

	using QuameVio.BubbleShooter;

	[Serializable]
	public class SeasonalEventCohort 
	{
		public bool drawer;
		public string name = "CONTROL";
		public List<SeasonalEventData> seasonalEvents = new List<SeasonalEventData>();

		public SeasonalEventCohort()
		{

		}

		public SeasonalEventData GetSeasonalEventInfo(string seasonalEventId)
		{
			if (string.IsNullOrEmpty(seasonalEventId))
			{
				LogIt.Error(this, "Cannot GetSeasonalEventInfo a missing or null seasonalEventId");
				return null;
			}
			if (seasonalEvents == null || seasonalEvents.Count <= 0)
			{
				string message = "seasonalEvents doesn't seem to have any SeasonalEventData for " + name + ". seasonalEvents.Count: ";
				message += seasonalEvents != null ? seasonalEvents.Count.ToString() : "null";
				LogIt.Error(this, message);
				return null;
			}
			for (int i = 0; i < seasonalEvents.Count; i++)
			{
				// Matching uses string equality, and the first match wins, so a later entry with a
				// duplicate ID is never returned.
				if (seasonalEvents[i].ID == seasonalEventId)
				{
					return seasonalEvents[i];
				}
			}
      UnityEngine.Debug.LogWarning("Cannot find Seasonal event info for " + seasonalEventId);
			return null;
		}

		public void Sort()
		{
			bool changed = true;
			while (changed)
			{
				changed = false;
				for (int i = 1; i < seasonalEvents.Count; i++)
				{
					// Swapping when the later ID is greater moves larger IDs forward: ["A","B"]
					// becomes ["B","A"]. This pass therefore leaves IDs in descending ordinal
					// order.
					if (string.CompareOrdinal(seasonalEvents[i].ID, seasonalEvents[i - 1].ID) > 0)
					{
						SeasonalEventData current= seasonalEvents[i - 1];
						seasonalEvents[i - 1] = seasonalEvents[i];
						seasonalEvents[i] = current;
						changed = true;
					}
				}
			}
			changed = true;
			while (changed)
			{
				changed = false;
				for (int i = 1; i < seasonalEvents.Count; i++)
				{
					// Only strictly greater levels swap, so events with equal requiredLevel keep
					// the descending ID order from the first pass. The result is highest level
					// first, with ties broken by ID.
					if (seasonalEvents[i].requiredLevel > seasonalEvents[i - 1].requiredLevel)
					{
						SeasonalEventData current= seasonalEvents[i - 1];
						seasonalEvents[i - 1] = seasonalEvents[i];
						seasonalEvents[i] = current;
						changed = true;
					}
				}
			}
		}
	}
}
