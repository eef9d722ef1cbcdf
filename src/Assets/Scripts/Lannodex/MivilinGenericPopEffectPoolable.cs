/*
 * Makes a pooled particle effect whose particles can be steered to a target transform. InitTarget
 * has to be called again after each spawn, because OnDespawn turns the targeting component off.
 */
using UnityEngine;
using QuameVio.BubbleShooter;
namespace QuameVio.Lannodex
{
    public class MivilinGenericPopEffectPoolable : ParticleEffectPoolable, IPopEffectPoolable
    {
        [SerializeField]
        ParticleSystem m_parentParticleSystem;
        [SerializeField]
        ParticleTarget2 m_particleTarget;

        public void InitTarget(Transform targetTransform)
        {
            m_particleTarget.TargetAlt = targetTransform;
            m_particleTarget.enabled = true;
            m_particleTarget.Init();

        }
        public override void OnDespawn()
        {
            base.OnDespawn();
            m_particleTarget.enabled = false;
        }
    }
}
