/*
 * Unlocks the next collection location once the player's level allows it. OnEnter makes sure the
 * first location is in the unlocked list. It then picks the not-yet-unlocked location with the
 * lowest required level that the current level number reaches, and hands it to a coroutine. The
 * coroutine shows the new-location popup and waits frame by frame until its outro ends. It then
 * adds the location to the unlocked list, calls the location sale helper and finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using QuameVio.Popups;
using QuameVio.Lannodex.Collection;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class UnlockLocationAction : CollectionAction
    {
        #region Data

        /// <summary>
        /// Counted as unlocked regardless of level and never chosen for the popup.
        /// </summary>
        private const string FirstLocationId = "villageLocation";
        private const string PopupKey = "NewLocationPopup";

        #endregion Data

        #region FsmStateAction Methods

        public override void OnEnter()
        {
            base.OnEnter();

            int currentLevelNumber = saveService.playerData.highestLevelCompletedIndex + 1;
            List<string> unlockedLocations = saveService.playerData.UnlockedCollectionLocations;
            CollectionLocationData[] allLocations = CollectionLocationDatabase.Instance.GetAllLocations();

            // Stays null when no location qualifies; the coroutine then logs and finishes.
            int? lowestRequiredLevel = null;
            string lowestLocationToUnlock = null;

            for (int i = 0; i < allLocations.Length; i++)
            {
                string locationId = allLocations[i].Id;
                if (locationId == FirstLocationId)
                {
                    if (!unlockedLocations.Contains(locationId))
                    {
                        unlockedLocations.Add(locationId);
                    }
                }
                else
                {
                    if (allLocations[i].RequiredLevelNumber > currentLevelNumber)
                    {
                        continue;
                    }
                    if (unlockedLocations.Contains(locationId))
                    {
                        continue;
                    }
                    // Example: level number 12 with A (needs 10, unlocked), B (needs 8) and C
                    // (needs 15) picks B. On equal requirements the earlier array entry wins
                    // because the comparison is strict.
                    if (!lowestRequiredLevel.HasValue || allLocations[i].RequiredLevelNumber < lowestRequiredLevel.Value)
                    {
                        lowestRequiredLevel = allLocations[i].RequiredLevelNumber;
                        lowestLocationToUnlock = allLocations[i].Id;
                    }
                }
            }

            StartCoroutine(UnlockRoutine(lowestLocationToUnlock));
        }

        #endregion FsmStateAction Methods

        #region Private Methods

        private IEnumerator UnlockRoutine(string lowestLocationToUnlock)
        {
            if (string.IsNullOrEmpty(lowestLocationToUnlock))
            {
                LogIt.Error(this, "missing lowestLocationToUnlock.");
                Finish();
                yield break;
            }

            NewLocationPopupView newLocationPopup = NewPopupService.Instance.GetPopup<NewLocationPopupView>(PopupKey);
            if (newLocationPopup == null)
            {
                LogIt.Error(this, "null newLocationPopup");
                Finish();
                yield break;
            }

            bool newLocationPopupHasClosed = false;
            // Closing happens in two phases. CloseEvent asks the service to close the popup and
            // refreshes the locations badge; OutroEndEvent fires when the outro ends and releases
            // the wait loop below.
            Action closeRequestedAction = () =>
            {
                NewPopupService.Instance.ClosePopup(newLocationPopup);
                PanesController.RefreshLocationsBadge();
            };
            Action<IPopup> closeCompleteAction = (IPopup popup) =>
            {
                newLocationPopupHasClosed = true;
            };

            newLocationPopup.CloseEvent -= closeRequestedAction;
            newLocationPopup.CloseEvent += closeRequestedAction;
            newLocationPopup.OutroEndEvent -= closeCompleteAction;
            newLocationPopup.OutroEndEvent += closeCompleteAction;

            CollectionLocationData? locationDataNullable = CollectionLocationDatabase.Instance.GetLocationData(lowestLocationToUnlock);
            if (!locationDataNullable.HasValue)
            {
                LogIt.Error(this, "Could not find LocationData for " + lowestLocationToUnlock);
                // Handlers are removed on this early exit because the popup is never opened.
                newLocationPopup.CloseEvent -= closeRequestedAction;
                newLocationPopup.OutroEndEvent -= closeCompleteAction;
                Finish();
                yield break;
            }

            CollectionLocationData locationData = locationDataNullable.Value;
            newLocationPopup.ViewModel = new NewLocationPopupViewModel(locationData);
            NewPopupService.Instance.OpenAndCloseOthers(newLocationPopup);

            // Polls once per frame, so the action finishes only after the outro, not at the close
            // request.
            while (!newLocationPopupHasClosed)
            {
                yield return null;
            }

            // Unity's overloaded null check skips unsubscribing from a destroyed popup.
            if (newLocationPopup != null && newLocationPopup.gameObject != null)
            {
                newLocationPopup.CloseEvent -= closeRequestedAction;
                newLocationPopup.OutroEndEvent -= closeCompleteAction;
            }

            // The unlock is recorded only after the popup closes; an id already present is logged
            // and not added twice.
            if (saveService.playerData.UnlockedCollectionLocations.Contains(lowestLocationToUnlock))
            {
                LogIt.Error(this, "Unlocked " + lowestLocationToUnlock + " even though it is already unlocked");
            }
            else
            {
                saveService.playerData.UnlockedCollectionLocations.Add(lowestLocationToUnlock);
            }

            CollectionLocationHelper.StartLocationSaleIfNoneRunning(lowestLocationToUnlock, saveService);
            Finish();
        }

        #endregion Private Methods
    }
}
