/*
 * Settings popup extended for pausing. It adds a quit button, forwarded through a single-listener
 * QuitEvent, and a header chosen from the level configuration.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ExampleProject {
    public class PausePopup : SettingsPopup {
        [SerializeField] private Button quitButton = null;
        [SerializeField] private Text levelText = null;

        private event Action m_quitEvent;
        /// <summary>
        /// As in the level popup, a second subscriber is logged as an error but is still added.
        /// </summary>
        public event Action QuitEvent {
            add { 
                if(m_quitEvent != null) {
                    LogIt.Error(this, "Adding another QuitEvent listener");
                }
                m_quitEvent += value;
            }
            remove { m_quitEvent -= value; }
        }

        public override void ClearListeners() {
            if (m_quitEvent != null) {
                LogIt.Warn(this, "Still had listeners on ClearListeners");
            }
            m_quitEvent = null;

            base.ClearListeners();
        }

        private int m_levelIndex;
        public int levelIndex {
            get { return m_levelIndex; }
            set { 
                m_levelIndex = value;
                // Minimap and infinity levels, set by configuration flags that default to false,
                // show the localized pause title instead of a level number. Otherwise index 4
                // reads as "Level 5".
                if(BaseGameInitializer.GetLevelConfiguration<bool>("isMiniMapLevel", false) || BaseGameInitializer.GetLevelConfiguration<bool>("isInfinity", false)) { 
                    levelText.text = Frameworks.Localization.Localization.GetText("Pause_Title");
                }
                else {
                    levelText.text = Frameworks.Localization.Localization.GetText("Level") + " " + (m_levelIndex + 1);
                }
            }
        }

        #region Monobehaviours
        protected override void OnEnable() {
            // Base listeners are attached first here and detached last in OnDisable, so setup and
            // teardown mirror each other.
            base.OnEnable();
            quitButton.onClick.AddListener(OnQuitButtonClicked);
        }

        protected override void OnDisable() {
            // Guarded because the button may already be destroyed during teardown.
            if (quitButton)
                quitButton.onClick.RemoveListener(OnQuitButtonClicked);

            base.OnDisable();
        }

        protected virtual void OnQuitButtonClicked() {
            if (m_quitEvent == null) {
                LogIt.Error(this, "Want to quit but no one is listening");
            }
            else {
                m_quitEvent();
            }
        }
        #endregion Monobehaviours
    }
}
