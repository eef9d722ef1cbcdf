/*
 * Smoothly scrolls a ScrollRect back to its middle (normalized 0.5 on both axes) each time the HUD
 * manager raises GoingToGameplayStarted. OnEnable subscribes and OnDisable unsubscribes, and a
 * flag keeps a second event from starting an overlapping centering coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class PlacematReturnToCenterOnGameplay : MonoBehaviour
    {

        // EXPOSED FIELDS
        [SerializeField] private CollectionHudManager m_hudManager;
        [SerializeField] private ScrollRect m_scrollRect;

        // privates
        private bool m_currentlyCentering;

        // PRIVATE METHODS
        void Awake()
        {
            m_currentlyCentering = false;
        }

        void OnEnable()
        {
            m_hudManager.GoingToGameplayStarted += HandleGoingToGameplayStarted;
        }

        void HandleGoingToGameplayStarted()
        {
            StartCoroutine(CenterRoutine());
        }

        IEnumerator CenterRoutine()
        {
            // A centering pass already running makes this call a no-op.
            if (m_currentlyCentering)
            {
                yield break;
            }

            m_currentlyCentering = true;

            bool horizontalIsCentered = Mathf.Abs((m_scrollRect.horizontalNormalizedPosition - 0.5f)) < 0.0001f;
            bool verticalIsCentered = Mathf.Abs((m_scrollRect.verticalNormalizedPosition - 0.5f)) < 0.0001f;
            while (!horizontalIsCentered || !verticalIsCentered)
            {
                // Closes a fraction 1.5 × deltaTime of the remaining gap each frame, so the
                // approach slows exponentially. At 60 fps that is about 2.5%, and a gap of 0.5
                // needs roughly 336 frames to fall under 0.0001.
                m_scrollRect.horizontalNormalizedPosition = Mathf.Lerp(m_scrollRect.horizontalNormalizedPosition, 0.5f,
                    (1.5f) * Time.deltaTime);
                m_scrollRect.verticalNormalizedPosition = Mathf.Lerp(m_scrollRect.verticalNormalizedPosition, 0.5f,
                    (1.5f) * Time.deltaTime);

                horizontalIsCentered = Mathf.Abs((m_scrollRect.horizontalNormalizedPosition - 0.5f)) < 0.0001f;
                verticalIsCentered = Mathf.Abs((m_scrollRect.verticalNormalizedPosition - 0.5f)) < 0.0001f;
                yield return null;
            }

            m_currentlyCentering = false;
        }

        void OnDisable()
        {
            // Clears the flag so that a routine which ended before resetting it cannot block later
            // centering.
            m_currentlyCentering = false;
            if (m_hudManager != null)
            {
                m_hudManager.GoingToGameplayStarted -= HandleGoingToGameplayStarted;
            }
        }
    }
}
