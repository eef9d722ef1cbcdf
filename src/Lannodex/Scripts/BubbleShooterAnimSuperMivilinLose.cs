/*
 * PlayMaker action that plays the Mivilin board's lose animation. It finishes when the animation
 * callback fires, or after a three-second fallback wait. The coroutine waits for the end of the
 * frame before starting the animation. The callback and the timeout share m_isFinished, so the
 * timeout skips Finish when the callback has already run.
 */
using System.Collections;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[ActionCategory("Bubble Shooter")]
	public class BubbleShooterAnimSuperMivilinLose : BubbleShooterAction
	{
		private bool m_isFinished;

		public override void OnEnter()
		{
			base.OnEnter();
			StartCoroutine(PlayLoseAnimation());
		}

		private IEnumerator PlayLoseAnimation()
		{
			m_isFinished = false;
			BaseNpcAnimationController anim = GetAnimController();

			if (anim == null)
			{
				LogIt.Error(nameof(BubbleShooterAnimSuperMivilinLose), "null anim on level");
				Finish();
			}
			else
			{
				yield return new WaitForEndOfFrame();
				anim.Lose(HandleAnimationFinished);
			}

			// This fallback wait also runs when the controller was missing and the action already
			// finished above.
			yield return new WaitForSeconds(3f);
			
			if (!m_isFinished) // Just incase.
			{
				m_isFinished = true;
				Finish();
			}
		}

		void HandleAnimationFinished()
		{
			m_isFinished = true;
			Finish();
		}

		/// <summary>
		/// Casts the shooter and its board down in turn. If either cast fails, it logs which one
		/// and returns null.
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
						Debug.Log("Cannot find sBoard.anim");
					}
					return sBoard.mivilinAnim;
				}
				else
					Debug.Log("Could not find sBoard");
			}
			else
				Debug.Log("Could not find mivilinShooter.");

			return null;
		}
	}
}
