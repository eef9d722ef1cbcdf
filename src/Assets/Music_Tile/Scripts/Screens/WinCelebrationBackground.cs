/*
 * Plays the win celebration. When the initializer announces a newly created bubble shooter, this
 * component subscribes to that shooter's win event. On a win it destroys any earlier effect,
 * creates a fresh copy of the prefab as its own child, and sets the scrim animator's bool to true.
 * The subscription to the initializer follows enable and disable, while the subscription to the
 * shooter lasts until this component is destroyed.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class WinCelebrationBackground : MonoBehaviour
    {
        [SerializeField]
        private MivilinGameInitializer m_gameInitializer;
        [SerializeField]
        private Animator m_scrimAnimator;
        [SerializeField]
        private GameObject m_winEffectPrefab;
        [SerializeField]
        private string m_scrimOnParameter = "on";

        private BubbleShooter.BubbleShooter m_bubbleShooter;

        private GameObject m_existingEffect;

        private void OnEnable()
        {
            m_gameInitializer.BubbleShooterInstantiated += HandleBubbleShooterInstantiated;
        }

        private void OnDisable()
        {
            m_gameInitializer.BubbleShooterInstantiated -= HandleBubbleShooterInstantiated;
        }

        private void HandleBubbleShooterInstantiated(BubbleShooter.BubbleShooter newBubbleShooter)
        {
            m_bubbleShooter = newBubbleShooter;
            // Removing the handler before adding it keeps a single subscription if the same
            // shooter is announced more than once.
            m_bubbleShooter.WinEventStart -= HandleWinEventStart;
            m_bubbleShooter.WinEventStart += HandleWinEventStart;
        }

        private void OnDestroy()
        {
            if (m_bubbleShooter != null)
            {
                m_bubbleShooter.WinEventStart -= HandleWinEventStart;
            }
        }

        private void HandleWinEventStart()
        {
            // Destroying the old instance first means at most one effect is alive, even when
            // several wins happen in a row.
            DestroyExistingEffect();
            InstantiateEffect();
            TurnOnScrim();
        }

        private void TurnOnScrim()
        {
            m_scrimAnimator.SetBool(m_scrimOnParameter, true);
        }

        private void InstantiateEffect()
        {
            m_existingEffect = Object.Instantiate(m_winEffectPrefab, transform);
            // Local scale and position are reset so the effect sits at this component's origin at
            // unit scale, whatever transform the prefab was saved with.
            m_existingEffect.transform.localScale = Vector3.one;
            m_existingEffect.transform.localPosition = Vector3.zero;
        }

        private void DestroyExistingEffect()
        {
            if (m_existingEffect != null)
            {
                Object.Destroy(m_existingEffect);
                // Clearing the reference lets the next call skip the destroy.
                m_existingEffect = null;
            }
        }
    }
}
