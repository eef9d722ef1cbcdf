// Shrinks a text uniformly when its content is wider than its rect, so localized strings of any length fit.
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.UI
{
	public static class DynamicTextScaleExtentions
	{
		public static void UpdateTextScale(this Text text)
		{
			float availableWidth = text.rectTransform.rect.width;
			float preferredWidth = text.preferredWidth;
			float scale = 1f;
			// The text is only ever shrunk. The preferredWidth check avoids dividing by zero. With
			// a rect 200 wide and text 250 wide, the scale is 0.8.
			if (preferredWidth > availableWidth && preferredWidth > 0f)
			{
				scale = availableWidth / preferredWidth;
			}
			// The scale goes back to 1 when the text fits, so calling this again after shorter
			// text undoes an earlier shrink.
			text.rectTransform.localScale = new Vector3(scale, scale, 1f);
		}
	}
}
