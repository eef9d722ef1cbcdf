/*
 * PlayMaker action that starts the board's win animation and plays the board's win sound effect,
 * then finishes in the same frame. The animation and sound are fetched together; each missing one
 * is logged on its own, so a missing sound does not block the animation, nor the other way round.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[ActionCategory("Bubble Shooter")]
	public class BubbleShooterAnimSuperMivilinWin : BubbleShooterAction
	{
		public override void OnEnter()
		{
			base.OnEnter();
			PlayWinAnimation();
			Finish();
		}

		private void PlayWinAnimation()
		{
			BaseNpcAnimationController anim;
			AudioClip sound;

			GetAnimAndAudio(out anim, out sound);
			
			if (anim == null)
			{
				LogIt.Error(nameof(BubbleShooterAnimSuperMivilinWin), "null anim on level");
			}
			else
			{
				anim.Win();
			}

			if (sound == null)
			{
				LogIt.Error(nameof(BubbleShooterAnimSuperMivilinWin), "null audio on level");
			}
			else
			{
				AudioManager.instance.PlaySoundEffect(sound);
			}
		}

		private void GetAnimAndAudio(out BaseNpcAnimationController controller, out AudioClip audio)
		{
			// Both outputs start as null, so a failed shooter or board cast returns two nulls, and
			// each is then logged as missing.
			controller = null;
			audio = null;
			LannodexBubbleShooter mivilinShooter = bubbleShooter as LannodexBubbleShooter;
			if (mivilinShooter != null)
			{
				MivilinBoard sBoard = mivilinShooter.Board as MivilinBoard;
				if (sBoard != null)
				{
					controller = sBoard.mivilinAnim;
					audio = sBoard.mivilinSfxWin;
				}
				else
					Debug.Log("Could not find sBoard");
			}
			else
				Debug.Log("Could not find mivilinShooter.");
		}
	}
}
