/*
 * Displays a number in a UI Text, formatted through Localization.ConvertFloat. It has its own copy
 * of the localizer lifecycle: it refreshes on Start, on each language change event, and whenever
 * number or numberOfDecimalPlaces is set, and it unsubscribes on destroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Frameworks.Localization
{
	public class UINumericLocalizer : MonoBehaviour
	{
		[SerializeField]
		protected float m_number;

		[SerializeField]
		protected int m_numberOfDecimalPlaces;

		private Text m_text;

		public float number
		{
			get
			{
				return m_number;
			}
			set
			{
				m_number = value;
				RefreshText();
			}
		}

		public int numberOfDecimalPlaces
		{
			get
			{
				return m_numberOfDecimalPlaces;
			}
			set
			{
				m_numberOfDecimalPlaces = value;
				RefreshText();
			}
		}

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

		/// <summary>
		/// ContextMenu lets the text be refreshed from the component's inspector menu without
		/// entering play mode.
		/// </summary>
		[ContextMenu("Refresh Text")]
		public virtual void RefreshText()
		{
			// A missing Text only logs a warning naming the parent, so nothing is written.
			if (text == null)
			{
				var parentName = transform.parent == null ? "null" : transform.parent.name;
				Debug.LogWarning("UITextLocalizer was not able to find a UnityEngine.UI.Text on " + name + " to localize. The parent of this GameObject is " + parentName);
			}
			else
			{
				// The format string is "N" followed by the decimal count. For example, 2 decimal
				// places passes "N2".
				text.text = Localization.ConvertFloat(m_number, "N" + m_numberOfDecimalPlaces);
			}
		}

		protected virtual void Start()
		{
			Localization.LanguageChangeEvent += OnLanguageChanged;
			RefreshText();
		}

		protected virtual void OnLanguageChanged()
		{
			RefreshText();
		}

		protected virtual void OnDestroy()
		{
			Localization.LanguageChangeEvent -= OnLanguageChanged;
		}
	}
}
