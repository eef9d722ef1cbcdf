/*
 * Lets any code slide every enabled gameplay HUD panel in or out at once through the static
 * SlideIn and SlideOut calls. Each instance joins the shared static events while enabled, leaves
 * them on disable, and responds by setting its animator bool.
 */
using System;
using UnityEngine;

namespace QuameVio
{
    namespace Lannodex
    {
        public class GameplayHudSlide : MonoBehaviour
        {
            [SerializeField]
            Animator m_slideAnimation;

            [SerializeField]
            string m_animBoolName = "SlideOut";

            /// <summary>
            /// Allows an animator whose bool has the opposite meaning: with the default true,
            /// SlideOut sets the bool to true and SlideIn sets it to false; with false, both are
            /// inverted.
            /// </summary>
            [SerializeField]
            bool m_animValueToSlideOut = true;

            /// <summary>
            /// The empty delegates mean the events are never null, so SlideIn and SlideOut can fire
            /// with no instance enabled.
            /// </summary>
            static event Action SlideInEvent = delegate { };
            static event Action SlideOutEvent = delegate { };

            public static void SlideOut()
            {
                SlideOutEvent();
            }

            public static void SlideIn()
            {
                SlideInEvent();
            }

            private void OnEnable()
            {
                SlideInEvent += HandleSlideIn;
                SlideOutEvent += HandleSlideOut;
            }

            private void OnDisable()
            {
                SlideInEvent -= HandleSlideIn;
                SlideOutEvent -= HandleSlideOut;
            }

            private void HandleSlideIn()
            {
                if (m_slideAnimation == null)
                {
                    LogIt.Error("GameplayHudSlide", "m_slideAnimation cannot be null");
                    return;
                }
                m_slideAnimation.SetBool(m_animBoolName, !m_animValueToSlideOut);
            }

            private void HandleSlideOut()
            {
                if (m_slideAnimation == null)
                {
                    LogIt.Error("GameplayHudSlide", "m_slideAnimation cannot be null");
                    return;
                }

                m_slideAnimation.SetBool(m_animBoolName, m_animValueToSlideOut);
            }
        }
    }
}
