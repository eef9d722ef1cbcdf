/*
 * Localizes a UI Text by placing the text looked up for id into a format string at placeholder
 * {0}, optionally upper-casing the result. Setting format or editing the component in the
 * inspector renders it again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Frameworks.Localization
{
	public class StringFormattedUITextLocalizer : BaseLocalizer
	{
		[SerializeField]
		private bool m_allCaps;

		private Text m_text;

		[SerializeField]
		private string m_format = "{0}";

		private Text text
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

		public string format
		{
			get
			{
				return m_format;
			}
			set
			{
				// Refreshes only when the value actually changes, so assigning the same format
				// does no work.
				if (m_format != value)
				{
					m_format = value;
					RefreshText();
				}
			}
		}

		public override void RefreshText()
		{
			if (text == null)
			{
				var parentName = transform.parent == null ? "null" : transform.parent.name;
				Debug.LogWarning("UITextLocalizer was not able to find a UnityEngine.UI.Text on " + name + " to localize. The parent of this GameObject is " + parentName);
				return;
			}

			var localizedText = Localization.GetText(id, null);
			// A null lookup result becomes empty. For example, the format "Score: {0}" then shows
			// "Score: ".
			localizedText = string.IsNullOrEmpty(localizedText) ? string.Empty : localizedText;
			try
			{
				if (m_allCaps)
				{
					// ToUpper applies to the whole formatted string, so literal text in the format
					// is upper-cased too.
					text.text = string.Format(m_format, localizedText).ToUpper();
				}
				else
				{
					text.text = string.Format(m_format, localizedText);
				}
			}
			catch (Exception e)
			{
				// A format that references an index above {0}, such as "{1}", throws
				// FormatException, and the text is blanked. IndexOutOfRangeException is swallowed
				// only in the editor, and any other exception is rethrown.
				if (e is FormatException)
				{
					text.text = string.Empty;
					Debug.LogWarning("StringFormattedUITextLocalizer: invalid format! Setting localized text to empty (\"\"). GameObject name: " + name + ".");
				}
				else if (e is IndexOutOfRangeException && Application.isEditor)
				{
					text.text = string.Empty;
				}
				else
				{
					throw;
				}
			}
		}

		private void OnValidate()
		{
			RefreshText();
		}
	}
}
