/*
 * Extends the settings popup with support and Facebook buttons and raises each click as an event
 * for outside code. Button listeners are added in OnEnable and removed in OnDisable, after the
 * base class runs its own handling. The support event is meant for a single subscriber: a second
 * one is logged as an error but still added. A click with no support subscriber is logged and
 * dropped, while a Facebook click with no subscriber is ignored silently. ClearListeners empties
 * both events before handing over to the base class.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.ExampleProject;

namespace QuameVio.Lannodex
{
    public class MivilinSettingsPopup : SettingsPopup
    {
        //
        //INSPECTOR PROPERTIES
        //
        [SerializeField]
        private Button m_supportButton;
        [SerializeField]
        private Button m_facebookButton;
        //
        //LOCAL PROPERTIES
        //
        public event Action FacebookClickEvent;

        /// <summary>
        /// Custom accessors let the add path log when a subscriber already exists; the new handler
        /// is still combined, so both would run on a click.
        /// </summary>
        public event Action SupportClickEvent
        {
            add
            {
                if (m_supportClickEvent != null)
                {
                    LogIt.Error(this, "Adding another listener to SupportClickEvent");
                }
                m_supportClickEvent += value;
            }

            remove
            {
                m_supportClickEvent -= value;
            }
        }

        private event Action m_supportClickEvent;

        //
        //METHODS
        //
        public override void ClearListeners()
        {
            // Only leftover support subscribers are warned about; Facebook subscribers are
            // discarded without a message.
            if (m_supportClickEvent != null)
            {
                LogIt.Warn(this, "Listeners still attached on ClearListeners()");
            }
            m_supportClickEvent = null;
            FacebookClickEvent = null;
            base.ClearListeners();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            if (m_supportButton)
            {
                m_supportButton.onClick.AddListener(OnSupportButtonClicked);
            }
            if(m_facebookButton)
            {
                m_facebookButton.onClick.AddListener(OnFacebookButtonClicked);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (m_supportButton)
            {
                m_supportButton.onClick.RemoveListener(OnSupportButtonClicked);
            }
            if (m_facebookButton)
            {
                m_facebookButton.onClick.RemoveListener(OnFacebookButtonClicked);
            }
        }

        private void OnSupportButtonClicked()
        {
            // The null check both reports the missing subscriber and avoids invoking a null
            // delegate.
            if (m_supportClickEvent == null)
            {
                LogIt.Error(this, "No one is listening for support");
                return;
            }
            m_supportClickEvent();
        }

        private void OnFacebookButtonClicked()
        {
            // Unlike the support click, a missing subscriber here is not logged.
            if (FacebookClickEvent != null) FacebookClickEvent.Invoke();
        }
    }
}
