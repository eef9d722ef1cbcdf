// Stand-in for UnityEngine.Camera and Screen (Unity core): a fixed 1080x1920 portrait screen at 320 dpi, orthographic cameras.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
        public static float dpi { get { return 320f; } }
    }

    // Orthographic math around transform.position (rotation ignored), within the camera's rect.
    public class Camera : Behaviour
    {
        static readonly List<Camera> s_live = new List<Camera>();

        static Camera()
        {
            StandIn.Host.OnReset += () => s_live.Clear();
        }

        float m_aspect = -1f;

        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        // The enabled camera named "Main Camera"/"MainCamera" (Unity's MainCamera tag), else the first enabled one.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera c in s_live)
                {
                    if (c == null || !c.enabled || !c.gameObject.activeInHierarchy)
                    {
                        continue;
                    }
                    if (c.name == "Main Camera" || c.name == "MainCamera")
                    {
                        return c;
                    }
                    if (first == null)
                    {
                        first = c;
                    }
                }
                return first;
            }
        }

        public Rect pixelRect
        {
            get
            {
                Rect r = rect;
                return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height);
            }
        }

        public float aspect
        {
            get
            {
                if (m_aspect > 0f)
                {
                    return m_aspect;
                }
                Rect p = pixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
            set { m_aspect = value; }
        }

        public void ResetAspect()
        {
            m_aspect = -1f;
        }

        void OnEnable()
        {
            if (!s_live.Contains(this))
            {
                s_live.Add(this);
            }
        }

        void OnDisable()
        {
            s_live.Remove(this);
        }

        void OnDestroy()
        {
            s_live.Remove(this);
        }

        // Viewport (0..1 across the camera rect; z = distance in front of the camera) to world.
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float h = orthographicSize * 2f;
            return new Vector3(c.x + (position.x - 0.5f) * h * aspect, c.y + (position.y - 0.5f) * h, c.z + position.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float h = orthographicSize * 2f;
            return new Vector3((position.x - c.x) / (h * aspect) + 0.5f, (position.y - c.y) / h + 0.5f, position.z - c.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        /// <summary>
        /// The ray starts at the near clip plane and always points along world +z, where Unity's
        /// follows the direction the camera faces.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 p = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(p, Vector3.forward);
        }
    }
}
