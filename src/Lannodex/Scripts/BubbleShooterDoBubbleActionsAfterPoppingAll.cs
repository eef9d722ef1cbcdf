/*
 * PlayMaker action that starts the shooter's after-popping-all bubble-action coroutine when the
 * shooter is a LannodexBubbleShooter. It finishes at once, without waiting for that coroutine.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[ActionCategory("Bubble Shooter")]
	public class BubbleShooterDoBubbleActionsAfterPoppingAll : BubbleShooterAction
	{
		public override void OnEnter()
		{
			base.OnEnter();
			LannodexBubbleShooter mivilinShooter = bubbleShooter as LannodexBubbleShooter;
			if (mivilinShooter != null)
			{
				StartCoroutine(mivilinShooter.CheckBubbleActionsAfterPoppingAll());
			}
			Finish();
		}
	}
}
