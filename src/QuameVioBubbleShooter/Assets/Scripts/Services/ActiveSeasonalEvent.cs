/*
 * Tracks one player's progress on a seasonal event, while the static seasonalEventData, shared by
 * every instance, holds the event's mission type, goal amount, color and super filters and end
 * time. Gameplay code calls BubblePopped, SuperActivated and WinLevel, which add to progress only
 * when the event's mission type matches. UI helpers then turn progress and time into a ratio, a
 * countdown string and a pay-to-win price. seasonalEventData must be assigned before these are
 * used.
 */
namespace QuameVio.Lannodex
{
	using System;
	using QuameVio.BubbleShooter;

	public class ActiveSeasonalEvent
	{
		public string seasonalEventId;
		public string seasonCohort = "CONTROL";

		public int progress { get; set; }
		public bool playerHasSeen { get; set; }
		public bool paidToWin { get; set; }

		public static SeasonalEventData seasonalEventData;
		/// <summary>
		/// Null until both the event data and server time exist; otherwise end time minus current
		/// server time, which goes negative once the event has ended.
		/// </summary>
		public static TimeSpan? timeRemaining
		{
			get
			{
				if (seasonalEventData == null || !ServerTime.isServerTimeFetched)
				{
					return null;
				}
				return seasonalEventData.parsedEndTime - ServerTime.GetCurrentServerDateTime();
			}
		}

		public ActiveSeasonalEvent(ActiveSeasonalEvent original)
		{
			seasonalEventId = original.seasonalEventId;
			seasonCohort = original.seasonCohort;

			progress = original.progress;
			playerHasSeen = original.playerHasSeen;
		}

		public ActiveSeasonalEvent(string seasonId, string cohort)
		{
			seasonalEventId = seasonId;
			seasonCohort = cohort;
		}

		public ActiveSeasonalEvent(string seasonId, string cohort, int aProgress, bool playerAccepted, bool aPaidToWin)
		{
			seasonalEventId = seasonId;
			seasonCohort = cohort;
			progress = aProgress;
			playerHasSeen = playerAccepted;
			paidToWin = aPaidToWin;
		}

		/// <summary>
		/// Only colored bubbles count. Each entry in the color list that the bubble's mask matches
		/// adds one, so a bubble matching two entries adds two.
		/// </summary>
		public void BubblePopped(IBubble bubble)
		{
			if (seasonalEventData == null)
			{
				LogIt.Error(this, "null seasonalEventData");
				return;
			}
			if (seasonalEventData.missionType == PapaMissionType.PopColor)
			{
				ColoredBubbleBase coloredBubble = bubble as ColoredBubbleBase;
				if (coloredBubble != null)
				{
					//Empty means any color
					if (seasonalEventData.color.Count == 0)
					{
						progress++;
						return;
					}
					for (int a = 0; a < seasonalEventData.color.Count; a++)
					{
						if (seasonalEventData.color[a].IsColor(coloredBubble.bubbleColorMask))
						{
							progress++;
						}
					}
				}
			}
		}

		/// <summary>
		/// Matches the super name by exact string equality against each superType entry, adding one
		/// per matching entry. This method has no null guard for seasonalEventData.
		/// </summary>
		public void SuperActivated(string super)
		{
			if (seasonalEventData.missionType == PapaMissionType.UseSuper)
			{
				UnityEngine.Debug.Log("Care about Super");
				//Empty means any super
				if (seasonalEventData.superType.Count == 0)
				{
					UnityEngine.Debug.Log("Any Super Active");
					progress++;
					return;
				}
				for (int a = 0; a < seasonalEventData.superType.Count; a++)
				{
					UnityEngine.Debug.Log("Looking for '" + seasonalEventData.superType[a] + "' found '" + super + "'");
					if (seasonalEventData.superType[a] == super)
					{
						progress++;
					}
				}
			}
		}
		/// <summary>
		/// The level identifier is compared against the same superType list that SuperActivated
		/// uses; an empty list counts every win.
		/// </summary>
		public void WinLevel(string super)
		{
			if (seasonalEventData.missionType == PapaMissionType.WinLevels)
			{
				UnityEngine.Debug.Log("Care about Win");
				//empty means any level
				if (seasonalEventData.superType.Count == 0)
				{
					UnityEngine.Debug.Log("Any Win");
					progress++;
					return;
				}
				for (int a = 0; a < seasonalEventData.superType.Count; a++)
				{
					UnityEngine.Debug.Log("Looking for '" + seasonalEventData.superType[a] + "' found '" + super + "'");
					if (seasonalEventData.superType[a] == super)
					{
						progress++;
					}
				}
			}
		}

		public override string ToString()
		{
			string text = string.Empty;
			text = text + "seasonalEventId '" + seasonalEventId + "'";
			text = text + ", progress '" + progress + "'";
			text = text + ", playerHasSeen '" + playerHasSeen + "'";
			text = text + ", seasonCohort '" + seasonCohort + "'";
			return text;
		}

		public float GetProgressRatio()
		{
			float goalAmount = 0f;
			if (seasonalEventData == null)
			{
				LogIt.Error(this, "GetProgressRatio has a null seasonal event");
				return 0f;
			}
			goalAmount = seasonalEventData.amount;
			// With a zero goal, the divisor becomes progress itself, giving a ratio of 1, or 1
			// when progress is also zero, giving 0.
			if (goalAmount == 0f)
			{
				LogIt.Error(this, "GetProgressRatio divide by zero");
				goalAmount = ((progress != 0f) ? ((float)progress) : 1f);
			}
			return (float)progress / goalAmount;
		}
		public string TimeRemainingText()
		{
			string returnValue = string.Empty;
			if (timeRemaining != null && timeRemaining.Value.TotalSeconds > 0.0)
			{
				// Whole days are folded into the hours, so 1 day 2 h 3 m 4 s shows as "26:03:04".
				returnValue = string.Format("{0:00}:{1:00}:{2:00}", timeRemaining.Value.Hours + timeRemaining.Value.Days * 24, timeRemaining.Value.Minutes, timeRemaining.Value.Seconds);
			}
			else
			{
				returnValue = "00:00:00";
			}
			return returnValue;
		}

		public int PayToWinCost()
		{
			// Precedence gives base × (1 − 0.5 × progress/amount): progress 5 of 10 with base 130
			// gives 0.75 × 130 = 97.5, then 97.5 − 7.5 = 90 rounds down to a multiple of ten.
			float returnValue = 1f - (float)progress / (float)seasonalEventData.amount * 0.5f;
			returnValue *= (float)seasonalEventData.basePayToWinCost;
			return (int)(returnValue - returnValue % 10f);
		}

		public TimeSpan TimeSpent()
		{
			if (seasonalEventData == null)
			{
				LogIt.Error(this, "TimeSpent has a null quest");
				return new TimeSpan(0, 0, 0);
			}

			DateTime playerStart;
			// Elapsed time uses the device's UTC clock, not server time, against the start time
			// stored in the save data.
			DateTime now = System.DateTime.UtcNow;
			playerStart = SaveService.playerData.activeSeasonalEventPlayerStartTime;
			return now - playerStart;
		}
		private static LannodexSaveService SaveService
		{
			get
			{
				return LannodexSaveService.Instance;
			}
		}
	}
}
