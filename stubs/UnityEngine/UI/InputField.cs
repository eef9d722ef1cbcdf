// Stand-in for UnityEngine.UI.InputField: stored text and its events, no keyboard.
//
// Typing: there is no keyboard, so the host types with InputField.StandInType(string text) (stand-in only, not Unity API):
// if the field is active, enabled and interactable, it focuses the field, replaces its text (firing onValueChanged
// when the text changes, as Unity's text setter does), fires onEndEdit with the final text, unfocuses, and returns
// true; otherwise it does nothing and returns false. A left click on an interactable field focuses it (isFocused).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private static InputField s_Focused;

        static InputField()
        {
            StandIn.Host.OnReset += () => s_Focused = null;
        }

        [SerializeField] private Text m_TextComponent;
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        // Unity's setter: null counts as "", a changed text is shown and fires onValueChanged.
        public string text
        {
            get { return m_Text; }
            set
            {
                // Unity's setter also cuts the text to the character limit and checks it against
                // the content type; neither is done here.
                string v = value ?? string.Empty;
                if (m_Text == v)
                {
                    return;
                }
                m_Text = v;
                if (m_TextComponent != null)
                {
                    m_TextComponent.text = v;
                }
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public bool isFocused
        {
            get { return s_Focused != null && ReferenceEquals(s_Focused, this); }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (AcceptsClick(eventData))
            {
                s_Focused = this;
            }
        }

        // Host typing helper (see the top of this file).
        public bool StandInType(string text)
        {
            if (!IsActive() || !IsInteractable())
            {
                return false;
            }
            s_Focused = this;
            this.text = text;
            s_Focused = null;
            m_OnEndEdit.Invoke(m_Text);
            return true;
        }
    }
}
