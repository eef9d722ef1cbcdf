// Stand-in for UnityEngine.AudioSource and AudioClip (Unity core): no sound; a source plays for its clip's length.
using System;

namespace UnityEngine
{
    public enum AudioType
    {
        MPEG = 13,
    }

    public class AudioClip : Object
    {
        /// <summary>
        /// Each clip lasts 1 second unless set; Unity's length is read-only and comes from the
        /// clip's audio data.
        /// </summary>
        public float length { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        bool m_playing;
        float m_endTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;

        public bool isPlaying
        {
            get { return m_playing && clip != null && (loop || Time.time < m_endTime); }
        }

        public void Play()
        {
            m_playing = clip != null;
            m_endTime = Time.time + (clip != null ? clip.length : 0f);
        }

        public void Stop()
        {
            m_playing = false;
        }

        void OnEnable()
        {
            if (playOnAwake && clip != null)
            {
                Play();
            }
        }

        void OnDisable()
        {
            Stop();
        }
    }
}
