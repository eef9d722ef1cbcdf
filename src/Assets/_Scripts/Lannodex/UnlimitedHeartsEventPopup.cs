/*
 * Shows the unlimited-hearts event popup. Init supplies the HeartService, an event length and a
 * localization id, and the intro builds the description from them. Each frame the countdown is
 * refreshed, and the popup closes through the confirm path once the event is no longer active and
 * no transition is running.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using QuameVio.Frameworks.Localization;
using QuameVio.Music;
using QuameVio.Services;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex {
    public class UnlimitedHeartsEventPopup : ConfirmPopup {
    [SerializeField]
    private Text m_timerText;
    [SerializeField]
    private UITextLocalizer m_descTextLocalizer = null;

    private HeartService m_heartService = null;
    private int m_eventDuration = 0;
    private string m_messageLocalizationId = string.Empty;   

    public void Init(HeartService heartService, int eventDuration, string messageLocalizationId) {
        m_heartService = heartService;
        m_eventDuration = eventDuration;
        m_messageLocalizationId = messageLocalizationId;
    }

    protected override void OnIntroStart() {
        base.OnIntroStart();

        // A length of zero or less blanks the description. Otherwise the localized text is
        // refreshed for the given id and its [x] placeholder is replaced, so a length of 3 turns
        // [x] into 3.
        if (m_eventDuration <= 0) {
            m_descTextLocalizer.text.text = string.Empty;
        } else {
            m_descTextLocalizer.id = m_messageLocalizationId;
            m_descTextLocalizer.RefreshText();
            m_descTextLocalizer.text.text = m_descTextLocalizer.text.text.Replace("[x]", m_eventDuration.ToString());
        }
    }

    protected override void Update() {
        base.Update();
        if (!isOn)
            return;

        UpdateCountdownText();

        if (!m_heartService.isUnlimitedHeartsEventActive && !isTransitioningIn && !isTransitioningOut) {
            OnConfirmClicked();
        }
    }

    private void UpdateCountdownText() {
        // Falls back to zero time when the service is missing, the event is inactive or no time
        // left is reported.
        TimeSpan tempUnlimitedEventTime = TimeSpan.Zero;
        if (m_heartService != null && m_heartService.isUnlimitedHeartsEventActive && m_heartService.unlimitedHeartsEventTimeLeft != null) {
            tempUnlimitedEventTime = (TimeSpan)m_heartService.unlimitedHeartsEventTimeLeft;
        }
        m_timerText.text = tempUnlimitedEventTime.ToColonSeparatedString();
    }
}

}
