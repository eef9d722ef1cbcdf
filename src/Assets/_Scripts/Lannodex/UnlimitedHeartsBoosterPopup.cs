/*
 * Shows the unlimited-hearts booster countdown while the popup is open, reading the time left each
 * frame from the HeartService passed to Init, and closes the popup through the confirm path once
 * the booster is no longer active.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using QuameVio.Music;
using QuameVio.Services;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex {
    public class UnlimitedHeartsBoosterPopup : ConfirmPopup {
    [SerializeField]
    private Text m_timerText;

    private HeartService m_heartService = null;

    public void Init(HeartService heartService) {
        m_heartService = heartService;
    }

    protected override void Update() {
        base.Update();
        if (!isOn)
            return;

        UpdateCountdownText();

        // The close waits until no intro or outro transition is running, so it happens only while
        // the popup is fully shown.
        if (!m_heartService.isUnlimitedHeartsBoosterActive && !isTransitioningIn && !isTransitioningOut) {
            OnConfirmClicked();
        }            
    }

    private void UpdateCountdownText() {
        if (m_heartService.isUnlimitedHeartsBoosterActive) {
            if (m_heartService.unlimitedHeartsBoosterTimeLeft != null) {
                TimeSpan tempTimeSpan = (TimeSpan)m_heartService.unlimitedHeartsBoosterTimeLeft;

                // Hours appear only when at least one is left: 1h 5m 3s shows 01:05:03, while 4m
                // 7s shows 04:07.
                if (tempTimeSpan.Hours > 0) {
                    m_timerText.text = string.Format("{0:00}:{1:00}:{2:00}", tempTimeSpan.Hours, tempTimeSpan.Minutes, tempTimeSpan.Seconds);
                } else {
                    m_timerText.text = string.Format("{0:00}:{1:00}", tempTimeSpan.Minutes, tempTimeSpan.Seconds);
                }
            }
        } else {
            m_timerText.text = string.Format("{0:00}:{1:00}", 0, 0);
        }
    }
}

}
