// A tool tip that shows one localized text (its id and format fields are set before it opens).
namespace QuameVio.ToolTips
{
	using QuameVio.Frameworks.Localization;

	public class ToolTipText : ToolTipBase
	{
		/// <summary>
		/// CollectionScene's tooltip prefabs assign this to their child Text's localizer.
		/// </summary>
		public TextWithFieldLocalizer toolTipText;
	}
}
