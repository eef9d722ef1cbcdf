using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Carries a pop effect's particles to a target (the super meter orb): after Init, the object moves from where
    /// it is to TargetAlt over m_travelTime. With no target it stays where it is.
    /// </summary>
    public class ParticleTarget2 : MonoBehaviour
    {
        [SerializeField]
        private float m_travelTime = 0.75f;

        public Transform TargetAlt { get; set; }

        private Vector3 m_startPosition;
        private float m_elapsedTime;

        public void Init()
        {
            m_startPosition = transform.position;
            m_elapsedTime = 0f;
        }

        private void Update()
        {
            if (TargetAlt == null || m_elapsedTime >= m_travelTime)
            {
                return;
            }

            m_elapsedTime += Time.deltaTime;
            float t = Mathf.Clamp01(m_elapsedTime / m_travelTime);
            transform.position = Vector3.Lerp(m_startPosition, TargetAlt.position, t * t);
        }
    }
}
