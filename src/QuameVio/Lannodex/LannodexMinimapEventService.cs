// The player's progress through the active minimap event: level wins and losses, the reward, and closing the event
// so the next one can start. Created by BaseMinimapInitializer on a DontDestroyOnLoad object.
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.MinimapEvent;
using QuameVio.ServerService;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class LannodexMinimapEventService : MonoBehaviour
    {
        private const string WinOutcome = "WIN";
        private const string LoseOutcome = "LOSE";

        public static LannodexMinimapEventService Instance { get; private set; }

        private IMinimapModel Model { get; set; }

        private void Awake()
        {
            // A second instance only logs; it still replaces Instance, so the last Awake wins.
            if (Instance != null)
            {
                LogIt.Error(this, "LannodexMinimapEventService is created twice!");
            }

            Instance = this;
        }

        public void Init(IMinimapModel model)
        {
            Model = model;
        }

        #region Progress

        /// <summary>
        /// Number of levels of the active event the player has completed.
        /// </summary>
        public int GetCurrentEventProgress()
        {
            // Returns 0 before Init, which is the same value CompleteCurrentEvent and
            // ResetCurrentMinimapEvent leave behind.
            return Model != null ? Model.LevelNumberCompleted : 0;
        }

        public void RecordLevelWin(int levelNumber)
        {
            if (Model == null)
            {
                LogIt.Error(this, "Cannot RecordLevelWin with a null Model");
                return;
            }

            // Stores the level number as given rather than adding to it, so passing a lower number
            // moves progress back.
            Model.LevelNumberCompleted = levelNumber;
            RecordLevelOutcome(WinOutcome);
        }

        public void RecordLevelLoss()
        {
            if (Model == null)
            {
                LogIt.Error(this, "Cannot RecordLevelLoss with a null Model");
                return;
            }

            RecordLevelOutcome(LoseOutcome);
        }

        /// <summary>
        /// Forgets the last level outcome once the minimap scene has shown it, or when a recorded loss is taken back.
        /// </summary>
        public void ResetLevelWinStatus()
        {
            if (Model == null)
            {
                LogIt.Error(this, "Cannot ResetLevelWinStatus with a null Model");
                return;
            }

            // Only the outcome is cleared; LastLevelOutcomeTime keeps its value.
            Model.LastLevelOutcome = string.Empty;
            Model.Save();
        }

        /// <summary>
        /// Sends the player back to the first level of the event (a loss in a rogue-like event).
        /// </summary>
        public void ResetCurrentMinimapEvent()
        {
            if (Model == null)
            {
                LogIt.Error(this, "Cannot ResetCurrentMinimapEvent with a null Model");
                return;
            }

            // Only the level count is reset; the outcome, reward flag, popup flags and active
            // event id are kept.
            Model.LevelNumberCompleted = 0;
            Model.Save();
        }

        /// <summary>
        /// Does not check Model for null; callers must check it first.
        /// </summary>
        private void RecordLevelOutcome(string outcome)
        {
            Model.LastLevelOutcome = outcome;
            Model.LastLevelOutcomeTime = DateTimeOffset.UtcNow;
            Model.Save();
        }

        /// <summary>
        /// Time since the player first entered the active event's scene.
        /// </summary>
        public TimeSpan GetTimeSpent()
        {
            if (Model == null)
            {
                return TimeSpan.Zero;
            }

            DateTimeOffset now = ServerTime.GetCurrentServerDateTime();
            // Measured against server time rather than the device clock.
            return now - Model.TimePlayerStartedEvent;
        }

        #endregion Progress

        #region Reward and completion

        public string GetRewardIdForCurrentEvent()
        {
            // Null when there is no manager or no active event, and callers get null back.
            MinimapEventData currentEvent = MinimapEventManager.Instance != null ? MinimapEventManager.Instance.GetActiveEvent() : null;
            if (currentEvent == null)
            {
                LogIt.Error(this, "Cannot GetRewardIdForCurrentEvent without an active event");
                return null;
            }

            return currentEvent.rewardDataId;
        }

        public void RewardsGivenToUser()
        {
            if (Model == null)
            {
                LogIt.Error(this, "Cannot record RewardsGivenToUser with a null Model");
                return;
            }

            Model.RewardsGivenForActiveEvent = true;
            Model.Save();
        }

        /// <summary>
        /// Closes the active event (finished or out of time): it is recorded as played and the per-event progress is
        /// cleared so the next event starts fresh.
        /// </summary>
        public void CompleteCurrentEvent()
        {
            if (Model == null)
            {
                LogIt.Error(this, "Cannot CompleteCurrentEvent with a null Model");
                return;
            }

            // An empty id skips the record, but the reset below still runs.
            if (!string.IsNullOrEmpty(Model.ActiveEventId))
            {
                Model.RecordEventIdAsComplete(Model.ActiveEventId);
            }

            // Every per-event field is cleared before the one Save call, so an unsaved partial
            // reset is never written.
            Model.ActiveEventId = string.Empty;
            Model.LevelNumberCompleted = 0;
            Model.LastLevelOutcome = string.Empty;
            Model.RewardsGivenForActiveEvent = false;
            Model.FtuePopupShown = false;
            Model.RanOutOfTimePopupShown = false;
            Model.HasVisitedMinimapScene = false;
            Model.Save();
        }

        #endregion Reward and completion

        #region Scene loading

        /// <summary>
        /// Makes sure the files the active event lists for <paramref name="sceneName"/> are downloaded before that scene loads.
        /// </summary>
        public IEnumerator LoadAtlasesBeforeMinimapEvent(string sceneName)
        {
            MinimapEventData currentEvent = MinimapEventManager.Instance != null ? MinimapEventManager.Instance.GetActiveEvent() : null;
            if (currentEvent == null || currentEvent.loadFilesBeforeSceneLoad == null || string.IsNullOrEmpty(sceneName))
            {
                yield break;
            }

            List<string> filenames;
            // A scene that is not listed, or is listed with null, needs no downloads.
            if (!currentEvent.loadFilesBeforeSceneLoad.TryGetValue(sceneName, out filenames) || filenames == null)
            {
                yield break;
            }

            // Files are requested one at a time; each request waits until the previous one
            // finishes.
            for (int i = 0; i < filenames.Count; i++)
            {
                CdnRequest request = new CdnRequest(filenames[i], Priority.High);
                yield return request;

                // A failed file is logged and the loop moves on, so the coroutine still ends
                // normally and the scene load goes ahead.
                if (!string.IsNullOrEmpty(request.Error))
                {
                    LogIt.Error(this, "Could not load " + filenames[i] + " before " + sceneName + ": " + request.Error);
                }
            }
        }

        #endregion Scene loading
    }
}
