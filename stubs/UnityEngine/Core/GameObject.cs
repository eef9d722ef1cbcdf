// Stand-in for UnityEngine.GameObject (Unity core): components, active state, hierarchy lookups, Find.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Has no tag, CompareTag, scene or SendMessage members, all of which Unity's GameObject
    /// provides.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_template;            // prefab template: no messages, not found by Find
        internal bool m_dontDestroyOnLoad;   // meaningful on root objects

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            m_name = name;
            m_template = World.BuildingTemplate;
            m_transform = (Transform)World.CreateComponent(this, typeof(Transform));
            if (!m_template)
            {
                World.Roots.Add(this);
            }
            World.Built?.Add(this);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is kept, unlike Unity, which accepts only layers 0 to 31 and reports an error
        /// for others.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                Transform p = m_transform.parent;
                return m_activeSelf && (p == null || p.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            m_activeSelf = value;
            bool isActive = activeInHierarchy;
            if (isActive && !wasActive)
            {
                World.Activate(this);
            }
            else if (wasActive && !isActive)
            {
                World.Deactivate(this);
            }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType) { return World.AddComponent(this, componentType); }

        public T GetComponent<T>() { return (T)(object)World.GetComponent(this, typeof(T)); }

        public T GetComponentInChildren<T>()
        {
            List<Component> found = new List<Component>();
            World.CollectInChildren(this, typeof(T), false, found, true);
            return found.Count > 0 ? (T)(object)found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<Component> found = new List<Component>();
            World.CollectInChildren(this, typeof(T), includeInactive, found, false);
            return World.ToArray<T>(found);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_transform; t != null; t = t.parent)
            {
                if (t.gameObject.activeInHierarchy)
                {
                    Component c = World.GetComponent(t.gameObject, typeof(T));
                    if (c != null)
                    {
                        return (T)(object)c;
                    }
                }
            }
            return default(T);
        }

        // Active objects only; "a/b" is a path from any object, "/a/b" from a root.
        public static GameObject Find(string name) { return World.Find(name); }
    }
}
