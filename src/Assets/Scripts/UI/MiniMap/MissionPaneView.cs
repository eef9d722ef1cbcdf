/*
 * Shows one of three mini-map panels: a mission with its objective and level, a timed challenge,
 * or a coming-soon notice. Each view model change runs SetDisplayRoutine, which picks the panel
 * from MissionExists and ChallengeExists. Update keeps the challenge timer text current each
 * frame, and play button clicks go to the view model.
 */
using System.Collections;
using QuameVio.Frameworks.Localization;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class MissionPaneView : BaseView<IMissionPaneViewModel>
    {
        [SerializeField]
        GameObject m_missionObject;
        [SerializeField] 
        GameObject m_missionComingSoonObject;
        [SerializeField] 
        GameObject m_heftysChallengeObject;
        [SerializeField]
        CanvasGroup m_missionPaneCG;
        [SerializeField]
        Image m_objectiveImage;
        [SerializeField]
        Button m_missionPlayButton;
        [SerializeField]
        Button m_heftysPlayButton;
        [SerializeField]
        Text m_heftysChallengeTimer;
        [SerializeField]
        Text m_missionMessageText;
        [SerializeField]
        Text m_playButtonText;

        void Start()
        {
            // Deactivating at start also runs OnDisable, which removes the button listeners until
            // the pane is enabled again.
            gameObject.SetActive(false);
        }

        void OnEnable()
        {
            if (m_missionPlayButton)
            {
                m_missionPlayButton.onClick.AddListener(HandleMissionPlayButtonClick);
            }
            
            if (m_heftysPlayButton)
            {
                m_heftysPlayButton.onClick.AddListener(HandleHeftysPlayButtonClick);
            }
        }

        void OnDisable()
        {
            if (m_missionPlayButton)
            {
                m_missionPlayButton.onClick.RemoveListener(HandleMissionPlayButtonClick);
            }
            
            if (m_heftysPlayButton)
            {
                m_heftysPlayButton.onClick.RemoveListener(HandleHeftysPlayButtonClick);
            }
        }

        public void HidePane()
        {
            // This only fades the pane out; the active panels and button listeners stay as they
            // are, and the next refresh sets alpha back to 1.
            m_missionPaneCG.alpha = 0;
        }

        void Update()
        {
            // Runs every frame, so the timer text follows the view model's remaining time while a
            // challenge exists.
            if (ViewModel.ChallengeExists)
            {
                m_heftysChallengeTimer.text = ViewModel.TimeRemainingTextForHeftys;
            }
        }

        IEnumerator SetDisplayRoutine()
        {
            m_missionPaneCG.alpha = 1;
            
            // The panel is chosen one frame after the pane becomes visible.
            yield return null;

            if (ViewModel.MissionExists)
            {
                // A mission comes before a challenge: when both exist, only the mission panel
                // shows.
                m_playButtonText.text = ViewModel.LevelToBePlayed.ToString();
                m_missionObject.SetActive(true);
                m_missionComingSoonObject.SetActive(false);
                m_heftysChallengeObject.SetActive(false);

                if (m_objectiveImage)
                {
                    m_objectiveImage.sprite = ViewModel.ObjectiveImage;
                }

                if(m_missionMessageText)
                {
                    m_missionMessageText.text = Localization.GetText("MissionPane_ObjectiveText");
                }
            }
            else
            {
                m_missionObject.SetActive(false);

                if (!ViewModel.ChallengeExists)
                {
                    m_missionComingSoonObject.SetActive(true);
                    m_heftysChallengeObject.SetActive(false);
                    // With neither a mission nor a challenge, the timer text becomes the
                    // coming-soon text; Update leaves it alone until a challenge exists.
                    m_heftysChallengeTimer.text = Localization.GetText("MiniMapEvent_ComingSoon");
                }
                else
                {
                    m_missionComingSoonObject.SetActive(false);
                    m_heftysChallengeObject.SetActive(true);
                }
            }

            if (!ViewModel.MissionExists && !ViewModel.ChallengeExists)
            {
                m_missionComingSoonObject.SetActive(true);
                m_missionObject.SetActive(false);
                m_heftysChallengeObject.SetActive(false);
            }
        }

        protected override void RefreshView()
        {
            // Each refresh starts its own coroutine, so quick successive refreshes all run, and
            // the last to finish decides the panels.
            StartCoroutine(SetDisplayRoutine());
        }

        protected override void RefreshProperty(string key)
        {
            // The key is ignored; any property change redraws the whole pane.
            RefreshView();
        }

        void HandleMissionPlayButtonClick()
        {
            ViewModel.HandleMissionPlayButtonClick();
        }

        void HandleHeftysPlayButtonClick()
        {
            ViewModel.HandleHeftysPlayButtonClick();
        }
    }
}
