/*
 * Pooled particle effect. Spawning clears its child particle system, rewinds it with Simulate(0)
 * and plays it if playOnAwake is set. After each Play, a coroutine waits for playback to end; if
 * autoDestroy is set, it then returns the object to the pool when poolOnDestroy is set and a
 * prefab is known, and otherwise destroys it.
 */
using UnityEngine;
using QuameVio.BubbleShooter;
using System.Collections;

public class ParticleEffectPoolable : BasePoolable {
    private ParticleSystem m_particleSystem;
    /// <summary>
    /// Looked up lazily from the first ParticleSystem in children and cached after that.
    /// </summary>
    private ParticleSystem particleSystem { get { if (m_particleSystem == null) { m_particleSystem = GetComponentInChildren<ParticleSystem>(); } return m_particleSystem; } }

    public bool autoDestroy = false;
    public bool poolOnDestroy = false;

    public void Play(bool withChildren = true) {
        particleSystem.Play(true);

        StartCoroutine(DestroyOnFinish());
    }

    private IEnumerator DestroyOnFinish() {
        while (particleSystem.isPlaying) {
            yield return null;
        }

        if (autoDestroy) {
            if (poolOnDestroy && prefab != null) {
                PoolManager.PoolObject(this);
            } else {
                Destroy(gameObject);
            }
        }
    }

    public override void OnSpawn() {
        particleSystem.Clear();
        particleSystem.Simulate(0);

        if (particleSystem.main.playOnAwake) {
            Play(true);
        }
    }

    public override void OnDespawn() {
        particleSystem.Stop();
    }
}
