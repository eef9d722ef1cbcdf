/*
 * Runs a heart-refill purchase popup that extends the confirm/cancel popup with request, accept
 * and send buttons, plus a Facebook button. Clicks on the first three are forwarded to events that
 * are meant to have one listener each, and Facebook clicks go to a separate event. The caller
 * passes coins, cost and the incentive flag through UpdatePopupData before the intro. OnIntroStart
 * then uses that flag, the Facebook login state and the mailbox heart count to choose which
 * objects and buttons are visible. Button click handlers are attached in OnEnable and detached in
 * OnDisable, so reusing the popup does not stack duplicate handlers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class BuyHeartRefillPopup : QuameVio.BubbleShooter.ConfirmCancelPopup
    {
        [SerializeField] private Button m_requestButton;
        [SerializeField] private Button m_acceptButton;
        [SerializeField] private Button m_sendButton;
        [SerializeField] private Text m_playerCoins;
        [SerializeField] private Text m_heartsCostText;

        [SerializeField] private GameObject m_neverFacebookObject;
        [SerializeField] private GameObject m_regularObject;
        [SerializeField] private Button m_facebookButton;

        /// <summary>
        /// Only UpdatePopupData sets this, and only OnIntroStart reads it. UpdatePopupData must
        /// therefore run before the intro; otherwise the default false shows the never-Facebook
        /// object.
        /// </summary>
        private bool m_earnedFacebookIncent = false;

        public Transform attachPoint;

        public event Action FacebookButtonClickedEvent;

        /// <summary>
        /// A second subscriber triggers an error log but is still added, so both would run on
        /// dispatch. SendEvent and AcceptEvent follow the same rule.
        /// </summary>
        public event Action RequestEvent
        {
            add
            {
                if (m_requestEvent != null) {
                    LogIt.Error(this, "Adding another listener to RequestEvent");
                }
                m_requestEvent += value;
            }

            remove
            {
                m_requestEvent -= value;
            }
        }
        private event Action m_requestEvent;

        public event Action SendEvent
        {
            add
            {
                if (m_sendEvent != null) {
                    LogIt.Error(this, "Adding another listener to SendEvent");
                }
                m_sendEvent += value;
            }

            remove
            {
                m_sendEvent -= value;
            }
        }
        private event Action m_sendEvent;

        // Send callback when accepted
        public event Action AcceptEvent
        {
            add
            {
                if (m_acceptEvent != null) {
                    LogIt.Error(this, "Adding another listener to AcceptEvent");
                }
                m_acceptEvent += value;
            }
            remove
            {
                m_acceptEvent -= value;
            }
        }
        private event Action m_acceptEvent;

        /// <summary>
        /// Resets the request and accept backing events, warning if any subscriber was still
        /// attached, then lets the base class clear its own listeners.
        /// </summary>
        public override void ClearListeners()
        {
            if (m_requestEvent != null) {
                LogIt.Warn(this, "Listeners still exist on ClearListeners");
            }
            m_requestEvent = null;
            if (m_acceptEvent != null) {
                LogIt.Warn(this, "Listeners still exist on ClearListeners");
            }
            m_acceptEvent = null;
			base.ClearListeners();
        }

        /// <summary>
        /// Each button is checked with Unity's implicit bool, so any button left unassigned in the
        /// inspector is skipped rather than throwing.
        /// </summary>
        protected override void OnEnable()
        {
			base.OnEnable();
            if (m_facebookButton) {
                m_facebookButton.onClick.AddListener(HandleFacebookButtonClick);
            }
            if (m_sendButton) {
                m_sendButton.onClick.AddListener(DispatchSendEvent);
            }
            if (m_acceptButton) {
                m_acceptButton.onClick.AddListener(DispatchAcceptEvent);
            }
            if (m_requestButton) {
                m_requestButton.onClick.AddListener(DispatchRequestEvent);
            }
        }

        protected override void OnDisable()
        {
			base.OnDisable();
            if (m_facebookButton) {
                m_facebookButton.onClick.RemoveListener(HandleFacebookButtonClick);
            }
            if (m_sendButton) {
                m_sendButton.onClick.RemoveListener(DispatchSendEvent);
            }
            if (m_acceptButton) {
                m_acceptButton.onClick.RemoveListener(DispatchAcceptEvent);
            }
            if (m_requestButton) {
                m_requestButton.onClick.RemoveListener(DispatchRequestEvent);
            }
        }

        
        protected override void OnIntroStart()
        {
			base.OnIntroStart();
            // The incentive flag picks exactly one of the two content objects. A false flag shows
            // the never-Facebook object and hides the regular one.
            if (m_earnedFacebookIncent) {
                m_neverFacebookObject.SetActive(false);
                m_regularObject.SetActive(true);
            } else {
                m_neverFacebookObject.SetActive(true);
                m_regularObject.SetActive(false);
            }
            // The social buttons are managed only when all three are assigned. If any is missing,
            // all three keep whatever active state they already had.
            if (m_requestButton && m_acceptButton && m_sendButton) {
                // When the player is logged out, request, accept and send are all hidden.
                if (!FbService.instance.IsLoggedIn) {
                    m_requestButton.gameObject.SetActive(false);
                    m_acceptButton.gameObject.SetActive(false);
                    m_sendButton.gameObject.SetActive(false);
                    return;
                } else {
                    // Accept and request are mutually exclusive. For example, 2 hearts in the
                    // mailbox shows accept and hides request, while 0 does the reverse; send is
                    // shown whenever the player is logged in.
                    if (MailboxPopup.HeartsInMailbox > 0) {
                        m_acceptButton.gameObject.SetActive(true);
                        m_requestButton.gameObject.SetActive(false);
                    } else {
                        m_acceptButton.gameObject.SetActive(false);
                        m_requestButton.gameObject.SetActive(true);
                    }
                    m_sendButton.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Invokes the single accept subscriber. With no subscriber the click only logs an error
        /// and is dropped.
        /// </summary>
        public void DispatchAcceptEvent()
        {
            if (m_acceptEvent == null) {
                LogIt.Error(this, "No one is listening to this accept");
                return;
            }
            m_acceptEvent();
        }

        public void DispatchRequestEvent()
        {
            if (m_requestEvent == null) {
                LogIt.Error(this, "No one is listening to this request");
                return;
            }
            m_requestEvent();
        }

            // Send callback when clicked
        public void DispatchSendEvent()
        {
            if (m_sendEvent == null) {
                LogIt.Error(this, "No one is listening to this send");
                return;
            }
            m_sendEvent();
        }

        /// <summary>
        /// Public entry point that runs the base popup's confirm handling.
        /// </summary>
        public void DispatchConfirmEvent()
        {
            OnConfirmClicked();
        }

        /// <summary>
        /// Formats both numbers through Localization.ConvertInt for display, then stores the flag
        /// that the next OnIntroStart reads.
        /// </summary>
        public void UpdatePopupData(int coins, int heartsRefillCost, bool earnedFacebookIncent)
        {
            m_playerCoins.text = QuameVio.Frameworks.Localization.Localization.ConvertInt(coins);
            m_heartsCostText.text = QuameVio.Frameworks.Localization.Localization.ConvertInt(heartsRefillCost);
            m_earnedFacebookIncent = earnedFacebookIncent;
        }

        /// <summary>
        /// Unlike the other events, having no subscriber here is silent, and multiple subscribers
        /// are allowed without a warning.
        /// </summary>
        void HandleFacebookButtonClick()
        {
            if (FacebookButtonClickedEvent != null)
                FacebookButtonClickedEvent();
        }
    }
}
