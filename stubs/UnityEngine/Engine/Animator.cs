// Stand-in for UnityEngine.Animator (Unity core) with AnimatorStateInfo, AnimatorControllerParameter, RuntimeAnimatorController.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }

        // True for the state's short name or full path ("Base Layer.Name").
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == fullPathHash || hash == shortNameHash;
        }
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        // Stand-in for the Editor's controller graph: a transition from a state (null: any state) to a state, taken when
        // its parameter holds (trigger set; bool == threshold != 0; int == threshold; float > threshold), or, with no
        // parameter, when the state has played once.
        public sealed class Transition
        {
            public string from;
            public string to;
            public string parameter;
            public AnimatorControllerParameterType type = AnimatorControllerParameterType.Trigger;
            public float threshold = 1f;
        }

        public string defaultState = "";
        public readonly List<Transition> transitions = new List<Transition>();

        public RuntimeAnimatorController AddTransition(string from, string to, string parameter = null,
            AnimatorControllerParameterType type = AnimatorControllerParameterType.Trigger, float threshold = 1f)
        {
            transitions.Add(new Transition { from = from, to = to, parameter = parameter, type = type, threshold = threshold });
            return this;
        }
    }

    // Each state lasts 1 s; normalizedTime advances with frames (after Update) and passes 1, so flows that wait for an
    // animation go on. Without a controller graph a trigger enters the state of its name.
    public class Animator : Behaviour
    {
        const float StateLength = 1f;

        readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
        readonly List<AnimatorControllerParameter> m_parameters = new List<AnimatorControllerParameter>();
        readonly List<string> m_triggers = new List<string>();
        RuntimeAnimatorController m_controller;
        string m_state = "";
        float m_time;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_controller; }
            set
            {
                m_controller = value;
                Rebind();
            }
        }

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                List<AnimatorControllerParameter> all = new List<AnimatorControllerParameter>(m_parameters);
                if (m_controller != null)
                {
                    foreach (RuntimeAnimatorController.Transition t in m_controller.transitions)
                    {
                        if (t.parameter != null && all.Find(p => p.name == t.parameter) == null)
                        {
                            all.Add(new AnimatorControllerParameter { name = t.parameter, type = t.type });
                        }
                    }
                }
                return all.ToArray();
            }
        }

        bool HasGraph { get { return m_controller != null && m_controller.transitions.Count > 0; } }

        // Unity's hash for state and parameter names: CRC32 of the UTF-8 bytes.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return (int)~crc;
        }

        /// <summary>
        /// Setting a name the animator does not have declares it here and stores the value, whereas
        /// Unity logs that the parameter does not exist and changes nothing.
        /// </summary>
        public void SetBool(string name, bool value) { SetValue(name, value, AnimatorControllerParameterType.Bool); }
        public void SetInteger(string name, int value) { SetValue(name, value, AnimatorControllerParameterType.Int); }
        public void SetFloat(string name, float value) { SetValue(name, value, AnimatorControllerParameterType.Float); }
        public bool GetBool(string name) { return GetValue(name, false); }
        public int GetInteger(string name) { return GetValue(name, 0); }

        public void SetTrigger(string name)
        {
            Declare(name, AnimatorControllerParameterType.Trigger);
            if (HasGraph)
            {
                if (!m_triggers.Contains(name))
                {
                    m_triggers.Add(name);
                }
            }
            else
            {
                Enter(name);
            }
        }

        public void ResetTrigger(string name)
        {
            m_triggers.Remove(name);
        }

        /// <summary>
        /// layerIndex is ignored, so every layer reports the one current state, whereas Unity reads
        /// the given layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            info.shortNameHash = StringToHash(m_state);
            info.fullPathHash = StringToHash("Base Layer." + m_state);
            info.normalizedTime = m_time;
            return info;
        }

        /// <summary>
        /// This is always false because states switch at once here, whereas Unity reports true
        /// while a transition blends between two states.
        /// </summary>
        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        // Advances the current state by deltaTime and takes a transition of the controller graph that holds.
        public void Update(float deltaTime)
        {
            m_time += deltaTime / StateLength;
            if (!HasGraph)
            {
                return;
            }
            foreach (RuntimeAnimatorController.Transition t in m_controller.transitions)
            {
                bool fromHere = string.IsNullOrEmpty(t.from) ? t.to != m_state : t.from == m_state;
                if (fromHere && Holds(t))
                {
                    if (t.parameter != null && t.type == AnimatorControllerParameterType.Trigger)
                    {
                        m_triggers.Remove(t.parameter);
                    }
                    Enter(t.to);
                    return;
                }
            }
        }

        // The frame's animation step, after the scripts' Update.
        void LateUpdate()
        {
            Update(Time.deltaTime);
        }

        // Unity resets a disabled animator to its default state and parameters.
        void OnDisable()
        {
            Rebind();
        }

        bool Holds(RuntimeAnimatorController.Transition t)
        {
            if (t.parameter == null)
            {
                return m_time >= 1f;
            }
            switch (t.type)
            {
                case AnimatorControllerParameterType.Trigger: return m_triggers.Contains(t.parameter);
                case AnimatorControllerParameterType.Bool: return GetValue(t.parameter, false) == (t.threshold != 0f);
                case AnimatorControllerParameterType.Int: return GetValue(t.parameter, 0) == (int)t.threshold;
                default: return GetValue(t.parameter, 0f) > t.threshold;
            }
        }

        void Enter(string state)
        {
            m_state = state;
            m_time = 0f;
        }

        void Rebind()
        {
            m_values.Clear();
            m_triggers.Clear();
            m_parameters.Clear();
            Enter(m_controller != null ? m_controller.defaultState : "");
        }

        void Declare(string name, AnimatorControllerParameterType type)
        {
            if (m_parameters.Find(p => p.name == name) == null)
            {
                m_parameters.Add(new AnimatorControllerParameter { name = name, type = type });
            }
        }

        void SetValue(string name, object value, AnimatorControllerParameterType type)
        {
            Declare(name, type);
            m_values[name] = value;
        }

        T GetValue<T>(string name, T defaultValue)
        {
            object value;
            return m_values.TryGetValue(name, out value) && value is T ? (T)value : defaultValue;
        }
    }
}
