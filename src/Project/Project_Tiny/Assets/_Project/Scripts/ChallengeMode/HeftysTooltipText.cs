/*
 * A tooltip that exposes the Text component it displays.
 */
namespace QuameVio.Lannodex
{
	using QuameVio.ToolTips;
	using UnityEngine;
	using UnityEngine.UI;

	public class HeftysTooltipText : ToolTipBase
	{
		public Text tooltipText;
	}
}
