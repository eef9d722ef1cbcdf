/*
 * Collects a child's age in an input field, changed by AddNumber and Backspace or by direct edits,
 * and passes the parsed age to the AgeReceived listener when Okay is clicked. Every change passes
 * through HandleAgeEndEdit, which cuts the text to three characters and enables Okay only for a
 * positive integer. Start disables Okay until the first valid entry.
 */
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class AgeGatePopup : AnimatorPopup
    {
        public event Action<int> AgeReceived
        {
            add
            {
                if(m_ageReceived != null)
                {
                    LogIt.Error(this, "Adding another listener to AgeReceived");
                }
                // A second listener is reported as an error but still added, so both would receive
                // the age.
                m_ageReceived += value;
            }

            remove
            {
                m_ageReceived -= value;
            }
        }

        private event Action<int> m_ageReceived;

        [SerializeField] private Button m_okayButton = null;
        [SerializeField] private InputField m_ageInput = null;

        private string m_ageString;

        public override void ClearListeners()
        {
            if(m_ageReceived != null)
            {
                LogIt.Warn(this, "Listeners still exist on ClearListeners");
            }
            m_ageReceived = null;
            base.ClearListeners();
        }

        public void AddNumber(int number)
        {
            int ageInput;
            // Once the field holds a number above 10, more digits are ignored: "12" blocks a third
            // digit, while "10" plus 5 becomes "105".
            if(int.TryParse(m_ageInput.text, out ageInput) && ageInput > 10)
            {
                return;
            }

            string newAgeString = string.Concat(m_ageInput.text, number);

            //remove leading 0
            newAgeString = newAgeString.TrimStart('0');

            m_ageInput.text = newAgeString;

            // Also reached through onValueChanged when the text changes while enabled; running the
            // check twice gives the same result.
            HandleAgeEndEdit(newAgeString);
        }

        public void Backspace()
        {
            string newAgeString = m_ageInput.text;
            if(newAgeString.Length > 0)
            {
                newAgeString = newAgeString.Remove(newAgeString.Length - 1);
                m_ageInput.text = newAgeString;
                HandleAgeEndEdit(newAgeString);
            }
        }

        void Start()
        {
            m_okayButton.interactable = false;
            m_ageString = m_ageInput.text;
        }

     

        protected virtual void OnEnable()
        {
            m_okayButton.onClick.AddListener(HandleOkayClicked);
            m_ageInput.onValueChanged.AddListener(HandleAgeEndEdit);
        }

        protected virtual void OnDisable()
        {
            m_okayButton.onClick.RemoveListener(HandleOkayClicked);
            m_ageInput.onValueChanged.RemoveListener(HandleAgeEndEdit);
        }

        void HandleAgeEndEdit(string ageInputString)
        {
            int ageInt = -1;
            // Longer input is cut to its first three characters, e.g. "1234" becomes "123".
            if(!string.IsNullOrEmpty(ageInputString) && ageInputString.Length > 3)
            {
                ageInputString = ageInputString.Substring(0, 3);
                m_ageInput.text = ageInputString;
            }
            // Zero, empty or non-numeric text leaves Okay disabled.
            if(int.TryParse(ageInputString, out ageInt))
            {
                m_okayButton.interactable = ageInt > 0;
            }
            else
            {
                m_ageInput.text = ageInputString;
                m_okayButton.interactable = false;
            }
        }

        void HandleOkayClicked()
        {
            int childAge = -1;
            // Re-parses the field instead of trusting the button state, so a non-positive or
            // unparsable value sends nothing.
            if(int.TryParse(m_ageInput.text, out childAge) && childAge > 0)
            {
                if(m_ageReceived == null)
                {
                    LogIt.Error(this, "Okay clicked but no one is listening");
                }
                else
                {
                    m_ageReceived(childAge);
                }

            }
        }
    }
}
