// Stand-in for UnityEngine.Events (Unity core): UnityAction delegates and UnityEvent / UnityEvent<T0> listener lists.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    // Shared list of listeners. Invoke calls a snapshot, as Unity does: listeners added or removed during an Invoke
    // take effect from the next Invoke. A listener's exception propagates to the caller.
    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Runtime listeners only; Unity also keeps persistent calls set in the Inspector, which
        /// this list lacks.
        /// </summary>
        private List<Delegate> m_Calls = new List<Delegate>();

        internal void Add(Delegate call)
        {
            if (call != null)
            {
                m_Calls.Add(call);
            }
        }

        // Unity removes every registration of the same target and method.
        internal void Remove(Delegate call)
        {
            m_Calls.RemoveAll(d => d.Equals(call));
        }

        internal Delegate[] Calls()
        {
            return m_Calls.ToArray();
        }

        public void RemoveAllListeners()
        {
            m_Calls.Clear();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }

        public void RemoveListener(UnityAction call) { Remove(call); }

        public void Invoke()
        {
            foreach (Delegate d in Calls())
            {
                ((UnityAction)d)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }

        public void RemoveListener(UnityAction<T0> call) { Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Calls())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }
}
