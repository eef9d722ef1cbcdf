// Stand-in for UnityEngine.Rect, Bounds and Ray (Unity core): plain geometry structs, the members the game calls.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        float m_x;
        float m_y;
        float m_width;
        float m_height;

        public Rect(float x, float y, float width, float height)
        {
            m_x = x;
            m_y = y;
            m_width = width;
            m_height = height;
        }

        public float x { get { return m_x; } set { m_x = value; } }
        public float y { get { return m_y; } set { m_y = value; } }
        public float width { get { return m_width; } set { m_width = value; } }
        public float height { get { return m_height; } set { m_height = value; } }
        public Vector2 size { get { return new Vector2(m_width, m_height); } }
        public Vector2 center { get { return new Vector2(m_x + m_width / 2f, m_y + m_height / 2f); } }
        /// <summary>
        /// With a negative width or height, xMin/yMin are the smaller edge and xMax/yMax the larger
        /// here, so Contains also finds points in an inverted rect; in Unity, xMin is x and xMax is
        /// x + width, so Contains(Vector2) finds none there.
        /// </summary>
        public float xMin { get { return Math.Min(m_x, m_x + m_width); } }
        public float xMax { get { return Math.Max(m_x, m_x + m_width); } }
        public float yMin { get { return Math.Min(m_y, m_y + m_height); } }
        public float yMax { get { return Math.Max(m_y, m_y + m_height); } }

        public bool Contains(Vector2 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", m_x, m_y, m_width, m_height);
        }
    }

    [Serializable]
    public struct Bounds
    {
        Vector3 m_center;
        Vector3 m_extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_center = center;
            m_extents = size * 0.5f;
        }

        public Vector3 center { get { return m_center; } }
        public Vector3 size { get { return m_extents * 2f; } }
        public Vector3 extents { get { return m_extents; } }
        public Vector3 min { get { return m_center - m_extents; } }
        public Vector3 max { get { return m_center + m_extents; } }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            m_extents = (max - min) * 0.5f;
            m_center = min + m_extents;
        }

        public void Encapsulate(Vector3 point)
        {
            SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        }
    }

    public struct Ray
    {
        Vector3 m_origin;
        Vector3 m_direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_origin = origin;
            m_direction = direction.normalized;
        }

        public Vector3 origin { get { return m_origin; } }
        public Vector3 direction { get { return m_direction; } }
    }
}
