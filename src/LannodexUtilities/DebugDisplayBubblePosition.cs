/*
 * Each frame shows the assigned bubble's column and row as "(col, row)" in a TextMesh, skipping
 * when either reference is unset.
 */
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	public class DebugDisplayBubblePosition : MonoBehaviour
	{
		public BaseBubble bubble;
		
		public TextMesh text;
		
		void Update () 
		{
			if(bubble != null && text != null)
			{
				text.text = "(" + bubble.col + ", " + bubble.row + ")";
			}
		}
	}
}
