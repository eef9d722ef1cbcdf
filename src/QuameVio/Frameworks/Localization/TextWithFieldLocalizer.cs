/*
 * A UI component that fills its sibling Text with a localized format string whose placeholders
 * come from the fields array. It refreshes at Start and on demand from the context menu.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Analytics;

namespace QuameVio.Frameworks.Localization
{
	public class TextWithFieldLocalizer : BaseLocalizer
	{
		private Text m_text = null;
		private Text text
		{
			get
			{
				if(m_text == null)
				{
					m_text = this.GetComponent<Text>();
				}
				
				if(m_text == null)
				{
					Debug.LogError("EmojiPopTextLocalizer is on this game object but it has no text component - " + gameObject.name );
				}
				
				return m_text;
			}
		}
		
		public string[] fields = new string[] { };
		protected override void Start()
		{
			PushRefresh();
			base.Start();
		}
		
		
		[ContextMenu("update text")]
		public void PushRefresh()
		{
			RefreshText();
		}

		public override void RefreshText ()
		{		
			// GetText returns " id" for unknown ids. For example, a stored "Level {0}" with fields
			// ["3"] displays "Level 3".
			text.text = string.Format(Localization.GetText(id),fields);
			QuameVio.UI.DynamicTextScaleExtentions.UpdateTextScale(text);
		}
	}
}
