/*
 * Level-start popup that shows a one-based level number. It raises PlayEvent with the zero-based
 * index when confirm is pressed, and CancelEvent on close or back. Each event expects one
 * listener: adding a second logs an error but still subscribes it, and ClearListeners warns about
 * leftovers before dropping them. Clicks are ignored while InputLocker locks the matching input.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ExampleProject {
    public class LevelInfoPopup : AnimatorPopup {
        [SerializeField] private Button confirmButton = null;
        [SerializeField] private Button closeButton = null;
        [SerializeField] private Text levelText = null;
        
        private event Action<int> m_playEvent;
        /// <summary>
        /// The custom accessor detects a duplicate subscription while still combining delegates as
        /// a normal event would.
        /// </summary>
        public event Action<int> PlayEvent {
            add { 
                if(m_playEvent != null) {
                    LogIt.Error(this, "Adding another PlayEvent listener");
                }
                m_playEvent += value; 
            }
            remove { m_playEvent -= value; }
        }

        private int m_levelIndex;

        private event Action m_cancelEvent;
        public event Action CancelEvent {
            add {
                if (m_cancelEvent != null) {
                    LogIt.Error(this, "Adding another CancelEvent listener");
                }

                m_cancelEvent += value;
            }
            remove { m_cancelEvent -= value; }
        }

        public override void ClearListeners() {
            if (m_cancelEvent != null || m_playEvent != null) {
                LogIt.Warn(this, "Still had listeners on ClearListeners");
            }
            m_cancelEvent = null;
            m_playEvent = null;

            base.ClearListeners();
        }

        public int levelIndex {
            get { return m_levelIndex; }
            set {
                m_levelIndex = value;
                // The stored index is zero-based, so index 0 displays the localized "Level" text
                // followed by " 1".
                levelText.text = Localization.GetText("Level") + " " + (m_levelIndex + 1);
            }
        }

        #region Monobehaviours
        protected virtual void OnEnable() {
            confirmButton.onClick.AddListener(OnConfirmClicked);
            closeButton.onClick.AddListener(OnCloseClicked);
        }

        protected virtual void OnDisable() {
            // The checks use Unity's destroyed-object test, since the buttons may already be
            // destroyed when OnDisable runs during teardown.
            if (confirmButton)
                confirmButton.onClick.RemoveListener(OnConfirmClicked);

            if (closeButton)
                closeButton.onClick.RemoveListener(OnCloseClicked);
        }

        protected virtual void OnConfirmClicked() {
            if (!InputLocker.IsLocked(InputLocker.Inputs.PLAY_LEVEL)) {
                if (m_playEvent == null) {
                    LogIt.Error(this, "Playing but no one noticed");
                }
                else {
                    m_playEvent(levelIndex);
                }
            }
        }

        protected virtual void OnCloseClicked() {
            if (!InputLocker.IsLocked(InputLocker.Inputs.OTHER)) {

                if (m_cancelEvent == null) {
                    LogIt.Error(this, "Cancelling but no one noticed");
                }

                else {
                    m_cancelEvent();
                    // The levelAbort analytics event is sent only after a cancel listener has run,
                    // not when the click is locked or has no listener.
                    Sony.Analytics.Basic_Event("levelAbort");
                }
            }
        }

        protected override void OnBackButton() {
            // The back button acts like close only while the popup is fully shown, not
            // transitioning either way, and interactable.
            if (isOn && !isTransitioningIn && !isTransitioningOut && interactable) {
                OnCloseClicked();
            }
        }
        #endregion Monobehaviours

        /// <summary>
        /// Overwrites the header without changing levelIndex, so a later levelIndex assignment
        /// replaces this text.
        /// </summary>
        protected virtual void UpdateLevelHeaderText(string text) {
            levelText.text = text;
        }

		public void ToggleCloseButton(bool enabled)
		{
			closeButton.gameObject.SetActive(enabled);
		}
	}
}
