using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// One pooled dot of the NormalAimLine; it moves along the line by its distance from the origin.
    /// </summary>
    public class AimLineCircle : BasePoolable
    {
        public float distanceFromOrigin;

        private SpriteRenderer m_spriteRenderer;
        public SpriteRenderer spriteRenderer
        {
            get
            {
                if (m_spriteRenderer == null)
                {
                    m_spriteRenderer = GetComponentInChildren<SpriteRenderer>();
                }
                return m_spriteRenderer;
            }
        }
    }
}
