/*
 * Reuses AudioSource components on this GameObject. GetInstance takes the first pooled source or
 * adds a new one, and Pool puts a source back. Both reset its playback settings. Awake adds
 * prewarmCount sources to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioSourcePool : MonoBehaviour
{
    public int prewarmCount = 0;

    private List<AudioSource> m_pool;
    /// <summary>
    /// Created lazily so that the pool works even if it is used before Awake.
    /// </summary>
    private List<AudioSource> pool
    {
        get
        {
            if (m_pool == null)
            {
                m_pool = new List<AudioSource>();
            }
            return m_pool;
        }
    }

    public AudioSource GetInstance()
    {
        AudioSource audioSource = null;
        if (pool.Count > 0)
        {
            audioSource = m_pool[0];
            pool.RemoveAt(0);
        }
        else
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        // Reset on both taking and returning, so a setting left by the last user, e.g. loop or a
        // volume of 0.3, does not carry over.
        CleanAudioSource(audioSource);
        return audioSource;
    }

    public void Pool(AudioSource audioSource)
    {
        CleanAudioSource(audioSource);
        pool.Add(audioSource);
    }

    private void CleanAudioSource(AudioSource audioSource)
    {
        audioSource.Stop();
        audioSource.volume = 1;
        audioSource.clip = null;
        audioSource.loop = false;
        audioSource.mute = false;
        audioSource.playOnAwake = false;
    }

    private void Prewarm()
    {
        for (int i = 0; i < prewarmCount; ++i)
        {
            // Prewarmed sources are not reset here; GetInstance resets them when it hands them
            // out.
            var audioSource = gameObject.AddComponent<AudioSource>();
            pool.Add(audioSource);
        }
    }

    void Awake()
    {
        Prewarm();
    }
}
