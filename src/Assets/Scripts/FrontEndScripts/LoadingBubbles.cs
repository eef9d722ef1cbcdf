/*
 * Exposes a bool parameter on this object's Animator as the IsOn property, with the parameter's
 * name set in a serialized field. Every get and set first calls Init to fetch the Animator lazily,
 * then logs and bails out if the Animator or the parameter name is missing.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class LoadingBubbles : MonoBehaviour
{
    private Animator m_animator;
    [SerializeField]
    private string m_displayLoadingAnimBool = "isOn";

    public bool IsOn
    {
        get
        {
            Init();

            if (m_animator == null || string.IsNullOrEmpty(m_displayLoadingAnimBool))
            {
                LogIt.Error(this, "Unable to get m_animator or m_displayLoadingAnimBool");
                // A missing Animator or name reads as false, the same as bubbles that are off.
                return false;
            }

            return  m_animator.GetBool(m_displayLoadingAnimBool);
        }
        set
        {
            Init();

            if (m_animator == null || string.IsNullOrEmpty(m_displayLoadingAnimBool))
            {
                LogIt.Error(this, "Unable to set m_animator or m_displayLoadingAnimBool");
            }
            else
            {
                m_animator.SetBool(m_displayLoadingAnimBool, value);
            }
        }
    }

    /// <summary>
    /// Looks up the Animator only while it is still null. Problems are only logged, so callers
    /// recheck both values themselves.
    /// </summary>
    private void Init()
    {
        if(m_animator == null)
        {
            m_animator = GetComponent<Animator>();
            if(m_animator == null)
            {
                LogIt.Error(this, "null m_animator");
            }
        }

        if(string.IsNullOrEmpty(m_displayLoadingAnimBool))
        {
            LogIt.Error(this, "null m_displayLoadingAnimBool");
        }
    }
}
