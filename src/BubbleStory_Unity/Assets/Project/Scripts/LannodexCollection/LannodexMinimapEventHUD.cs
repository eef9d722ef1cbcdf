/*
 * Init takes a done callback and chooses from MinimapEventManager's state. With no event, the HUD
 * is hidden. It is shown while the event is active, coming soon, or still owes a reward. Otherwise
 * the ended-event path runs, which may open a one-time popup and hold the callback until that
 * popup closes. Update refreshes the timer text each frame while the HUD is shown. OnClick repeats
 * the same checks, then opens the FTUE popup or loads the minimap scene. The popup flags live in
 * the minimap model and are written back with Save.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.Minimap;
using QuameVio.MinimapEvent;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The minimap event button on the collection map: shows the event's timer and takes the player to the
    /// minimap scene (after the event's FTUE popup the first time). Closes an event that ran out of time.
    /// </summary>
    public class LannodexMinimapEventHUD : MonoBehaviour
    {
        /// <summary>
        /// The scene name passed to LoadingScreen.LoadLevel.
        /// </summary>
        private const string MinimapSceneName = "LannodexMiniMap";

        [SerializeField]
        private CollectionHudManager m_hudManager;

        [SerializeField]
        private Transform m_visualElements;

        [SerializeField]
        private Text m_timerText;

        [SerializeField]
        private GameObject m_comingSoonObject;

        private IMinimapModel m_model;

        /// <summary>
        /// Read from NewPopupService.Instance on every access, not cached.
        /// </summary>
        private IPopupService PopupService
        {
            get { return NewPopupService.Instance; }
        }

        /// <summary>
        /// Created on first use over the save service and kept afterwards, so flags set through it
        /// persist when Save is called on the same instance.
        /// </summary>
        private IMinimapModel Model
        {
            get
            {
                if (m_model == null)
                {
                    m_model = new LannodexMinimapModel(LannodexSaveService.Instance);
                }
                return m_model;
            }
        }

        /// <summary>
        /// Null when there is no manager or no active event; it is read fresh on each access.
        /// </summary>
        private static MinimapEventData ActiveEvent
        {
            get { return MinimapEventManager.Instance != null ? MinimapEventManager.Instance.GetActiveEvent() : null; }
        }

        /// <summary>
        /// Holds the callback from Init until the HUD is settled; DispatchInitCompleteEvent calls
        /// it at most once.
        /// </summary>
        private Action m_initCompleteCallback;

        private void Update()
        {
            // The timer is left untouched while the HUD is hidden or no event exists.
            if (!m_visualElements.gameObject.activeSelf || ActiveEvent == null)
            {
                return;
            }

            bool isComingSoon = MinimapEventManager.isComingSoon;
            m_comingSoonObject.SetActive(isComingSoon);
            m_timerText.text = isComingSoon ? MinimapEventManager.comingSoonTimeRemainingText : MinimapEventManager.TimeRemainingText;
        }

        /// <summary>
        /// Shows or hides the HUD for the active event, then calls <paramref name="doneCallback"/>.
        /// </summary>
        public void Init(Action doneCallback)
        {
            m_initCompleteCallback = doneCallback;

            MinimapEventData currentEvent = ActiveEvent;
            if (currentEvent == null)
            {
                HideHUD();
                DispatchInitCompleteEvent();
                return;
            }

            // Any one of the three keeps the HUD shown, and the callback runs at once.
            if (MinimapEventManager.isActive || MinimapEventManager.isComingSoon || MinimapEventManager.Instance.ShouldRewardUserForTheCurrentEvent())
            {
                m_visualElements.gameObject.SetActive(true);
                DispatchInitCompleteEvent();
                return;
            }

            // the event ran out of time before the player finished it
            HandleEventEnded();
        }

        public void HideHUD()
        {
            m_visualElements.gameObject.SetActive(false);
        }

        public void OnClick()
        {
            // Clicks are ignored while the map cannot scroll.
            if (!m_hudManager.IsScrollEnabled)
            {
                return;
            }

            MinimapEventData currentEvent = ActiveEvent;
            if (currentEvent == null)
            {
                HideHUD();
                return;
            }

            // A coming-soon event shows its timer, but clicking it does nothing.
            if (MinimapEventManager.isComingSoon)
            {
                return;
            }

            // An ended event found on click takes the same path as in Init; when no Init callback
            // is pending, the dispatch there does nothing.
            if (!MinimapEventManager.isActive && !MinimapEventManager.Instance.ShouldRewardUserForTheCurrentEvent())
            {
                HandleEventEnded();
                return;
            }

            // The first play goes through the FTUE popup; the scene loads from that popup's play
            // handler.
            if (!Model.FtuePopupShown)
            {
                OpenFtuePopup();
                return;
            }

            GoToMinimapScene();
        }

        private void DispatchInitCompleteEvent()
        {
            // The field is cleared before the call, so a second dispatch cannot run the callback
            // again, and a callback that calls Init keeps its new callback.
            Action callback = m_initCompleteCallback;
            m_initCompleteCallback = null;
            if (callback != null)
            {
                callback();
            }
        }

        private void GoToMinimapScene()
        {
            LoadingScreen.LoadLevel(MinimapSceneName);
        }

        #region Ended event

        private void HandleEventEnded()
        {
            // The ended popup shows once and only to a player who has visited the minimap scene.
            // The flag is saved and the FAILED analytics event sent before the popup opens. Any
            // other ended case closes the event at once.
            if (Model.HasVisitedMinimapScene && !Model.RanOutOfTimePopupShown)
            {
                Model.RanOutOfTimePopupShown = true;
                Model.Save();
                Sony.Analytics.Minimap_Event(MinimapEffector.FAILED);
                OpenEventEndedPopup();
                return;
            }

            CloseEndedEvent();
        }

        private void OpenEventEndedPopup()
        {
            LannodexMinimapEventEndedPopup popup = PopupService.GetPopup<LannodexMinimapEventEndedPopup>("LannodexMinimapEventEndedPopup");
            // Removing before adding leaves exactly one subscription even if the same popup
            // instance is opened again.
            popup.CloseEvent -= HandleEventEndedPopupClosed;
            popup.CloseEvent += HandleEventEndedPopupClosed;
            PopupService.OpenAndGoToFrontOfQueue(popup);
        }

        private void HandleEventEndedPopupClosed()
        {
            LannodexMinimapEventEndedPopup popup = PopupService.GetPopup<LannodexMinimapEventEndedPopup>("LannodexMinimapEventEndedPopup");
            // Unhooked first, so later openings do not call this handler twice.
            popup.CloseEvent -= HandleEventEndedPopupClosed;
            PopupService.ClosePopup(popup);

            CloseEndedEvent();
        }

        private void CloseEndedEvent()
        {
            // Completes the event, hides the HUD and releases any pending Init callback, in that
            // order.
            LannodexMinimapEventService.Instance.CompleteCurrentEvent();
            HideHUD();
            DispatchInitCompleteEvent();
        }

        #endregion Ended event

        #region FTUE popup

        private void OpenFtuePopup()
        {
            LannodexMinimapEventFTUEPopup popup = PopupService.GetPopup<LannodexMinimapEventFTUEPopup>("LannodexMinimapEventFTUEPopup");
            popup.PlayEvent -= HandleFtuePopupPlayClicked;
            popup.PlayEvent += HandleFtuePopupPlayClicked;
            popup.CloseEvent -= CloseFtuePopup;
            popup.CloseEvent += CloseFtuePopup;
            PopupService.OpenAndGoToFrontOfQueue(popup);
        }

        private void HandleFtuePopupPlayClicked()
        {
            // The flag is saved before leaving the scene, so the FTUE popup does not show again
            // after play.
            Model.FtuePopupShown = true;
            Model.Save();
            CloseFtuePopup();
            GoToMinimapScene();
        }

        /// <summary>
        /// Serves both as the close handler and as a step after play. Closing without play leaves
        /// FtuePopupShown false, so the next click opens the popup again.
        /// </summary>
        private void CloseFtuePopup()
        {
            LannodexMinimapEventFTUEPopup popup = PopupService.GetPopup<LannodexMinimapEventFTUEPopup>("LannodexMinimapEventFTUEPopup");
            // Both handlers are unhooked so a later OpenFtuePopup starts with a single
            // subscription each.
            popup.PlayEvent -= HandleFtuePopupPlayClicked;
            popup.CloseEvent -= CloseFtuePopup;
            PopupService.ClosePopup(popup);
        }

        #endregion FTUE popup
    }
}
