/*
 * Starts an unlimited-hearts event the first time the player meets it, finishing at once when no
 * event is current or its id is already stored. Otherwise it hands the event window to the heart
 * service, records the id and a timestamp, saves and reports the remaining minutes. The info popup
 * opens only if the heart service then reports the event active; its confirm closes it and
 * finishes.
 */
using System;
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class UnlimitedHeartsEventFirstTimeAction : CollectionAction
    {
        #region FsmStateAction Methods

        public override void OnEnter()
        {
            base.OnEnter();

            UnlimitedHeartsEventData currentEvent = UnlimitedHeartsEventManager.GetCurrentEvent();
            if (currentEvent == null)
            {
                Finish();
                return;
            }

            // The stored event id makes this a one-time step per event.
            if (saveService.playerData.currentUnlimitedHeartsEvent == currentEvent.id)
            {
                Finish();
                return;
            }

            DateTimeOffset now = DateTimeOffset.UtcNow;
            TimeSpan duration = new TimeSpan(currentEvent.hourDuration, 0, 0);
            heartService.SetUnlimitedHeartsEvent(currentEvent.startDate, duration);
            saveService.playerData.currentUnlimitedHeartsEvent = currentEvent.id;
            saveService.playerData.unlimitedHeartsEventTimeStamp = now;
            saveService.Save(false);

            DateTimeOffset endDate = currentEvent.startDate.Add(duration);
            // Remaining time counts from the event start, not from now. A start of 10:00 with 24
            // hours and now at 12:30 gives 21 h 30 min, reported as 1290 minutes; the cast
            // truncates seconds.
            TimeSpan remaining = endDate - now;
            Sony.Analytics.Lives_Event(LifeEffector.START_UNLIMITED, (int)remaining.TotalMinutes);

            if (heartService.isUnlimitedHeartsEventActive)
            {
                OpenUnlimitedHeartsEventPopup();
            }
            else
            {
                Finish();
            }
        }

        #endregion FsmStateAction Methods

        #region Unlimited hearts event popup

        private void OpenUnlimitedHeartsEventPopup()
        {
            UnlimitedHeartsEventPopup popup = popupService.GetPopup<UnlimitedHeartsEventPopup>("UnlimitedHeartsEventPopup");
            UnlimitedHeartsEventData currentEvent = UnlimitedHeartsEventManager.GetCurrentEvent();
            // Re-reads the event; with none current, the popup falls back to 0 hours and the
            // default description key.
            int hourDuration = currentEvent == null ? 0 : currentEvent.hourDuration;
            string messageLocalizationId = currentEvent == null ? "UH_EventDesc" : currentEvent.messageLocalizationId;
            popup.Init(heartService, hourDuration, messageLocalizationId);
            popup.ConfirmEvent += OnUnlimitedHeartsEventPopupConfirmClicked;
            popupService.OpenAndGoToFrontOfQueue(popup);
        }

        private void OnUnlimitedHeartsEventPopupConfirmClicked()
        {
            CloseUnlimitedHeartsEventPopup();
            Finish();
        }

        private void CloseUnlimitedHeartsEventPopup()
        {
            // Looked up by the same key as when opening, so the handler removed here is the one
            // added there.
            UnlimitedHeartsEventPopup popup = popupService.GetPopup<UnlimitedHeartsEventPopup>("UnlimitedHeartsEventPopup");
            popup.ConfirmEvent -= OnUnlimitedHeartsEventPopupConfirmClicked;
            popupService.ClosePopup(popup);
        }

        #endregion Unlimited hearts event popup
    }
}
