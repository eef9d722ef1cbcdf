/*
 * Sets up the lose popup. Its heart images show how many hearts remain. On intro it picks the
 * confirm button's label and the close button's visibility from the level's mini-map flag, then
 * plays the lose music once.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;

namespace QuameVio.Lannodex
{
	public class MivilinLosePopup : ConfirmCancelPopup 
	{
		[SerializeField]
		public Image[] m_heartSprites;
		[SerializeField]
		public AudioClip m_loseMusic;
        [SerializeField]
        private Text m_buttonText;
        [SerializeField]
        private GameObject m_closeButtonObject;

        private int m_heartCount;

        public int heartCount 
		{
			get
			{
				return m_heartCount;
			}
			set
			{
				m_heartCount = value;
				// Example: heartCount 3 with five images leaves indices 0-2 white and 3-4 black.
				// Zero or a negative value turns them all black.
				for (int i = 0; i < m_heartSprites.Length; i++)
				{
					m_heartSprites[i].color = (i < m_heartCount) ? Color.white : Color.black;
				}
			}
		}

        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            // On mini-map levels the button leads back to the map and the close button is hidden.
            // The flag defaults to false.
            if(BaseGameInitializer.GetLevelConfiguration<bool>("isMiniMapLevel", false))
            {
                m_buttonText.text = Localization.GetText("MiniMap_BackToMap");
                m_closeButtonObject.SetActive(false);
            }
            else
            {
                m_buttonText.text = Localization.GetText("replay_text");
                m_closeButtonObject.SetActive(true);
            }
            if(m_loseMusic != null)
            {
                AudioClipConfiguration loseConfig;
                AudioClipConfiguration tmpConfig = new AudioClipConfiguration();
                tmpConfig.loop = false;
                tmpConfig.isSting = true;
                loseConfig = tmpConfig;
                int audioMixerIndex;
                AudioManager.instance.PlaySoundEffect(m_loseMusic, loseConfig, out audioMixerIndex);
            }
        }
    }
}
