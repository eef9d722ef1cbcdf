// Stand-in for PlayMaker's FSM core (HutongGames.PlayMaker.Fsm, FsmState, FsmStateAction, FsmEvent, variables, attributes):
// named states of actions, transitions by event name (local or global), FINISHED once every action of a state has finished.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [Serializable]
    public class FsmEvent
    {
        static readonly Dictionary<string, FsmEvent> s_events = new Dictionary<string, FsmEvent>();

        public string Name { get; private set; }

        FsmEvent(string name)
        {
            Name = name;
        }

        // The event of that name (events are global by name, as in PlayMaker).
        public static FsmEvent GetFsmEvent(string eventName)
        {
            FsmEvent e;
            if (!s_events.TryGetValue(eventName, out e))
            {
                e = new FsmEvent(eventName);
                s_events[eventName] = e;
            }
            return e;
        }

        public static FsmEvent Finished { get { return GetFsmEvent("FINISHED"); } }

        public override string ToString()
        {
            return Name;
        }
    }

    [Serializable]
    public abstract class NamedVariable
    {
        public string Name { get; set; }
    }

    [Serializable]
    public class FsmString : NamedVariable
    {
        public string Value { get; set; }

        public FsmString()
        {
            Value = string.Empty;
        }

        public FsmString(string name) : this()
        {
            Name = name;
        }

        public static implicit operator FsmString(string value)
        {
            return new FsmString { Value = value };
        }

        public override string ToString()
        {
            return Value;
        }
    }

    [Serializable]
    public class FsmBool : NamedVariable
    {
        public bool Value { get; set; }

        public FsmBool()
        {
        }

        public FsmBool(string name)
        {
            Name = name;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    [Serializable]
    public class FsmVariables
    {
        readonly List<NamedVariable> m_variables = new List<NamedVariable>();

        // Builder: declares a variable of the FSM (as the Editor's Variables tab would).
        public T Add<T>(T variable) where T : NamedVariable
        {
            m_variables.RemoveAll(v => v.Name == variable.Name && v.GetType() == variable.GetType());
            m_variables.Add(variable);
            return variable;
        }

        public FsmString FindFsmString(string name) { return Find<FsmString>(name); }

        public FsmBool FindFsmBool(string name) { return Find<FsmBool>(name); }

        T Find<T>(string name) where T : NamedVariable
        {
            foreach (NamedVariable v in m_variables)
            {
                if (v is T t && v.Name == name)
                {
                    return t;
                }
            }
            return null;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        public string Category { get; private set; }

        public ActionCategoryAttribute(string category)
        {
            Category = category;
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class TooltipAttribute : Attribute
    {
        public string Text { get; private set; }

        public TooltipAttribute(string text)
        {
            Text = text;
        }
    }

    [Serializable]
    public class FsmState
    {
        public string Name { get; private set; }

        internal readonly List<FsmStateAction> m_actions = new List<FsmStateAction>();
        internal readonly Dictionary<string, string> m_transitions = new Dictionary<string, string>();
        internal bool m_finishedSent;

        internal FsmState(string name)
        {
            Name = name;
        }
    }

    [Serializable]
    public abstract class FsmStateAction
    {
        public Fsm Fsm { get; internal set; }
        public FsmState State { get; internal set; }
        public GameObject Owner { get { return Fsm != null ? Fsm.GameObject : null; } }
        public bool Active { get; internal set; }
        public bool Finished { get; internal set; }
        public bool Enabled { get; set; }

        protected FsmStateAction()
        {
            Enabled = true;
        }

        public virtual void Awake() { }
        public virtual void OnEnter() { }
        public virtual void OnUpdate() { }
        public virtual void OnExit() { }

        // Marks the action done; when every action of the active state is done the FSM sends FINISHED.
        public void Finish()
        {
            Active = false;
            Finished = true;
            if (Fsm != null)
            {
                Fsm.ActionFinished(this);
            }
        }

        // Runs the routine on the PlayMakerFSM component that owns the FSM.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Fsm.Owner.StartCoroutine(routine);
        }
    }

    [Serializable]
    public class Fsm
    {
        // Every event sent to any FSM (the FSM, the event name), for the host to print.
        public static event Action<Fsm, string> EventSent;

        const int MaxTransitionsPerCall = 1000;

        public string Name { get; set; }
        public PlayMakerFSM Owner { get; internal set; }
        public GameObject GameObject { get { return Owner != null ? Owner.gameObject : null; } }
        public FsmVariables Variables { get; private set; }
        internal FsmState ActiveState { get; private set; }
        public string ActiveStateName { get { return ActiveState != null ? ActiveState.Name : null; } }
        internal bool Started { get; private set; }

        internal readonly List<FsmState> m_states = new List<FsmState>();
        internal readonly Dictionary<string, string> m_globalTransitions = new Dictionary<string, string>();
        internal string m_startState;
        bool m_initialized;
        FsmState m_pending;
        int m_depth;

        public Fsm()
        {
            Name = "FSM";
            Variables = new FsmVariables();
        }

        public void Event(FsmEvent fsmEvent)
        {
            if (fsmEvent != null)
            {
                Event(fsmEvent.Name);
            }
        }

        // Sends the event: a global transition on it, else the active state's transition, switches state.
        public void Event(string eventName)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }
            EventSent?.Invoke(this, eventName);
            if (ActiveState == null)
            {
                return;
            }
            string target;
            if (!m_globalTransitions.TryGetValue(eventName, out target) && !ActiveState.m_transitions.TryGetValue(eventName, out target))
            {
                return;
            }
            if (m_pending == null)
            {
                m_pending = GetState(target);
            }
            if (m_depth == 0)
            {
                Drain();
            }
        }

        internal FsmState GetState(string name)
        {
            FsmState state = m_states.Find(s => s.Name == name);
            if (state == null)
            {
                throw new ArgumentException("PlayMaker stand-in: FSM '" + Name + "' has no state '" + name + "'");
            }
            return state;
        }

        internal FsmState AddState(string name, FsmStateAction[] actions)
        {
            FsmState state = new FsmState(name);
            m_states.Add(state);
            foreach (FsmStateAction action in actions)
            {
                SerializedVariables(action);
                action.Fsm = this;
                action.State = state;
                state.m_actions.Add(action);
                if (m_initialized)
                {
                    action.Awake();
                }
            }
            if (m_startState == null)
            {
                m_startState = name;
            }
            return state;
        }

        // An action's variable fields (FsmString, FsmBool…) left empty hold a blank variable, as Unity's serializer makes them.
        static void SerializedVariables(FsmStateAction action)
        {
            for (Type t = action.GetType(); t != typeof(FsmStateAction); t = t.BaseType)
            {
                foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && typeof(NamedVariable).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && f.GetValue(action) == null)
                    {
                        f.SetValue(action, Activator.CreateInstance(f.FieldType));
                    }
                }
            }
        }

        // A copied component's FSM starts afresh with the copy as its owner.
        internal void ResetRuntime(PlayMakerFSM owner)
        {
            Owner = owner;
            m_initialized = false;
            Started = false;
            ActiveState = null;
            m_pending = null;
            m_depth = 0;
            foreach (FsmState state in m_states)
            {
                foreach (FsmStateAction action in state.m_actions)
                {
                    action.Fsm = this;
                    action.State = state;
                    action.Active = false;
                    action.Finished = false;
                }
            }
        }

        // Awake of every action once, then the start state.
        internal void Start()
        {
            if (!m_initialized)
            {
                m_initialized = true;
                foreach (FsmState state in m_states.ToArray())
                {
                    foreach (FsmStateAction action in state.m_actions.ToArray())
                    {
                        action.Awake();
                    }
                }
            }
            Started = true;
            if (m_startState == null)
            {
                return;
            }
            m_pending = GetState(m_startState);
            Drain();
        }

        // Leaves the active state (OnExit of its actions) and stops.
        internal void Stop()
        {
            m_pending = null;
            if (ActiveState != null)
            {
                m_depth++;
                try
                {
                    ExitActiveState();
                }
                finally
                {
                    m_depth--;
                }
            }
            Started = false;
        }

        internal void Update()
        {
            FsmState state = ActiveState;
            if (state == null || m_pending != null)
            {
                return;
            }
            m_depth++;
            try
            {
                foreach (FsmStateAction action in state.m_actions.ToArray())
                {
                    if (action.Enabled && action.Active && !action.Finished)
                    {
                        action.OnUpdate();
                        if (m_pending != null || ActiveState != state)
                        {
                            break;
                        }
                    }
                }
            }
            finally
            {
                m_depth--;
            }
            Drain();
        }

        internal void ActionFinished(FsmStateAction action)
        {
            if (action.State != ActiveState)
            {
                return;
            }
            m_depth++;
            try
            {
                CheckFinished(action.State);
            }
            finally
            {
                m_depth--;
            }
            if (m_depth == 0)
            {
                Drain();
            }
        }

        void CheckFinished(FsmState state)
        {
            if (state.m_finishedSent || m_pending != null)
            {
                return;
            }
            foreach (FsmStateAction action in state.m_actions)
            {
                if (action.Enabled && !action.Finished)
                {
                    return;
                }
            }
            state.m_finishedSent = true;
            Event(FsmEvent.Finished);
        }

        void Drain()
        {
            int count = 0;
            while (m_pending != null && m_depth == 0)
            {
                if (++count > MaxTransitionsPerCall)
                {
                    Debug.LogError("PlayMaker stand-in: FSM '" + Name + "' switched state " + MaxTransitionsPerCall + " times in one call; stopped");
                    m_pending = null;
                    break;
                }
                FsmState next = m_pending;
                m_pending = null;
                m_depth++;
                try
                {
                    ExitActiveState();
                    EnterState(next);
                }
                finally
                {
                    m_depth--;
                }
            }
        }

        void ExitActiveState()
        {
            FsmState state = ActiveState;
            if (state == null)
            {
                return;
            }
            ActiveState = null;
            foreach (FsmStateAction action in state.m_actions.ToArray())
            {
                if (action.Enabled)
                {
                    action.OnExit();
                }
                action.Active = false;
            }
        }

        void EnterState(FsmState state)
        {
            ActiveState = state;
            state.m_finishedSent = false;
            foreach (FsmStateAction action in state.m_actions)
            {
                action.Finished = false;
                action.Active = action.Enabled;
            }
            foreach (FsmStateAction action in state.m_actions.ToArray())
            {
                if (!action.Enabled)
                {
                    continue;
                }
                action.OnEnter();
                if (m_pending != null || ActiveState != state)
                {
                    return;
                }
            }
            CheckFinished(state);
        }
    }
}
