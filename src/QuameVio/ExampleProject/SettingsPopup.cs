// Settings popup: sound effects and music toggles, an About button, and Close.
using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ExampleProject {
    /// <summary>
    /// Turns the sound-effects and music toggles and the About button of this settings popup into
    /// events, each meant for a single listener. OnEnable sets both toggles from the AudioManager
    /// volumes and only then subscribes to them, so restoring the saved values raises no events;
    /// OnDisable unsubscribes. Each public event's add accessor logs an error when a listener is
    /// already attached, but it still adds the new one. ClearListeners drops all three listeners
    /// before the base class clears its own.
    /// </summary>
    public class SettingsPopup : ClosePopup {
        [SerializeField] private Toggle sfxToggle = null;
        [SerializeField] private Toggle bgmToggle = null;
        [SerializeField] private Button aboutButton = null;

        private event Action<bool> m_sfxToggleEvent;
        /// <summary>
        /// If a second listener is added it is combined with the first, so both are called on every
        /// toggle change.
        /// </summary>
        public event Action<bool> SfxToggleEvent {
            add {
                if (m_sfxToggleEvent != null) {
                    LogIt.Error(this, "Adding another SfxToggleEvent listener");
                }
                m_sfxToggleEvent += value;
            }
            remove { m_sfxToggleEvent -= value; }
        }

        private event Action<bool> m_bgmToggleEvent;
        public event Action<bool> BgmToggleEvent {
            add {
                if (m_bgmToggleEvent != null) {
                    LogIt.Error(this, "Adding another BgmToggleEvent listener");
                }
                m_bgmToggleEvent += value;
            }
            remove { m_bgmToggleEvent -= value; }
        }

        private event Action m_aboutButtonClicked;
        public event Action AboutButtonClicked {
            add {
                if (m_aboutButtonClicked != null) {
                    LogIt.Error(this, "Adding another AboutButtonClicked listener");
                }
                m_aboutButtonClicked += value;
            }
            remove { m_aboutButtonClicked -= value; }
        }

        public override void ClearListeners() {
            // The warning appears only when a listener is left over, but all three delegates are
            // cleared either way.
            if (m_sfxToggleEvent != null || m_bgmToggleEvent != null || m_aboutButtonClicked != null) {
                LogIt.Warn(this, "Still had listeners on ClearListeners");
            }
            m_sfxToggleEvent = null;
            m_bgmToggleEvent = null;
            m_aboutButtonClicked = null;

            base.ClearListeners();
        }

        // Shows a setting without reporting it (the toggles report changes only while the popup is enabled).
        public void SetSfxToggleValue(bool isOn) {
            sfxToggle.isOn = isOn;
        }

        public void SetBgmToggleValue(bool isOn) {
            bgmToggle.isOn = isOn;
        }

        #region Monobehaviours
        protected override void OnEnable() {
            base.OnEnable();
            // the saved settings, before the toggles report changes
            sfxToggle.isOn = AudioManager.instance.sfxVolume > 0f;
            bgmToggle.isOn = AudioManager.instance.bgmVolume > 0f;
            sfxToggle.onValueChanged.AddListener(OnSfxToggled);
            bgmToggle.onValueChanged.AddListener(OnBgmToggled);
            // The About button is optional, while both toggles must be assigned or OnEnable throws
            // on the first isOn line.
            if (aboutButton) {
                aboutButton.onClick.AddListener(OnAboutClicked);
            }
        }

        protected override void OnDisable() {
            if (sfxToggle) {
                sfxToggle.onValueChanged.RemoveListener(OnSfxToggled);
            }
            if (bgmToggle) {
                bgmToggle.onValueChanged.RemoveListener(OnBgmToggled);
            }
            if (aboutButton) {
                aboutButton.onClick.RemoveListener(OnAboutClicked);
            }

            base.OnDisable();
        }
        #endregion Monobehaviours

        /// <summary>
        /// Virtual so a subclass can react to the toggle; with no listener attached the change is
        /// dropped without a log.
        /// </summary>
        protected virtual void OnSfxToggled(bool isOn) {
            if (m_sfxToggleEvent != null) {
                m_sfxToggleEvent(isOn);
            }
        }

        protected virtual void OnBgmToggled(bool isOn) {
            if (m_bgmToggleEvent != null) {
                m_bgmToggleEvent(isOn);
            }
        }

        /// <summary>
        /// Unlike the toggles, an About click with no listener is reported as an error, because
        /// nothing would appear.
        /// </summary>
        protected virtual void OnAboutClicked() {
            if (m_aboutButtonClicked == null) {
                LogIt.Error(this, "Want to show About but no one is listening");
            }
            else {
                m_aboutButtonClicked();
            }
        }
    }
}
