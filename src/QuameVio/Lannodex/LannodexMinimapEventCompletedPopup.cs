/*
 * Extends the shared close popup with a share button and an intro sound. The button's click is
 * wired in OnEnable and unwired in OnDisable, so a disabled popup never reacts to it. A click
 * forwards to whatever is attached to ShareEvent. The intro sound plays right after the base intro
 * starts, and only when a clip is assigned.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class LannodexMinimapEventCompletedPopup
        : BubbleShooter.ClosePopup
    {
        [SerializeField] private Button m_shareButton;
        [SerializeField] private AudioClip m_popupIntroSfx;

        public event Action ShareEvent
        {
            add
            {
                // Attaching a second listener still adds it, because this check only logs an
                // error.
                if (m_shareEvent != null)
                {
                    Debug.LogError("Why are we attaching multiple listeners to " + name + "'s ShareEvent?");
                }

                m_shareEvent += value;
            }

            remove { m_shareEvent -= value; }
        }

        private event Action m_shareEvent;

        protected override void OnEnable()
        {
            base.OnEnable();

            if (m_shareButton)
            {
                m_shareButton.onClick.AddListener(OnShareClicked);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (m_shareButton)
            {
                m_shareButton.onClick.RemoveListener(OnShareClicked);
            }
        }
        
        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            if (m_popupIntroSfx)
                AudioManager.instance.PlaySoundEffect(m_popupIntroSfx);
        }

        private void OnShareClicked()
        {
            // With no listener attached, a click does nothing.
            if (m_shareEvent != null)
            {
                m_shareEvent.Invoke();
            }
        }
    }
}
