/*
 * Wraps the super-type dropdown and the bubbles-required input field. It turns user edits into the
 * SuperTypeChanged and QuantityRequiredChanged events, and offers properties that let the level
 * editor push loaded values back into the widgets. Listeners exist only while the component is
 * enabled.
 */
namespace QuameVio.Lannodex
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    public class SuperTurningLevelEditor : MonoBehaviour
    {
        public event Action<short> QuantityRequiredChanged;
        public event Action<string> SuperTypeChanged;

        /// <summary>
        /// Reads the selected option's text. The setter picks the option whose text matches
        /// exactly, using "None" for null or empty. An unmatched name logs an error and leaves the
        /// selection unchanged.
        /// </summary>
        public string superType
        {
            get { return m_superDropdown.options[m_superDropdown.value].text; }
            set
            {
                // If unset, we need to default the Dropdown option to None.
                var forSuperType = !string.IsNullOrEmpty(value) ? value : "None";
                for (int i = 0; i < m_superDropdown.options.Count; i++)
                {
                    if (m_superDropdown.options[i].text == forSuperType)
                    {
                        m_superDropdown.value = i;
                        return;
                    }
                }

                Debug.LogError("Could not find dropdown option for superType " + value);
            }
        }

        /// <summary>
        /// Reading parses the field as an int and gives -1 (with an error logged) for text like
        /// "abc". Writing sets the text, which does not raise onEndEdit.
        /// </summary>
        public int bubblesRequired
        {
            get
            {
                var bubblesRequiredText = this.quantityInput.text;
                int bubblesRequired = -1;
                if (int.TryParse(bubblesRequiredText, out bubblesRequired))
                {
                    return bubblesRequired;
                }
                else
                {
                    Debug.LogError(
                        @"A non integer value was entered for the bubbles required to use a Super. Please enter an integer only.");
                    return -1;
                }
            }
            set
            {
                if (this.quantityInput == null)
                {
                    LogIt.Error(this, "null quantityInput.");
                }
                else
                {
                    this.quantityInput.text = value.ToString();
                }
            }
        }

        [SerializeField]
        private InputField quantityInput;

        [SerializeField]
        private Dropdown m_superDropdown;

        private void OnEnable()
        {
            this.m_superDropdown.onValueChanged.AddListener(HandleSuperDowndownValueChanged);
            quantityInput.onEndEdit.AddListener(HandleChangedQuantityText);
        }

        private void OnDisable()
        {
            this.m_superDropdown.onValueChanged.RemoveListener(HandleSuperDowndownValueChanged);
            quantityInput.onEndEdit.RemoveListener(HandleChangedQuantityText);
        }

        private void HandleSuperDowndownValueChanged(int pickedValue)
        {
            var superType = m_superDropdown.options[pickedValue].text;
            if (SuperTypeChanged != null)
            {
                SuperTypeChanged(superType);
            }
        }

        /// <summary>
        /// Only parses that succeed as a short pass through their value. Text such as "abc" or
        /// "40000" logs an error and sends -1 instead.
        /// </summary>
        private void HandleChangedQuantityText(string newQuantityText)
        {
            short quantity = -1;
            if (short.TryParse(newQuantityText, out quantity))
            {
                if (QuantityRequiredChanged != null)
                {
                    QuantityRequiredChanged(quantity);
                }
            }
            else
            {
                Debug.LogError("A non integer value was entered for the bubbles required to use a Super. Please enter an integer only.");

                if (QuantityRequiredChanged != null)
                {
                    QuantityRequiredChanged(-1);
                }
            }
        }
    }
}
