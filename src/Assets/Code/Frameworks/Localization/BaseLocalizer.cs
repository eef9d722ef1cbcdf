/*
 * Base class for components that redraw their content from the current language. Subclasses
 * implement RefreshText, which runs on Start, on every language change event, and whenever id is
 * set.
 */
using UnityEngine;

namespace QuameVio.Frameworks.Localization
{
	public abstract class BaseLocalizer : MonoBehaviour
	{
		[SerializeField]
		private string m_id;

		public abstract void RefreshText();

		public string id
		{
			get
			{
				return m_id;
			}
			set
			{
				m_id = value;
				RefreshText();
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
