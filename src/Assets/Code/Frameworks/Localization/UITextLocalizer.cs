/*
 * Writes the text looked up for id into the UI Text on this GameObject, upper-cased when m_allCaps
 * is set. OnValidate renders it again on every inspector edit.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Frameworks.Localization
{
	public class UITextLocalizer : BaseLocalizer
	{
		[SerializeField]
		private bool m_allCaps;

		private Text m_text;

		public Text text
		{
			get
			{
				if (m_text == null)
				{
					m_text = GetComponent<Text>();
				}
				return m_text;
			}
		}

		public override void RefreshText()
		{
			// Without a Text component it only warns, naming the parent to help find the object.
			if (text == null)
			{
				var parentName = transform.parent == null ? "null" : transform.parent.name;
				Debug.LogWarning("UITextLocalizer was not able to find a UnityEngine.UI.Text on " + name + " to localize. The parent of this GameObject is " + parentName);
			}
			else if (m_allCaps)
			{
				text.text = Localization.GetText(id, null).ToUpper();
			}
			else
			{
				text.text = Localization.GetText(id, null);
			}
		}

		private void OnValidate()
		{
			RefreshText();
		}
	}
}
