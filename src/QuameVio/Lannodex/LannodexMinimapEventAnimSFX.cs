/*
 * Passes the given audio clip to AudioManager.instance.PlaySoundEffect, and skips the call when
 * the clip is null.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class LannodexMinimapEventAnimSFX : MonoBehaviour
    {
        public void PlayAudioClip(AudioClip clipName)
        {
            if (clipName != null)
                AudioManager.instance.PlaySoundEffect(clipName);
        }
    }
}
