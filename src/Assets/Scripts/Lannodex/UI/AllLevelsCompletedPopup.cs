/*
 * Plays an optional sound effect when the popup's intro finishes, after the base close-popup intro
 * handling has run.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class AllLevelsCompletedPopup : ClosePopup
    {
        [SerializeField] private AudioClip m_popupOpenSFX;

        protected override void OnIntroEnd()
        {
            base.OnIntroEnd();
            if(m_popupOpenSFX)
            {
                AudioManager.instance.PlaySoundEffect(m_popupOpenSFX);
            }
        }
    }
}
