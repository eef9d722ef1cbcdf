/*
 * Shows one of several configured GameObjects according to the current language. Each entry whose
 * language matches is activated and every other entry is deactivated, so more than one match
 * leaves all matches active.
 */
using System;
using UnityEngine;

namespace QuameVio.Frameworks.Localization
{
	public class GameObjectLocalizer : BaseLocalizer
	{
		[SerializeField]
		private LocalizedImage[] m_localizedImages;

		public override void RefreshText()
		{
			if (m_localizedImages.Length > 0)
			{
				var languageFound = false;
				var language = Localization.GetLanguage();
				for (var i = 0; i < m_localizedImages.Length; i++)
				{
					if (m_localizedImages[i].language == language)
					{
						m_localizedImages[i].gameObjectToUse.SetActive(true);
						languageFound = true;
					}
					else
					{
						m_localizedImages[i].gameObjectToUse.SetActive(false);
					}
				}

				// With no match, entry 0 is the fallback. For example, entries for "en" and "fr"
				// with language "de" leave only the "en" object active after the error is logged.
				if (!languageFound)
				{
					Debug.LogError(GetType() + "::RefreshText() - Language not supported.  Language - " + language + ". On GameObject - " + gameObject.name);
					m_localizedImages[0].gameObjectToUse.SetActive(true);
				}
			}
			else
			{
				// An empty array only logs an error, so every object keeps its current active
				// state.
				Debug.LogError(GetType() + "::RefreshText() - Script is not setup correctly. On GameObject - " + gameObject.name);
			}
		}

		[Serializable]
		private struct LocalizedImage
		{
			public string language;

			public GameObject gameObjectToUse;
		}
	}
}
