/*
 * Action that polls on each update until the boss shooter exposes a BossAnimationController, then
 * plays its intro and finishes.
 */
using System;
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    [ActionCategory("Bubble Shooter")]
    public class BubbleShooterBossIntroAnim : BubbleShooterAction
    {
        public override void OnUpdate()
        {
            // Exceptions are logged and swallowed, so the action stays active and retries on the
            // next update.
            try
            {
                base.OnUpdate();

                BossAnimationController bossAnim = GetBossAnim();

                if(bossAnim != null)
                {
                    bossAnim.Intro();

                    Finish();
                }
            }
            catch (Exception e)
            {
                LogIt.Error(this, "OnUpdate received " + e + ": " + e.Message);
            }
        }

        private BossAnimationController GetBossAnim()
        {
            try
            {
                BossBubbleShooter bossShooter = bubbleShooter as BossBubbleShooter;

                // Returning null here keeps OnUpdate polling, and this error is logged on every
                // update.
                if (bossShooter == null)
                {
                    LogIt.Error(this, "null bossShooter");
                    return null;
                }

                // A null result, such as before the boss has loaded, also keeps OnUpdate polling.
                return bossShooter.BossAnimController;
            }
            catch (Exception e)
            {
                LogIt.Error(this, "GetBossAnim received " + e + ": " + e.Message);
                return null;
            }
        }
    }
}
