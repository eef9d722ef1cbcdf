// Stand-in for UnityEngine.Transform and RectTransform (Unity core): hierarchy and simple TRS math; no layout engine.
using System;
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition = Vector3.zero;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public int childCount { get { return m_children.Count; } }

        public Transform GetChild(int index) { return m_children[index]; }

        /// <summary>
        /// Enumerates a copy of the children, so a child reparented inside a foreach is still
        /// visited, and so are those after it. Unity's enumerator walks the live child indices,
        /// where removing a child skips the next one.
        /// </summary>
        public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }

        internal Transform RootTransform
        {
            get
            {
                Transform t = this;
                while (t.m_parent != null)
                {
                    t = t.m_parent;
                }
                return t;
            }
        }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_parent)
            {
                return;
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = LossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            AttachRaw(parent);
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 ps = parent == null ? Vector3.one : parent.LossyScale;
                m_localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
            }
            bool isActive = gameObject.activeInHierarchy;
            if (isActive && !wasActive)
            {
                World.Activate(gameObject);
            }
            else if (wasActive && !isActive)
            {
                World.Deactivate(gameObject);
            }
        }

        // Moves this transform under p (or to the roots) without touching local values or sending messages.
        internal void AttachRaw(Transform p)
        {
            GameObject go = gameObject;
            bool ddol = RootTransform.gameObject.m_dontDestroyOnLoad;
            if (m_parent != null)
            {
                m_parent.m_children.Remove(this);
            }
            else
            {
                World.Roots.Remove(go);
            }
            m_parent = p;
            if (p != null)
            {
                p.m_children.Add(this);
                go.m_dontDestroyOnLoad = false;
            }
            else if (!go.m_template && !go.m_destroyed)
            {
                World.Roots.Add(go);
                go.m_dontDestroyOnLoad = ddol;
            }
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.m_children)
                {
                    if (c.name == part)
                    {
                        next = c;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                t = next;
            }
            return t;
        }

        List<Transform> Siblings { get { return m_parent != null ? m_parent.m_children : null; } }

        /// <summary>
        /// A root transform is left where it is in this stub; Unity also reorders root objects
        /// among the scene's roots.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            List<Transform> s = Siblings;
            if (s == null)
            {
                return;
            }
            s.Remove(this);
            s.Insert(Math.Max(0, Math.Min(index, s.Count)), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }

        public void Rotate(Vector3 eulers) { m_localRotation = m_localRotation * Quaternion.Euler(eulers); }

        /// <summary>
        /// Every root gives 0 here, while Unity gives the root's place among the scene's roots.
        /// </summary>
        public int GetSiblingIndex() { return Siblings != null ? Siblings.IndexOf(this) : 0; }

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        /// <summary>
        /// This stub multiplies the local scales of the chain axis by axis and ignores rotation.
        /// Unity's lossyScale comes from the world matrix, so the two differ under a rotated parent
        /// with non-uniform scale.
        /// </summary>
        internal Vector3 LossyScale
        {
            get
            {
                Vector3 s = m_localScale;
                for (Transform p = m_parent; p != null; p = p.m_parent)
                {
                    s = Vector3.Scale(s, p.m_localScale);
                }
                return s;
            }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 inParent = m_localRotation * Vector3.Scale(m_localScale, p) + m_localPosition;
            return m_parent == null ? inParent : m_parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = m_parent == null ? p : m_parent.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(m_localRotation) * (inParent - m_localPosition);
            return new Vector3(Div(v.x, m_localScale.x), Div(v.y, m_localScale.y), Div(v.z, m_localScale.z));
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
                return m_parent == null ? local : m_parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
    }

    // anchoredPosition is the local x/y (anchors and pivot at the centre); rect is sizeDelta around the pivot.
    public sealed class RectTransform : Transform
    {
        internal Vector2 m_sizeDelta = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 sizeDelta { get { return m_sizeDelta; } set { m_sizeDelta = value; } }

        public Rect rect { get { return new Rect(-m_sizeDelta.x / 2f, -m_sizeDelta.y / 2f, m_sizeDelta.x, m_sizeDelta.y); } }

        // Bottom-left, top-left, top-right, bottom-right in world space.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }
}
