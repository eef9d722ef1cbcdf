/*
 * Picks which timed minimap event the player should see, checks that it is playable, and reports
 * its countdowns for display. After start-up the manager loads the event list from the CDN,
 * retrying until it succeeds, then requests the files of the current event and reloads both every
 * hour. GetActiveEvent is the central query: it reuses the event ID stored in the model, or else
 * searches the cohort's events by server time and completion, then checks level, downloaded files
 * and reward. Every static countdown property calls GetActiveEvent again through Instance, so
 * Awake must have run and Init must have supplied a model first.
 */
#pragma warning disable 362

using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using QuameVio;
using QuameVio.Lannodex;
using QuameVio.ServerService;
using UnityEngine;

namespace QuameVio.MinimapEvent
{
	public class MinimapEventManager : MonoBehaviour
	{	
		#region public members

		/// <summary>
		/// Set in Awake, and the last instance to wake wins. Every static property below reads it
		/// without a null check.
		/// </summary>
		public static MinimapEventManager Instance { get; private set; }

		#endregion
		
		#region public const
		public const string DefaultCohortName = "CONTROL";
		public const string RogueLikeCohortName = "A";
		#endregion


		[SerializeField] private BoosterDatabase m_boosterDatabase;
		[SerializeField] private MinimapEventDatabase m_localMinimapDatabase;
		[SerializeField] private bool m_lockToLocal;

		private const string TAG = "MinimapEventManager";
		private const string JSON_FILENAME = "MinimapEventDatabase.json";
		/// <summary>
		/// Supplied by Init. Until then GetActiveEvent, FindCurrentEvent and LevelRequirementMet
		/// return null or false, and PriorityDownloadCurrentEventFiles polls once a second.
		/// </summary>
		private IMinimapModel Model { get; set; }
		/// <summary>
		/// Static, so the loaded list is shared by all instances. It stays null until a CDN load
		/// succeeds, and a failed reload sets it back to null.
		/// </summary>
		private static MinimapEventDatabase m_minimapEventDatabase;

		private void Awake()
		{
			if (Instance != null)
			{
				LogIt.Error("MinimapEventManager", "CreateInstance is running twice!");
			}

			// A duplicate only logs an error and still replaces Instance.
			Instance = this;
		}

		/// <summary>
		/// Returns null for every "off" case: no model, no database, server time not fetched, or a
		/// low-end device.
		/// </summary>
		public MinimapEventData GetActiveEvent()
		{
			if (Model == null || m_minimapEventDatabase == null || !ServerTime.isServerTimeFetched) 
			{
				return null; // null events are assumed to be 'off'
			}

			if (QualitySettingsManager.IsLowEndDevice)
			{
				LogIt.Warn(this, "No minimap because ramAmount is less than 512 MB");
				return null;
			}

			var cohort = Model.Cohort;

			// A remembered ID is returned as soon as it matches an event in the cohort's list. On
			// this path the time window and completion are not checked again.
			if (!string.IsNullOrEmpty(Model.ActiveEventId))
			{
				var currentEvent = GetMinimapEventData(Model.ActiveEventId, cohort);

				if (currentEvent != null)
				{
					return currentEvent;
				}
			}
			
			var currentAndLevelRequirementMetEvent = FindCurrentAndLevelRequirementMetEvents();
			if (currentAndLevelRequirementMetEvent == null)
			{
				return null;
			}

			// This repeats the level check done inside FindCurrentAndLevelRequirementMetEvents.
			// The other two checks run only here.
			if (!LevelRequirementMet(currentAndLevelRequirementMetEvent))
			{
				LogIt.Garth(this, "Level requirement not met.");
				return null;
			}
			if (!DownloadRequirementMet(currentAndLevelRequirementMetEvent))
			{
				LogIt.Garth(this, "Download requirement not met");
				return null;
			}
			if(!RewardRequirementMet(currentAndLevelRequirementMetEvent))
			{
				LogIt.Garth(this, "Reward requirement not met");
				return null;
			}
			
			// Remembering the ID makes later calls take the fast path above. Every static property
			// calls this method, so reading one can also store the ID.
			Model.ActiveEventId = currentAndLevelRequirementMetEvent.ID;
			return currentAndLevelRequirementMetEvent;
		}

		/// <summary>
		/// Changes the event's rewardDataId in place, then checks that the model knows the
		/// resulting ID.
		/// </summary>
		private bool RewardRequirementMet(MinimapEventData currentEvent)
		{
			if(currentEvent == null)
			{
				return false;
			}

			if (string.IsNullOrEmpty(currentEvent.rewardDataId))
			{
				LogIt.Error(TAG, "missing minimapEventData.rewardDataId");
				return false;
			}

			int firstBoosterMatch3InBoosterScreenLevelNumber = m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.ColorClear);
			// Example: if ColorClear needs level 15 and the player has completed 14, then 14 + 1
			// <= 15, so the default reward replaces the configured one.
			if (Model.HighestMainGameLevelNumberCompleted + 1 <= firstBoosterMatch3InBoosterScreenLevelNumber)
			{
				currentEvent.rewardDataId = "MinimapDefaultReward";
			}
			
			if (!Model.GetRewardIdIsValid(currentEvent.rewardDataId))
			{
				LogIt.Error(TAG, "Missing rewardData for id " + currentEvent.rewardDataId);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Every file named in filesToDownload and in levelsFileList must resolve to a local path.
		/// The first missing one makes the result false.
		/// </summary>
		private bool DownloadRequirementMet(MinimapEventData currentEvent)
		{
			if (currentEvent == null)
			{
				LogIt.Error(TAG, "null currentEvent");
				return false;
			}

			if (currentEvent.filesToDownload != null)
			{
				foreach (var filename in currentEvent.filesToDownload.Values)
				{
					string localPath = ServerService.DownloadManager.Instance.GetLocalPath(filename);
					if (string.IsNullOrEmpty(localPath))
					{
						LogIt.Mukul("File not downloaded:" + filename);

						return false;
					}
				}
			}
			if (currentEvent.levelsFileList != null)
			{
				for(int levelListIndex=0; levelListIndex< currentEvent.levelsFileList.Length; ++levelListIndex)
				{
					var filename = currentEvent.levelsFileList[levelListIndex];
					string localPath = ServerService.DownloadManager.Instance.GetLocalPath(filename);
					if (string.IsNullOrEmpty(localPath))
					{
						LogIt.Mukul("File not downloaded:" + filename);

						return false;
					}
				}
			}

			return true;
		}

		//It is the caller's responsibility to determine if the minimap is complete!
		private bool LevelRequirementMet(MinimapEventData currentEvent)
		{
			if (currentEvent == null ||
				Model == null)
			{
				return false;
			}

			// Example: with requiredLevel 10 and 9 levels completed, the requirement is not met.
			// With 10 completed, it is met.
			if (currentEvent.requiredLevel > Model.HighestMainGameLevelNumberCompleted)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns the first event, in list order, whose window [start - hoursBeforeComingSoon,
		/// end) contains the current server time and whose ID is not completed. Null entries and
		/// events without parsed times are skipped.
		/// </summary>
		private MinimapEventData FindCurrentEvent(List<MinimapEventData> events, bool ignoreServerTime = false)
		{
			if (events == null ||
				Model == null ||
				(!ignoreServerTime && !ServerTime.isServerTimeFetched))
			{
				LogIt.Garth(TAG, "FindCurrentEvent is returning null because something is null or ServerTime is not fetched.");
				return null;
			}

			var currentTime = ServerTime.GetCurrentServerDateTime();

			List<string> completedEventIds;
			if (Model.CompletedEventIds == null)
            {
                completedEventIds = new List<string>();
            }
            else
            {
                // Copies the model's completed IDs, so the lookup below works on a snapshot.
                completedEventIds = new List<string>(Model.CompletedEventIds);
            }
			
            // Now iterate through all events and see if currentTime is within start and end of any event
            for (int index = 0; index < events.Count; ++index)
            {
                var data = events[index];
                if (data == null)
                {
                    continue;
                }

                if (!data.parsedStartTime.HasValue || !data.parsedEndTime.HasValue)
                {
                    LogIt.Error(TAG, "null parsedStartTime or null parsedEndTime for event " + data.ID);
                    continue;
                }

                // Example: a start of 12:00 with hoursBeforeComingSoon = 24 opens the window at
                // 12:00 the day before. The event is found during that coming-soon period too.
                var comingSoonParsedStartTime = data.parsedStartTime.Value -
                    new TimeSpan(0, data.hoursBeforeComingSoon, 0, 0);

                if (currentTime < comingSoonParsedStartTime ||
                    currentTime >= data.parsedEndTime.Value)
                {
                    continue;
                }

                if (completedEventIds.Contains(data.ID))
                {
                    continue;
                }

                return data;
            }
            
            return null;
		}

		#region Static 

		public static bool isActive
		{
			get
			{
				var currentEvent = MinimapEventManager.Instance.GetActiveEvent();

				if (!ServerTime.isServerTimeFetched || currentEvent == null || m_minimapEventDatabase == null)
				{
					return false;
				}

				var currentTime = ServerTime.GetCurrentServerDateTime();

				// Both bounds are strict, so the exact start and end instants count as inactive.
				return currentTime > currentEvent.parsedStartTime
					&& currentTime < currentEvent.parsedEndTime;
			}
		}

		public static bool isComingSoon
		{
			get
			{
				var currentEvent = MinimapEventManager.Instance.GetActiveEvent();

				if (!ServerTime.isServerTimeFetched || currentEvent == null || m_minimapEventDatabase == null)
				{
					return false;
				}

				var currentTime = ServerTime.GetCurrentServerDateTime();

				// comingSoonTime calls GetActiveEvent once more. A null value makes this
				// comparison false.
				return currentTime > comingSoonTime 
					&& currentTime < currentEvent.parsedStartTime;
			}
		}

		public static TimeSpan? timeRemaining
		{
			get
			{
				var currentEvent = MinimapEventManager.Instance.GetActiveEvent();

				if (currentEvent == null || !ServerTime.isServerTimeFetched)
				{
					return null;
				}

				return currentEvent.parsedEndTime - ServerTime.GetCurrentServerDateTime();
			}
		}

		private static DateTime? comingSoonTime
		{
			get
			{
				var currentEvent = MinimapEventManager.Instance.GetActiveEvent();

				if (currentEvent == null || !ServerTime.isServerTimeFetched)
				{
					return null;
				}

				return currentEvent.parsedStartTime - new TimeSpan(0, currentEvent.hoursBeforeComingSoon, 0, 0);
			}
		}

		private static TimeSpan? comingSoonTimeRemaining
		{
			get
			{
				var currentEvent = MinimapEventManager.Instance.GetActiveEvent();
				if(currentEvent == null || !ServerTime.isServerTimeFetched || comingSoonTime == null)
				{
					return null;
				}
				// Time until the real start. This is what comingSoonTimeRemainingText shows.
				return currentEvent.parsedStartTime - ServerTime.GetCurrentServerDateTime();
			}
		}

		public static string comingSoonTimeRemainingText
		{
			get
			{
				string timerText = string.Empty;

				MinimapEventData currentActiveEvent = MinimapEventManager.Instance.GetActiveEvent();

				if (currentActiveEvent != null)
				{
					if (comingSoonTimeRemaining != null && comingSoonTimeRemaining.Value.TotalSeconds > 0)
					{
						// Days are folded into hours so the text does not wrap. Example: 1 day 2 h
						// 3 min 4 s becomes "26:03:04".
						timerText = string.Format("{0:00}:{1:00}:{2:00}", comingSoonTimeRemaining.Value.Hours + comingSoonTimeRemaining.Value.Days*24, comingSoonTimeRemaining.Value.Minutes, comingSoonTimeRemaining.Value.Seconds);
					}
					else
					{
						// A countdown that has passed or cannot be computed reads "00:00:00". With
						// no active event the text is empty.
						timerText = "00:00:00";
					}
				}
				return timerText;
			}
		}

		public static string TimeRemainingText
		{
			get
			{
				string timerText = string.Empty;

				MinimapEventData currentActiveEvent = MinimapEventManager.Instance.GetActiveEvent();

				if (currentActiveEvent != null)
				{
					if (timeRemaining != null && timeRemaining.Value.TotalSeconds > 0)
					{
						// Same format as the coming-soon timer, counting to parsedEndTime instead.
						timerText = string.Format("{0:00}:{1:00}:{2:00}", timeRemaining.Value.Hours + timeRemaining.Value.Days*24, timeRemaining.Value.Minutes, timeRemaining.Value.Seconds);
					}
					else
					{
						timerText = "00:00:00";
					}
				}
				return timerText;
			}
		}
		
		#endregion

		#region Public
		/// <summary>
		/// Returns 0 when there is no active event or it has no level list.
		/// </summary>
		public static int numberOfLevels
		{
			get
			{
				var currentEvent = MinimapEventManager.Instance.GetActiveEvent();

				if (currentEvent == null ||
					currentEvent.levelsFileList == null)
				{
					return 0;
				}

				return currentEvent.levelsFileList.Length;
			}
		}

		/// <summary>
		/// Returns a new list with null entries dropped. If the database is not loaded it returns
		/// an empty list rather than null.
		/// </summary>
		public List<MinimapEventData> GetMinimapEvents(string cohort = DefaultCohortName)
		{
			var ids = new List<MinimapEventData>();

			if (m_minimapEventDatabase == null)
			{
				LogIt.Error(this, "Unexpected null data");
				return ids;
			}

			var minimapEvents = m_minimapEventDatabase.GetMinimapEventsForCohort(cohort);
			for(int n=0; n<minimapEvents.Count; ++n)
			{
				if(minimapEvents[n] == null)
				{
					LogIt.Error(this, "Came across a null data[n].");
					continue;
				}
				ids.Add(minimapEvents[n]);
			}
			return ids;
		}

		public MinimapEventData GetMinimapEventData(string minimapEventId, string cohort = DefaultCohortName)
		{
			List <MinimapEventData> minimapEvents = GetMinimapEvents(cohort);
			for (int i = 0; i < minimapEvents.Count; ++i)
			{
				MinimapEventData minimapEventData = minimapEvents[i];
				// Matches by exact ID within one cohort's list. Like RewardRequirementMet, it can
				// overwrite rewardDataId with the default reward for players below the ColorClear
				// level.
				if (minimapEventData.ID == minimapEventId)
				{
					int personalizedLevelNumber = m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.ColorClear);
					if (Model.HighestMainGameLevelNumberCompleted + 1 <= personalizedLevelNumber)
					{
						minimapEventData.rewardDataId = "MinimapDefaultReward";
					}

					return minimapEventData;
				}
			}
			
			return null;
		}
		#endregion

		#region Handling Download of Minimal Info
		
		#region Private Methods

		private void Start()
		{
			StartCoroutine(InitializationRoutine());
		}

		/// <summary>
		/// Runs in order: load the database, request the current event's files, then every hour
		/// reload the JSON and request files again. The loop never ends while the object lives.
		/// </summary>
		IEnumerator InitializationRoutine()
		{
			yield return StartCoroutine(LoadEventDatabase());

			yield return StartCoroutine(PriorityDownloadCurrentEventFiles());

			while(true)
			{
				yield return new WaitForSeconds(60*60);
				yield return LoadFromCdnRoutine();
				yield return StartCoroutine(PriorityDownloadCurrentEventFiles());
			}
		}

		IEnumerator PriorityDownloadCurrentEventFiles()
		{
			while(Model == null)
			{
				yield return new WaitForSeconds(1);
			}

			MinimapEventData activeEvent = null;
			// Backoff delays are 1, 2, 4, 8 seconds and so on, capped at 3600. The wait repeats
			// until some event passes both the time check and the level check.
			float timeSinceLastAttempto = 1;
			while(activeEvent == null)
			{
				activeEvent = FindCurrentAndLevelRequirementMetEvents();
				if(activeEvent == null)
				{
					yield return new WaitForSeconds(timeSinceLastAttempto);
					timeSinceLastAttempto = Mathf.Min(timeSinceLastAttempto * 2, 60 * 60);
				}
			}
			if (activeEvent.filesToDownload != null)
			{
				foreach(var file in activeEvent.filesToDownload)
				{
					// The request objects are not kept. These are the same files
					// DownloadRequirementMet later looks up with GetLocalPath.
					new CdnRequest(file.Value, Priority.Normal);
				}
			}
			if (activeEvent.levelsFileList != null)
			{
				foreach (var file in activeEvent.levelsFileList)
				{
					new CdnRequest(file, Priority.Normal);
				}
			}
		}

		private MinimapEventData FindCurrentAndLevelRequirementMetEvents()
		{
			if (m_minimapEventDatabase == null)
			{
				LogIt.Error(TAG, "null m_minimap");
				return null;
			}
			if (!ServerTime.isServerTimeFetched)
			{
				return null;
			}

			// Relies on Model being set, because this dereferences it without a check.
			var cohort = Model.Cohort;
			var allEvents = m_minimapEventDatabase.GetMinimapEventsForCohort(cohort);

			MinimapEventData currentEvent = FindCurrentEvent(allEvents);
			if(currentEvent == null)
			{
				return null;
			}

			if(!LevelRequirementMet(currentEvent))
			{
				return null; 
			}

			return currentEvent;
		}
		
		private IEnumerator LoadEventDatabase()
		{
			if (m_minimapEventDatabase != null)
			{
				yield break; // allow this to be 'primed' locally for testing. However, having local minimap database not wrapped in a define can cause issues..
			}
			
			yield return StartCoroutine(LoadFromCdnRoutine());
		}
		
		/// <summary>
		/// Retries forever with doubling waits capped at one hour, and leaves the loop only after a
		/// load attempt does not throw. On hourly reloads the existing database object is reused
		/// and loaded again.
		/// </summary>
		private IEnumerator LoadFromCdnRoutine()
		{
			float retryWaitTime = 1;
			while (true)
			{
				// ** NONLOCAL **
				var request = new CdnRequest(JSON_FILENAME, Priority.Normal);
				yield return request;

				bool hadError = !string.IsNullOrEmpty(request.Error);
				bool fileExists = !hadError && !string.IsNullOrEmpty(request.LocalPath) && File.Exists(request.LocalPath);

				if (!hadError && fileExists)
				{
					try
					{
						if (m_minimapEventDatabase == null)
						{
							m_minimapEventDatabase = ScriptableObject.CreateInstance<MinimapEventDatabase>();
						}
						m_minimapEventDatabase.LoadFromJsonFile(request.LocalPath);
						if (m_minimapEventDatabase != null)
						{
							break; // IT'S ALL GOOD NOW - we found the file
						}
					}
					catch (Exception exception)
					{
						LogIt.Error(TAG, exception.Message);
						// A parse failure clears the shared database, so GetActiveEvent returns
						// null until a later attempt succeeds.
						m_minimapEventDatabase = null;
					}
				}

				yield return new WaitForSeconds(retryWaitTime);
				retryWaitTime = Mathf.Min(retryWaitTime*2, 60*60);
			}
		}
		#endregion
		#endregion
		
		#region rewarding

		public bool ShouldRewardUserForTheCurrentEvent() 
		{
			if (Model == null)
			{
				LogIt.Error(this, "null Model. ShouldRewardUserForTheCurrentEvent() is returning false.");
				return false;
			}
			// Completion means LevelNumberCompleted has reached the active event's level count.
			// With no active event that count is 0.
			bool userCompletedTheEvent = Model.LevelNumberCompleted >= numberOfLevels;
			bool haveRewardedUser = Model.RewardsGivenForActiveEvent;
			return userCompletedTheEvent && !haveRewardedUser;
		}

		#endregion
		#region MVC Model View

		public void Init(IMinimapModel model)
		{
			Model = model;
		}
		#endregion
	}
}
