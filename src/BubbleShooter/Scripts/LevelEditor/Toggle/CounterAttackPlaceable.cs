/*
 * Keeps a CounterAttackSetting and a set of level-editor controls in step, in both directions.
 * Display writes a setting's values into the input fields and the toggle. While the component is
 * enabled, finishing an edit in any field or flipping the toggle rebuilds a whole setting from
 * every control and raises CounterAttackSettingChanged. Listeners are attached in OnEnable and
 * removed in OnDisable, so a disabled component raises nothing.
 */
using System;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

public class CounterAttackPlaceable : MonoBehaviour
{
    [SerializeField]
    Toggle m_enabledToggle;

    [SerializeField]
    InputField m_percentHealthInputField;

    [SerializeField]
    InputField m_numberOfAttacksInputField;

    [SerializeField]
    InputField m_coverPercentInputField;

    [SerializeField]
    InputField m_redWeightInputField;

    [SerializeField]
    InputField m_blueWeightInputField;

    [SerializeField]
    InputField m_purpleWeightInputField;

    [SerializeField]
    InputField m_yellowWeightInputField;

    [SerializeField]
    InputField m_greenWeightInputField;

    [SerializeField]
    InputField m_tealWeightInputField;

    [SerializeField]
    InputField m_stoneWeightInputField;

    [SerializeField]
    InputField m_chompyWeightInputField;

    [SerializeField]
    InputField m_dragonFlyEggWeightInputField;

    /// <summary>
    /// Raised with a newly built setting that holds every control's current value, not only the one
    /// that changed.
    /// </summary>
    public event Action<CounterAttackSetting> CounterAttackSettingChanged;

    private void OnEnable()
    {
        // Input fields report through onEndEdit rather than per keystroke, so a half-typed number
        // such as "-" is only parsed once the user commits it.
        m_enabledToggle.onValueChanged.AddListener(ReannounceSettings);
        m_percentHealthInputField.onEndEdit.AddListener(ReannounceSettings);
        m_numberOfAttacksInputField.onEndEdit.AddListener(ReannounceSettings);
        m_coverPercentInputField.onEndEdit.AddListener(ReannounceSettings);
        m_redWeightInputField.onEndEdit.AddListener(ReannounceSettings);
        m_blueWeightInputField.onEndEdit.AddListener(ReannounceSettings);
        m_purpleWeightInputField.onEndEdit.AddListener(ReannounceSettings);
        m_yellowWeightInputField.onEndEdit.AddListener(ReannounceSettings);
        m_greenWeightInputField.onEndEdit.AddListener(ReannounceSettings);
        m_tealWeightInputField.onEndEdit.AddListener(ReannounceSettings);
        m_stoneWeightInputField.onEndEdit.AddListener(ReannounceSettings);
        m_chompyWeightInputField.onEndEdit.AddListener(ReannounceSettings);
        m_dragonFlyEggWeightInputField.onEndEdit.AddListener(ReannounceSettings);
    }

    /// <summary>
    /// Removes exactly the handlers added in OnEnable so that enabling the component again does not
    /// register each one twice.
    /// </summary>
    private void OnDisable()
    {
        m_enabledToggle.onValueChanged.RemoveListener(ReannounceSettings);
        m_percentHealthInputField.onEndEdit.RemoveListener(ReannounceSettings);
        m_numberOfAttacksInputField.onEndEdit.RemoveListener(ReannounceSettings);
        m_coverPercentInputField.onEndEdit.RemoveListener(ReannounceSettings);
        m_redWeightInputField.onEndEdit.RemoveListener(ReannounceSettings);
        m_blueWeightInputField.onEndEdit.RemoveListener(ReannounceSettings);
        m_purpleWeightInputField.onEndEdit.RemoveListener(ReannounceSettings);
        m_yellowWeightInputField.onEndEdit.RemoveListener(ReannounceSettings);
        m_greenWeightInputField.onEndEdit.RemoveListener(ReannounceSettings);
        m_tealWeightInputField.onEndEdit.RemoveListener(ReannounceSettings);
        m_stoneWeightInputField.onEndEdit.RemoveListener(ReannounceSettings);
        m_chompyWeightInputField.onEndEdit.RemoveListener(ReannounceSettings);
        m_dragonFlyEggWeightInputField.onEndEdit.RemoveListener(ReannounceSettings);
    }

    /// <summary>
    /// Fits the UnityEvent&lt;string&gt; signature of onEndEdit; which field changed does not
    /// matter because every field is re-read.
    /// </summary>
    void ReannounceSettings(string inputIgnored)
    {
        AnnounceCurrentCounterAttackSetting();
    }

    /// <summary>
    /// Fits the UnityEvent&lt;bool&gt; signature of the toggle's onValueChanged, with the same
    /// re-read-everything behaviour.
    /// </summary>
    void ReannounceSettings(bool toggleIsOnIgnored)
    {
        AnnounceCurrentCounterAttackSetting();
    }

    void AnnounceCurrentCounterAttackSetting()
    {
        // With no subscribers, the parsing is skipped entirely.
        if (CounterAttackSettingChanged != null)
        {
            CounterAttackSetting setting = new CounterAttackSetting();
            // short.TryParse sets the out field to 0 when parsing fails, so empty text, letters,
            // or an out-of-range entry such as "40000" (above short.MaxValue 32767) becomes 0
            // rather than raising an error.
            short.TryParse(m_blueWeightInputField.text, out setting.blueWeight);
            short.TryParse(m_chompyWeightInputField.text, out setting.chompyWeight);
            short.TryParse(m_coverPercentInputField.text, out setting.coverPercent);
            short.TryParse(m_dragonFlyEggWeightInputField.text, out setting.dragonFlyWeight);
            setting.enabled = m_enabledToggle.isOn;
            short.TryParse(m_greenWeightInputField.text, out setting.greenWeight);
            short.TryParse(m_percentHealthInputField.text, out setting.healthPercent);
            short.TryParse(m_purpleWeightInputField.text, out setting.purpleWeight);
            short.TryParse(m_redWeightInputField.text, out setting.redWeight);
            short.TryParse(m_stoneWeightInputField.text, out setting.stoneWeight);
            short.TryParse(m_tealWeightInputField.text, out setting.tealWeight);
            short.TryParse(m_yellowWeightInputField.text, out setting.yellowWeight);
            short.TryParse(m_numberOfAttacksInputField.text, out setting.numberOfAttacks);
            CounterAttackSettingChanged(setting);
        }
    }

    /// <summary>
    /// Copies a setting into the controls, for example 15 in blueWeight becomes the text "15". The
    /// toggle is set last: its isOn setter fires onValueChanged when the value actually changes.
    /// Any resulting announcement therefore reads text fields that already hold the new values.
    /// </summary>
    internal void Display(CounterAttackSetting counterAttackSetting)
    {
        m_blueWeightInputField.text = counterAttackSetting.blueWeight.ToString();
        m_chompyWeightInputField.text = counterAttackSetting.chompyWeight.ToString();
        m_coverPercentInputField.text = counterAttackSetting.coverPercent.ToString();
        m_dragonFlyEggWeightInputField.text = counterAttackSetting.dragonFlyWeight.ToString();
        m_greenWeightInputField.text = counterAttackSetting.greenWeight.ToString();
        m_percentHealthInputField.text = counterAttackSetting.healthPercent.ToString();
        m_purpleWeightInputField.text = counterAttackSetting.purpleWeight.ToString();
        m_redWeightInputField.text = counterAttackSetting.redWeight.ToString();
        m_stoneWeightInputField.text = counterAttackSetting.stoneWeight.ToString();
        m_tealWeightInputField.text = counterAttackSetting.tealWeight.ToString();
        m_yellowWeightInputField.text = counterAttackSetting.yellowWeight.ToString();
        m_numberOfAttacksInputField.text = counterAttackSetting.numberOfAttacks.ToString();
        m_enabledToggle.isOn = counterAttackSetting.enabled;
    }
}
