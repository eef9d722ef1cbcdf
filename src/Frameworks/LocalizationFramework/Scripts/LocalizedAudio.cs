/*
 * Serializable list of language-to-clip pairs. The audio property returns the first clip whose
 * language matches the current localization language, and falls back to the first entry when none
 * match.
 */
using QuameVio.Frameworks.Localization;
using UnityEngine;
using System;

[Serializable]
public class LocalizedAudio
{
    public AudioCoupling[] locationClips = new AudioCoupling[1];

    [Serializable]
    public struct AudioCoupling
    {
        public string language;
        public AudioClip clip;
    }

    public AudioClip audio {
        get 
        {
            for (var i = 0; i < locationClips.Length; i++) {
                if (locationClips [i].language == Localization.GetLanguage ()) 
                {
                    return locationClips [i].clip;
                }
            }

            return locationClips [0].clip;
        }
    }
}
