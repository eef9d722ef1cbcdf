/*
 * Writes the text looked up for id into the TextMesh on this GameObject, fetching that component
 * once and caching it.
 */
using UnityEngine;

namespace QuameVio.Frameworks.Localization
{
	public class TextMeshLocalizer : BaseLocalizer
	{
		private TextMesh m_text;

		private TextMesh text
		{
			get
			{
				if (m_text == null)
				{
					m_text = GetComponent<TextMesh>();
				}
				return m_text;
			}
		}

		public override void RefreshText()
		{
			text.text = Localization.GetText(id, null);
		}
	}
}
