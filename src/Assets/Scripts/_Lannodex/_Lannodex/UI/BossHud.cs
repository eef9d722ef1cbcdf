/*
 * Shows the boss portrait and life meters on boss levels and hides itself otherwise. SetUp decides
 * by whether the shooter is a BossBubbleShooter, resets every meter to full and subscribes
 * HandleBossLifeChanged to the boss's life events. Begin and Finish start and end the meters and
 * toggle the portrait.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio
{
    namespace Lannodex
    {
        public class BossHud : MonoBehaviour
        {
            [SerializeField]
            ImageFillMeter[] m_bossLifeMeters;

            [SerializeField]
            Image m_bossImage;

            [SerializeField]
            Sprite m_gargamelHeadImage;            

            [SerializeField]
            Sprite m_azraelHeadImage;

            public void SetUp(BubbleShooter.BubbleShooter bubbleShooter)
            {
                BossBubbleShooter bossBubbleShooter = bubbleShooter as BossBubbleShooter;
                if (bossBubbleShooter)
                {
					// Only an exact match of this location string selects the lair head sprite;
					// any other location, including an empty one, uses the default head. A missing
					// sprite only logs and leaves the current image.
					if (bossBubbleShooter.levelData.LannodexData.Location == "Azrael's Lair" )
					{
                        if ( m_azraelHeadImage )
                            m_bossImage.sprite = m_azraelHeadImage;
                        else
                            LogIt.Error("BossHud", "Azrael Head image sprite not loaded");
					}
					else
					{
                        if (m_gargamelHeadImage)
                            m_bossImage.sprite = m_gargamelHeadImage;
                        else
                            LogIt.Error("BossHud", "Gargamel Head image sprite not loaded");
					}
                }

                // For a non-boss shooter the cast is null, so meters, portrait and the whole HUD
                // are deactivated and no event is subscribed.
                bool showBossMeter = bossBubbleShooter != null;
                
                for (int i = 0; i < m_bossLifeMeters.Length; ++i)
				{
					// Null slots are skipped here with a warning.
					if (m_bossLifeMeters[i] == null)
					{
						Debug.LogWarning(Time.frameCount + " BossHud had a null m_bossLifeMeters["+i+"]");
						continue;
					}
                    m_bossLifeMeters[i].gameObject.SetActive(showBossMeter);
                    // Meters start full at 1.0, on the same scale HandleBossLifeChanged writes to
                    // fillAmount.
                    m_bossLifeMeters[i].SetInitialValue(1.0f);
                    m_bossLifeMeters[i].fillAmount = 1.0f;
                }

                m_bossImage.gameObject.SetActive(showBossMeter);

                if (showBossMeter)
                {
                    bossBubbleShooter.BossLifeChanged += HandleBossLifeChanged;
                }

                gameObject.SetActive(showBossMeter);
            }

            public void HandleBossLifeChanged(float newBossLife)
            {
                // Every meter shows the same value.
                for (int i = 0; i < m_bossLifeMeters.Length; ++i)
                {
                    m_bossLifeMeters[i].fillAmount = newBossLife;
                }                
            }

            internal void Finish()
            {
                for (int i = 0; i < m_bossLifeMeters.Length; ++i)
                {
                    m_bossLifeMeters[i].Finish();
                }
                m_bossImage.enabled = false;
                gameObject.SetActive( false );
            }

            /// <summary>
            /// Begin re-enables the portrait and starts the meters but does not reactivate the
            /// HUD's GameObject; after Finish, only SetUp turns it back on.
            /// </summary>
            internal void Begin()
            {
                for (int i = 0; i < m_bossLifeMeters.Length; ++i)
                {
                    m_bossLifeMeters[i].Begin();
                }
                m_bossImage.enabled = true;
            }
        }
    }
}
