/*
 * Holds a play button and a level label. A click raises PlayGameplayRequested only when no
 * configured gate component reports that play is not OK. The click listener is attached in
 * OnEnable and removed in OnDisable, so a disabled HUD never raises the event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class PlayButtonHud : MonoBehaviour
    {
        public event Action  PlayGameplayRequested;



        [SerializeField] private Text      m_levelText      = null;
        [SerializeField] private Button    m_playButton     = null;
        /// <summary>
        /// Entries that don't implement IPlayOkComponent are skipped by HandleOnClick, so they
        /// never block play.
        /// </summary>
        [SerializeField] private MonoBehaviour[] m_isPlayOkComponents = null;
        /// <summary>
        /// Stays -1 until the level property is assigned.
        /// </summary>
        private                  int       m_level          = -1;
        public                   int level
        {
            get => m_level;
            set
            {
                m_level = value;
                
                string levelString = value.ToString();
                
                
                // The stored value updates even when no label is assigned.
                if (m_levelText != null)
                {
                    m_levelText.text = levelString;
                }
            }
        }





        public void DisableButton()
        {
            m_playButton.interactable = false;
        }

        void OnEnable()
        {
            m_playButton.onClick.AddListener(HandleOnClick);
        }

        void OnDisable()
        {
            m_playButton.onClick.RemoveListener(HandleOnClick);
        }
        
        void HandleOnClick()
        {
            bool isPlayOk = true;

            // The first component returning false stops the scan; an empty array lets play
            // through.
            foreach (var isPlayOkComponent in m_isPlayOkComponents)
            {
                var ipo = isPlayOkComponent as IPlayOkComponent;
                if (ipo != null && ipo.IsPlayOk() == false)
                {
                    isPlayOk = false;
                    break;
                }
            }

            // With no subscribers the click is silently dropped.
            if (isPlayOk && this.PlayGameplayRequested != null)
            {
                this.PlayGameplayRequested();
            }
        }
    }
}
