/*
 * Opens the configured URI with Application.OpenURL when the sibling Button is clicked; a null or
 * empty URI does nothing.
 */
using UnityEngine;

using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ClickToUri : MonoBehaviour 
{
	[SerializeField]
	private string m_uriToOpen;
	
	private Button m_button;
	
	private void Awake()
	{
		m_button = GetComponent<Button>();
	}
	
	/// <summary>
	/// Registering here and removing in OnDisable keeps exactly one listener across enable cycles.
	/// </summary>
	private void OnEnable()
	{
		if(m_button != null)
		{
			m_button.onClick.AddListener(HandleButtonClick);
		}
	}
	
	private void OnDisable()
	{
		if(m_button != null)
		{
			m_button.onClick.RemoveListener(HandleButtonClick);
		}
	}
	
	void HandleButtonClick()
	{
		if(!string.IsNullOrEmpty(m_uriToOpen))
		{
			Application.OpenURL(m_uriToOpen);
		}
	}
}
