/*
 * Polls the heart service every frame and mirrors its state in a heart widget: the count or the
 * unlimited icon, a countdown, gradient and outline colours, and a plus button whose clicks are
 * forwarded through PlusClickEvent. Nothing is cached, so every Update rereads the service and
 * rewrites each element. All serialized references must be assigned, because none of them is
 * null-checked.
 */
using System;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ExampleProject {

    public class HeartCounter : MonoBehaviour {
        [SerializeField] private Text m_countText = null;
        [SerializeField] private Text m_timerText = null;
        [SerializeField] private HeartService m_heartService = null;
        [SerializeField] private Button m_plusButton = null;
        [SerializeField] private GameObject m_unlimitedIcon = null;

        [SerializeField] private GradientColor m_textColorComponent = null;
        [SerializeField] private BetterOutline m_outlineComponent = null;
        [SerializeField] private Color m_regularColor1;
        [SerializeField] private Color m_regularColor2;
        [SerializeField] private Color m_regularOutlineColor;
        [SerializeField] private Color m_eventColor1;
        [SerializeField] private Color m_eventColor2;
        [SerializeField] private Color m_eventOutlineColor;

        public event Action PlusClickEvent;

        #region Monobehaviours
        /// <summary>
        /// Subscribing in OnEnable and unsubscribing in OnDisable keeps exactly one listener across
        /// repeated enable cycles.
        /// </summary>
        private void OnEnable() {
            m_plusButton.onClick.AddListener(OnPlusButtonClicked);
        }

        private void OnDisable() {
            m_plusButton.onClick.RemoveListener(OnPlusButtonClicked);
        }

        private void Update() {
            UpdateTimer();
            UpdateTimerColor();
            UpdateHeartCount();
            UpdatePlusButtonVisibility();
        }
        #endregion Monobehaviours

        #region UI Callback
        private void OnPlusButtonClicked() {
            if (PlusClickEvent != null) {
                PlusClickEvent();
            }
        }

        private void UpdatePlusButtonVisibility() {
            // Shown while below the cap or while unlimited hearts are active. For example, 3 of 5
            // hearts shows it, and 5 of 5 without unlimited hides it.
            bool showPlusButton = m_heartService.heartsRemaining < m_heartService.maxHearts || m_heartService.isUnlimitedHeartsActive;
            m_plusButton.gameObject.SetActive(showPlusButton);
        }

        private void UpdateHeartCount() {
            // While unlimited hearts are active, the number is blanked and the icon stands in for
            // it.
            if (m_heartService.isUnlimitedHeartsActive) {
                m_unlimitedIcon.SetActive(true);
                m_countText.text = string.Empty;
            }
            else {
                m_unlimitedIcon.SetActive(false);
                m_countText.text = m_heartService.heartsRemaining.ToString();
            }
        }

        private void UpdateTimer() {
            if (m_heartService.isUnlimitedHeartsActive) {
                // An active unlimited-hearts event takes priority over a booster for the displayed
                // time. A null remaining time falls back to a zero countdown.
                TimeSpan? timeRemaining = m_heartService.isUnlimitedHeartsEventActive ? m_heartService.unlimitedHeartsEventTimeLeft : m_heartService.unlimitedHeartsBoosterTimeLeft;

                if (timeRemaining != null) {
                    m_timerText.text = timeRemaining.Value.ToColonSeparatedString();
                }
                else {
                    m_timerText.text = TimeSpan.Zero.ToColonSeparatedString();
                }
            }
            else {
                TimeSpan? outTime = m_heartService.timeUntilNextHeart;

                if (outTime != null) {
                    TimeSpan ts = (TimeSpan)m_heartService.timeUntilNextHeart;
                    m_timerText.text = ts.ToColonSeparatedString();
                }
                else {
                    // When there is no time until the next heart, the hearts are treated as full
                    // and the localized "Full" text is shown.
                    m_timerText.text = Localization.GetText("Full");
                }
            }
        }

        private void UpdateTimerColor() {
            // Event colours apply only while the unlimited-hearts event is active. Unlimited
            // hearts that come from a booster alone keep the regular colours.
            if(m_heartService.isUnlimitedHeartsEventActive) {
                m_textColorComponent.firstColor = m_eventColor1;
                m_textColorComponent.secondColor = m_eventColor2;
                m_outlineComponent.effectColor = m_eventOutlineColor;
            }
            else {
                m_textColorComponent.firstColor = m_regularColor1;
                m_textColorComponent.secondColor = m_regularColor2;
                m_outlineComponent.effectColor = m_regularOutlineColor;
            }
        }
        #endregion UI Callback
    }

}
