// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity core): lifecycle state, coroutines, InvokeRepeating.
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_awoken;        // Awake has run
        internal bool m_enabledState;  // OnEnable has run and OnDisable not since: receives Start/Update
        internal bool m_started;       // Start has run

        public Component()
        {
            m_gameObject = World.ConstructingFor;
        }

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject?.m_transform; } }

        internal override string NameOfObject() { return m_gameObject != null ? m_gameObject.name : base.NameOfObject(); }

        internal override void SetName(string value)
        {
            if (m_gameObject != null)
            {
                m_gameObject.name = value;
            }
            else
            {
                base.SetName(value);
            }
        }

        // Components without Behaviour.enabled count as always enabled.
        internal virtual bool IsEnabled { get { return true; } }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        internal override bool IsEnabled { get { return m_enabled; } }

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                {
                    return;
                }
                m_enabled = value;
                if (value)
                {
                    World.EnableComponent(this);
                }
                else
                {
                    World.DisableComponent(this);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();
        internal readonly List<Invocation> m_invokes = new List<Invocation>();

        internal sealed class Invocation
        {
            public string Method;
            public float Due;
            public float Rate;
        }

        public Coroutine StartCoroutine(IEnumerator routine) { return Scheduler.Start(this, routine); }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                Scheduler.Stop(routine);
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in m_coroutines.ToArray())
            {
                if (c.Routine == routine)
                {
                    Scheduler.Stop(c);
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in m_coroutines.ToArray())
            {
                Scheduler.Stop(c);
            }
        }

        /// <summary>
        /// This stub stores any repeatRate; Unity throws for a rate of 0.00001 or less.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            m_invokes.Add(new Invocation { Method = methodName, Due = Time.time + time, Rate = repeatRate });
        }

        public void CancelInvoke() { m_invokes.Clear(); }
    }
}
