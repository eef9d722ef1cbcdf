/*
 * Shows one no-internet popup when any code raises the static no-internet event, or when FbService
 * reports a login, score-sharing or heart-sending failure with the message "NO_INTERNET". Handlers
 * are attached while the component is enabled and detached when it is disabled. Opening the popup
 * stores an optional callback and hooks the popup's close event. Closing unhooks that event,
 * closes the popup through the service and then runs the stored callback once.
 */
using UnityEngine;
using System;
using QuameVio.Popups;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class NetworkServiceErrorHandler : MonoBehaviour
    {
        /// <summary>
        /// The service is read from NewPopupService.Instance on every access and is not cached.
        /// </summary>
        private IPopupService m_popupService { get{ return NewPopupService.Instance; } }

        [SerializeField]
        private string m_noInternetPopup = "FbNoInternetPopup";

        /// <summary>
        /// Only one callback is held, so a second open before a close replaces the first callback,
        /// and the first one never runs.
        /// </summary>
        private event Action m_onPopupClosedCallback;

        /// <summary>
        /// This static entry point lets callers without a reference to a handler ask for the popup.
        /// </summary>
        public static void CallGenericNoInternetEvent(Action onPopupClosedCallback = null)
        {
            if (GenericNoInternetEvent != null)
            {
                GenericNoInternetEvent(onPopupClosedCallback);
            }
        }

        /// <summary>
        /// The empty default delegate means that raising the event with no enabled handler does
        /// nothing.
        /// </summary>
        private static event Action<Action> GenericNoInternetEvent = delegate { };

        private void OnEnable()
        {
            GenericNoInternetEvent += HandleGenericNoInternet;
            // If FbService.instance is null when the component is enabled, its failure events stay
            // unbound until the next enable.
            BindTo(FbService.instance);
        }

        private void OnDisable()
        {
            GenericNoInternetEvent -= HandleGenericNoInternet;
            UnbindFrom(FbService.instance);
        }

        private void BindTo(FbService service)
        {
            if(service != null)
            {
                service.LoginFailedEvent += HandleLoginFail;
                service.ShareScoreFailedEvent += HandleShareScoreFail;
                service.SendHeartsFailedEvent += HandleSendHeartsFail;
            } 
        }

        private void UnbindFrom(FbService service)
        {
            if(service != null)
            {
                service.LoginFailedEvent -= HandleLoginFail;
                service.ShareScoreFailedEvent -= HandleShareScoreFail;
                service.SendHeartsFailedEvent -= HandleSendHeartsFail;
            }
        }

        private void HandleGenericNoInternet(Action onPopupClosedCallback)
        {
            ShowNoInternetPopup(onPopupClosedCallback);
        }

        private void HandleLoginFail(string msg)
        {
            // Failures with any other message are ignored here.
            if(msg == "NO_INTERNET")
            {
                ShowNoInternetPopup();
            }
        }

        private void HandleSendHeartsFail(string msg)
        {
            if(msg == "NO_INTERNET")
            {
                ShowNoInternetPopup();
            }
        }

        private void HandleShareScoreFail(string msg)
        {
            if (msg == "NO_INTERNET")
            {
                ShowNoInternetPopup();
            }
        }

        private void ShowNoInternetPopup(Action onPopupClosedCallback = null)
        {
            ClosePopup popup = m_popupService.GetPopup<ClosePopup>(m_noInternetPopup);
            if (popup != null)
            {
                // Removing the handler before adding it keeps a single subscription when the popup
                // is shown repeatedly, so one close runs the close handler once.
                popup.CloseEvent -= CloseNoInternetPopup;
                popup.CloseEvent += CloseNoInternetPopup;
                m_onPopupClosedCallback = onPopupClosedCallback;
                m_popupService.OpenAndGoToFrontOfQueue(popup);
            }
        }

        private void CloseNoInternetPopup()
        {
            ClosePopup popup = m_popupService.GetPopup<ClosePopup>(m_noInternetPopup);
            if (popup != null)
            {
                // The handler is unhooked, and the callback is cleared after it runs, so a later
                // close does not repeat it.
                popup.CloseEvent -= CloseNoInternetPopup;
                m_popupService.ClosePopup(popup);
                if(m_onPopupClosedCallback != null)
                {
                    m_onPopupClosedCallback();
                    m_onPopupClosedCallback = null;
                }
            }
        }
    }
}
