// Stand-in for UnityEngine.ParticleSystem (Unity core): no particles; plays for main.duration (1 s, not looping, by default).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Only play state is kept: isPlaying holds from Play until Stop, disabling, or main.duration
    /// seconds after Play unless looping. Unlike Unity, Simulate ignores t and just stops this
    /// system and its children, so it never advances anything.
    /// </summary>
    public class ParticleSystem : Component
    {
        // Unity's MainModule is a view onto its system: setting a field sets the system.
        public struct MainModule
        {
            readonly ParticleSystem m_system;

            internal MainModule(ParticleSystem system) { m_system = system; }

            public float duration { get { return m_system.m_duration; } set { m_system.m_duration = value; } }
            public bool loop { get { return m_system.m_loop; } set { m_system.m_loop = value; } }
            public bool playOnAwake { get { return m_system.m_playOnAwake; } set { m_system.m_playOnAwake = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return m_system.m_space; } set { m_system.m_space = value; } }
            public Transform customSimulationSpace { get { return m_system.m_customSpace; } set { m_system.m_customSpace = value; } }
        }

        float m_duration = 1f;
        bool m_loop;
        bool m_playOnAwake = true;
        ParticleSystemSimulationSpace m_space;
        Transform m_customSpace;
        bool m_playing;
        float m_startTime;

        public MainModule main { get { return new MainModule(this); } }
        public Color startColor { get; set; } = Color.white;

        public bool isPlaying
        {
            get { return m_playing && (m_loop || Time.time < m_startTime + m_duration); }
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.m_playing = true;
                system.m_startTime = Time.time;
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.m_playing = false;
            }
        }

        public void Clear()
        {
        }

        // Unity restarts the system at time t and leaves it paused.
        public void Simulate(float t)
        {
            Stop(true);
        }

        ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }

        void OnEnable()
        {
            if (m_playOnAwake)
            {
                Play(false);
            }
        }

        void OnDisable()
        {
            m_playing = false;
        }
    }
}
