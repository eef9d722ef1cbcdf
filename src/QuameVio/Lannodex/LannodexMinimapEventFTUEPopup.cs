/*
 * Extends the shared close popup for the event's first-time screen. The play button is wired to
 * OnPlayClicked in OnEnable and unwired in OnDisable. OnPlayClicked raises PlayEvent for its
 * listener. When the intro starts, the header and blurb texts are filled with localized strings
 * whose ids come from the event that MinimapEventManager reports as active.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;
using QuameVio.MinimapEvent;

namespace QuameVio.Lannodex
{
    public class LannodexMinimapEventFTUEPopup
        : BubbleShooter.ClosePopup
    {
        [SerializeField] private Button m_playButton;
        [SerializeField] private Text m_headerText;
        [SerializeField] private Text m_eventBlurbText;

        public event Action PlayEvent
        {
            add
            {
                // Attaching a second listener still adds it, because this check only logs an
                // error.
                if (m_playEvent != null)
                {
                    Debug.LogError("Why are we attaching multiple listeners to " + name + "'s CloseEvent?");
                }

                m_playEvent += value;
            }

            remove { m_playEvent -= value; }
        }

        private event Action m_playEvent;

        protected override void OnEnable()
        {
            base.OnEnable();

            if (m_playButton)
            {
                m_playButton.onClick.AddListener(OnPlayClicked);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (m_playButton)
            {
                m_playButton.onClick.RemoveListener(OnPlayClicked);
            }
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            // The active event is looked up each time the intro starts, so the texts follow
            // whichever event is current at that moment.
            var currentMinimapEvent = MinimapEventManager.Instance.GetActiveEvent();
            if (currentMinimapEvent == null)
            {
                LogIt.Error(this, "How is the minimap event data null. This should never happen. This popup should not be displayed if there is no data");
                // With no active event the texts keep whatever they already showed, and only an
                // error is logged.
                return;
            }
            
            if (m_headerText)
            {
                // The header and blurb are each filled only when their Text field is assigned, so
                // leaving one empty in the inspector skips just that text.
                m_headerText.text = Localization.GetText(currentMinimapEvent.header_id);
            }
            
            if (m_eventBlurbText)
            {
                m_eventBlurbText.text = Localization.GetText(currentMinimapEvent.eventFtueBlurb_id);
            }
        }

        private void OnPlayClicked()
        {
            if (m_playEvent != null)
            {
                m_playEvent.Invoke();
            }
        }
    }
}
