/*
 * PlayMaker action that picks an NPC reaction from the number of non-thrown bubbles popped this
 * turn. Five or more plays Hit, zero or fewer plays Miss, and a count of 1 to 4 plays nothing. It
 * finishes in the same frame without waiting for any animation.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[ActionCategory("Bubble Shooter")]
	public class BubbleShooterAnimSuperMivilinReaction : BubbleShooterAction
	{
		public override void OnEnter()
		{
			base.OnEnter();
			LannodexBubbleShooter mivilinShooter = bubbleShooter as LannodexBubbleShooter;
			if (mivilinShooter == null)
			{
				LogIt.Error(nameof(BubbleShooterAnimSuperMivilinReaction), "Null mivilinShooter");
				Finish();
				return;
			}

			// For example, a count of 3 falls through both branches, and the action just finishes.
			if (mivilinShooter.nonThrownBubblesPoppedThisTurn >= 5)
			{
				PlayHitAnim();
			}
			else if (mivilinShooter.nonThrownBubblesPoppedThisTurn <= 0)
			{
				//Using else if becuase we should play Miss, only if there was no other special bubble actions that took place.
				PlayMissAnim();
			}
			
			Finish();
		}

		private void PlayMissAnim()
		{
			BaseNpcAnimationController anim = GetAnimController();

			// A missing controller only logs a warning. The action still finishes normally in
			// OnEnter.
			if (anim == null)
			{
				LogIt.Warn("Cannot find anim.");
				return;
			}
			
			anim.Miss();
		}
		
		private void PlayHitAnim()
		{
			BaseNpcAnimationController anim = GetAnimController();
			
			if (anim == null)
			{
				LogIt.Warn("Cannot find anim.");
				return;
			}
			
			anim.Hit();
		}

		/// <summary>
		/// Same lookup as in the lose action, but it logs through LogIt. Returns null when the
		/// shooter or board is of another type, or when the board has no controller.
		/// </summary>
		private BaseNpcAnimationController GetAnimController()
		{
			LannodexBubbleShooter mivilinShooter = bubbleShooter as LannodexBubbleShooter;
			if (mivilinShooter != null)
			{
				MivilinBoard sBoard = mivilinShooter.Board as MivilinBoard;
				if (sBoard != null)
				{
					if (sBoard.mivilinAnim == null)
					{
						LogIt.Log("Cannot find sBoard.anim");
					}
					return sBoard.mivilinAnim;
				}
				else
					LogIt.Log("Could not find sBoard");
			}
			else
				LogIt.Log("Could not find mivilinShooter.");

			return null;
		}
	}
}
