// Stand-in for Unity's 2D physics (Unity core): Physics2D casts, colliders, RaycastHit2D, Rigidbody2D, LayerMask.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Casts use real geometry against the live CircleCollider2D and BoxCollider2D, with layers and masks.
    public static class Physics2D
    {
        /// <summary>
        /// Casts test a circle or ray against each enabled, active, mask-matching CircleCollider2D
        /// and BoxCollider2D. Rigidbody2D moves itself once per frame in Update and never reads
        /// these colliders, so bodies are not pushed apart, whereas Unity steps bodies in its fixed
        /// physics update and resolves contacts.
        /// </summary>
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        static readonly Vector2 s_defaultGravity = new Vector2(0f, -9.81f);

        static Physics2D()
        {
            StandIn.Host.OnReset += () => gravity = s_defaultGravity;
        }

        public static Vector2 gravity { get; set; } = s_defaultGravity;

        // First collider hit by a circle of this radius moving from origin along direction.
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit2D> hits = Cast(origin, radius, direction, distance, layerMask);
            return hits.Count > 0 ? hits[0] : new RaycastHit2D();
        }

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit2D> hits = Cast(origin, radius, direction, distance, layerMask);
            int count = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++)
            {
                results[i] = hits[i];
            }
            return count;
        }

        // A zero direction finds the colliders containing the origin point.
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, 0f, direction, distance, layerMask).ToArray();
        }

        // All hits along the sweep, nearest first; colliders overlapping the start are hit at distance 0.
        static List<RaycastHit2D> Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            Vector2 dir = direction.normalized;
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (Collider2D collider in Collider2D.s_live.ToArray())
            {
                if (collider == null || !collider.enabled || !collider.gameObject.activeInHierarchy
                    || (layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                float t;
                Vector2 normal;
                if (collider.Sweep(origin, radius, dir, distance, out t, out normal))
                {
                    RaycastHit2D hit = new RaycastHit2D();
                    hit.collider = collider;
                    hit.distance = t;
                    hit.fraction = float.IsInfinity(distance) || distance <= 0f ? 0f : t / distance;
                    hit.centroid = origin + dir * t;
                    hit.normal = normal;
                    hit.point = hit.centroid - normal * radius;
                    hits.Add(hit);
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 centroid { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody2D rigidbody { get { return collider != null ? collider.GetComponentInParent<Rigidbody2D>() : null; } }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }

    public class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> s_live = new List<Collider2D>();

        static Collider2D()
        {
            StandIn.Host.OnReset += () => s_live.Clear();
        }

        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }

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

        // World-space frame of the shape: center, x axis (unit), and the scale along x and y.
        internal void Frame(out Vector2 center, out Vector2 axisX, out Vector2 scale)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector2 cx = new Vector2(m.m00, m.m10);
            Vector2 cy = new Vector2(m.m01, m.m11);
            scale = new Vector2(cx.magnitude, cy.magnitude);
            axisX = scale.x > 0f ? cx / scale.x : Vector2.right;
            center = m.MultiplyPoint3x4(offset);
        }

        // Sweeps a circle of 'radius' from origin along unit dir (zero dir: overlap test only) up to maxDistance.
        internal virtual bool Sweep(Vector2 origin, float radius, Vector2 dir, float maxDistance, out float t, out Vector2 normal)
        {
            t = 0f;
            normal = Vector2.zero;
            return false;
        }

        // Ray against a circle: earliest t >= 0 where |o + t d - c| = r (d unit). Start inside: false (handled by callers).
        internal static bool RayCircle(Vector2 o, Vector2 d, Vector2 c, float r, out float t)
        {
            t = 0f;
            Vector2 m = o - c;
            float b = Vector2.Dot(m, d);
            float cc = m.sqrMagnitude - r * r;
            float disc = b * b - cc;
            if (d == Vector2.zero || disc < 0f)
            {
                return false;
            }
            t = -b - (float)Math.Sqrt(disc);
            return t >= 0f;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override bool Sweep(Vector2 origin, float castRadius, Vector2 dir, float maxDistance, out float t, out Vector2 normal)
        {
            Vector2 center;
            Vector2 axisX;
            Vector2 scale;
            Frame(out center, out axisX, out scale);
            // The circle's radius grows with the x scale only, while Unity sizes it by the larger
            // of the absolute x and y scales. Example: radius 0.5 at scale (1, 3) gives 0.5 here
            // against 1.5 in Unity.
            float r = radius * scale.x + castRadius;
            Vector2 away = origin - center;
            if (away.sqrMagnitude <= r * r)
            {
                t = 0f;
                normal = away.sqrMagnitude > 0f ? away.normalized : -dir;
                return true;
            }
            normal = Vector2.zero;
            if (!RayCircle(origin, dir, center, r, out t) || t > maxDistance)
            {
                return false;
            }
            normal = (origin + dir * t - center).normalized;
            return true;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        // Ray against the box grown by the cast radius with rounded corners, in the box's own frame.
        internal override bool Sweep(Vector2 origin, float castRadius, Vector2 dir, float maxDistance, out float t, out Vector2 normal)
        {
            Vector2 center;
            Vector2 axisX;
            Vector2 scale;
            Frame(out center, out axisX, out scale);
            Vector2 axisY = new Vector2(-axisX.y, axisX.x);
            Vector2 h = new Vector2(Math.Abs(size.x * scale.x) / 2f, Math.Abs(size.y * scale.y) / 2f);
            Vector2 o = new Vector2(Vector2.Dot(origin - center, axisX), Vector2.Dot(origin - center, axisY));
            Vector2 d = new Vector2(Vector2.Dot(dir, axisX), Vector2.Dot(dir, axisY));
            t = 0f;
            normal = Vector2.zero;

            // Start overlapping: distance from the origin to the box within the radius.
            Vector2 closest = new Vector2(Mathf.Clamp(o.x, -h.x, h.x), Mathf.Clamp(o.y, -h.y, h.y));
            Vector2 outward = o - closest;
            if (outward.sqrMagnitude <= castRadius * castRadius)
            {
                Vector2 n = outward.sqrMagnitude > 0f ? outward.normalized : -d;
                normal = axisX * n.x + axisY * n.y;
                return true;
            }
            if (d == Vector2.zero)
            {
                return false;
            }

            // Slabs of the grown box.
            Vector2 g = new Vector2(h.x + castRadius, h.y + castRadius);
            float tEnter = float.NegativeInfinity;
            float tExit = float.PositiveInfinity;
            Vector2 n2 = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float oa = axis == 0 ? o.x : o.y;
                float da = axis == 0 ? d.x : d.y;
                float ga = axis == 0 ? g.x : g.y;
                if (Math.Abs(da) < 1e-9f)
                {
                    if (oa < -ga || oa > ga)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-ga - oa) / da;
                float t2 = (ga - oa) / da;
                float sign = -1f;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                    sign = 1f;
                }
                if (t1 > tEnter)
                {
                    tEnter = t1;
                    n2 = axis == 0 ? new Vector2(sign, 0f) : new Vector2(0f, sign);
                }
                tExit = Math.Min(tExit, t2);
            }
            // Starting inside the grown box but clear of the shape: only a corner square allows that.
            tEnter = Math.Max(tEnter, 0f);
            if (tEnter > tExit || tEnter > maxDistance)
            {
                return false;
            }
            Vector2 p = o + d * tEnter;
            if (Math.Abs(p.x) > h.x && Math.Abs(p.y) > h.y)
            {
                // Corner region: the rounded corner is a circle of the cast radius.
                Vector2 corner = new Vector2(Math.Sign(p.x) * h.x, Math.Sign(p.y) * h.y);
                float tc;
                if (!RayCircle(o, d, corner, castRadius, out tc) || tc > maxDistance)
                {
                    return false;
                }
                tEnter = tc;
                n2 = (o + d * tc - corner).normalized;
            }
            t = tEnter;
            normal = axisX * n2.x + axisY * n2.y;
            return true;
        }
    }

    public sealed class Rigidbody2D : Component
    {
        // Unity applies AddForce over one physics step of its default fixed time step.
        const float ForceStep = 0.02f;

        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }

        public void AddForce(Vector2 force)
        {
            velocity += force / mass * ForceStep;
        }

        // The stand-in takes the body's rotational inertia as its mass.
        public void AddTorque(float torque)
        {
            angularVelocity += torque / mass * ForceStep * Mathf.Rad2Deg;
        }

        // One Euler step per frame.
        void Update()
        {
            // Runs once per rendered frame with Time.deltaTime, so results depend on frame rate,
            // unlike Unity's fixed step. There is no drag and no collision response.
            float dt = Time.deltaTime;
            if (!isKinematic)
            {
                velocity += Physics2D.gravity * gravityScale * dt;
            }
            transform.position += (Vector3)(velocity * dt);
            if (angularVelocity != 0f)
            {
                transform.rotation = transform.rotation * Quaternion.Euler(0f, 0f, angularVelocity * dt);
            }
        }
    }

    public struct LayerMask
    {
        // Unity's built-in layers; any other name gets a stable number from 31 down (the game hard-codes 8..20).
        static readonly Dictionary<string, int> s_layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
        };

        int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m = new LayerMask(); m.m_Mask = intVal; return m; }

        public static int NameToLayer(string layerName)
        {
            lock (s_layers)
            {
                int layer;
                if (!s_layers.TryGetValue(layerName, out layer))
                {
                    // Unity returns -1 for a name that is not a defined layer. Here the first
                    // unknown name gets 31 (Count is 5), the next gets 30, and so on.
                    layer = 31 - (s_layers.Count - 5);
                    s_layers[layerName] = layer;
                }
                return layer;
            }
        }
    }
}
