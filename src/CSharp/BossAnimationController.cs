/*
 * Drives a boss's animator and sound effects in response to game events. Awake hides the renderer
 * and deactivates the animator object, so Intro must run before the boss is seen. After that,
 * GetHit, Cast, Die, LowHealth and RaiseBubbles set animator triggers or parameters. Sounds from
 * Intro, GetHit and RaiseBubbles go through PlaySFX, which holds them back while the recorded
 * intro sound is still playing. Cast and Intro also schedule the cast sound after a delay through
 * a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossAnimationController : MonoBehaviour
{
    [SerializeField]
    LocalizedAudio m_bossCastSFX = new LocalizedAudio();

    [SerializeField]
    LocalizedAudio m_bossRaiseBubblesSFX = new LocalizedAudio();

    [SerializeField]
    Animator m_bossAnimator;

    [SerializeField]
    SortingLayer m_sortingLayer;

    [SerializeField]
    MeshRenderer m_renderer;

    [SerializeField]
    AudioClip m_bossHitSFX;

    [SerializeField]
    AudioClip m_bossIntroSFX;

    /// <summary>
    /// Id of the intro sound returned by PlaySFX, or null when none was played; PlaySFX reads it to
    /// keep other effects from playing over the intro.
    /// </summary>
    int? m_introSfxId;

    readonly int GetHitStateHash = Animator.StringToHash("Get Hit");

    void Awake()
    {
        LogIt.Log(this, Time.frameCount + " BossAnimationController.Awake() is running. Setting renderer.enabled to false.");
        m_renderer.enabled = false;

        LogIt.Log(this, Time.frameCount + " BossAnimationController.Awake() set renderer.enabled to false. Going to deactivate the m_bossAnimator.gameObject");
        m_bossAnimator.gameObject.SetActive(false);

        LogIt.Log(this, Time.frameCount + " BossAnimationController.Awake() deactivated the m_bossAnimator.gameObject. Setting m_introSfxId to null");
        m_introSfxId = null;

        LogIt.Log(this, Time.frameCount + " BossAnimationController.Awake() complete");
    }

    public void Intro()
    {
        LogIt.Log(this, Time.frameCount + " BossAnimationController.Intro() is running. Going to StartCoroutine(WaitThenPlaySound(2.6f))");
        StartCoroutine(WaitThenPlaySound(2.6f));

        LogIt.Log(this, Time.frameCount + " BossAnimationController.Intro() started coroutine(WaitThenPlaySound(2.6f)). Now setting m_introSfxId");
        // If a previously recorded intro sound is still playing, PlaySFX plays nothing and returns
        // null, so the stored id becomes null and later effects are no longer held back by it.
        m_introSfxId = PlaySFX(m_bossIntroSFX);

        LogIt.Log(this, Time.frameCount + " BossAnimationController.Intro() set m_introSfxId to " + m_introSfxId +". Setting boss animator game object to true.");
        m_bossAnimator.gameObject.SetActive(true);

        LogIt.Log(this, Time.frameCount + " BossAnimationController.Intro() set boss animator game object to true. Going to start the show renderer coroutine");
        // The renderer is enabled one step later, at the end of the current frame, after the
        // animator object has been activated above.
        StartCoroutine(ShowRenderer());

        LogIt.Log(this, Time.frameCount + " BossAnimationController.Intro() is done");
    }

    IEnumerator ShowRenderer()
    {
        LogIt.Log(this, Time.frameCount + " BossAnimationController.ShowRenderer is running. Going to wait for end of frame.");

        yield return new WaitForEndOfFrame();

        LogIt.Log(this, Time.frameCount + " BossAnimationController.ShowRenderer waited for the end of frame. Going to enable the renderer now.");
        m_renderer.enabled = true;

        LogIt.Log(this, Time.frameCount + " BossAnimationController.ShowRenderer renderer is enabled. Coroutine complete");
    }

    internal void GetHit()
    {
        PlaySFX(m_bossHitSFX);

        // Layer 0 is checked so that a hit arriving while the Get Hit state is already playing
        // only plays the sound and sets no further trigger.
        if (m_bossAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash != GetHitStateHash)
        {
            m_bossAnimator.SetTrigger("GetHitState");
        }
    }

    internal void Cast()
    {
        // The cast sound lags the trigger by 1.1 seconds and bypasses PlaySFX, so the intro check
        // does not apply to it.
        StartCoroutine(WaitThenPlaySound(1.1f));
        m_bossAnimator.SetTrigger("CastState");
    }

    IEnumerator WaitThenPlaySound(float delay)
    {
        yield return new WaitForSeconds(delay);

        AudioManager.instance.PlaySFXOnceWithinOneSecond(m_bossCastSFX.audio);
    }

    internal void Die()
    {
        m_bossAnimator.SetTrigger("DeathState");
        m_sortingLayer.sortingLayerName = "Default";
    }

    internal void LowHealth()
    {
        // Nothing in this class sets WhichIdle back, so the animator keeps the value 1 once it is
        // set.
        m_bossAnimator.SetInteger("WhichIdle", 1);
    }

    internal void RaiseBubbles()
    {
        PlaySFX(m_bossRaiseBubblesSFX.audio);
        m_bossAnimator.SetTrigger("RaiseBubblesState");
    }

    int? PlaySFX(AudioClip sfx)
    {
        LogIt.Log(this, Time.frameCount + " PlaySFX is running.");
        int soundId = 0;
        if (sfx != null)
        {
            // Playback is allowed when no intro id is recorded or the recorded intro sound has
            // finished; for example, a hit during the intro returns null and stays silent.
            if (m_introSfxId == null || !AudioManager.instance.IsSoundEffectPlaying((int)m_introSfxId))
            {
                if (AudioManager.instance.PlaySoundEffect(sfx, out soundId))
                {
                    LogIt.Log(this, Time.frameCount + " Got the id of the boss sound effect playing.");
                    return soundId;
                }
            }
        }
        LogIt.Log(this, Time.frameCount + " did not play sound effect. returning null.");
        return null;
    }

    [Serializable]
    public struct AudioCoupling
    {
        public string language;
        public AudioClip bossSFX;
    }
}
