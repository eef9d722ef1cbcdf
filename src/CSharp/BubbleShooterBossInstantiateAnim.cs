/*
 * Action that asks the boss shooter's BossAnimationLoader to load the boss matching the level's
 * location, and stays active until the load callback runs. A missing shooter or loader is logged
 * and ends the action at once.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    [ActionCategory("Bubble Shooter")]
    public class BubbleShooterBossInstantiateAnim : BubbleShooterAction
    {
        BossBubbleShooter bossShooter;

        public override void OnEnter()
        {
            base.OnEnter();

            bossShooter = bubbleShooter as BossBubbleShooter;

            if (bossShooter == null)
            {
                LogIt.Error("BubbleShooterBossInstantiateAnim", "Could not find a BossBubbleShooter");
                Finish();
                return;
            }

            if (bossShooter.bossAnimationLoader == null)
            {
                LogIt.Error(this, "null bossAnimationLoader");
                Finish();
                return;
            }

            // Only these two exact location strings pick Azrael or Monty; any other location loads
            // Gargamel.
            if (bossShooter.levelData.LannodexData.Location == "Azrael's Lair")
            {
                bossShooter.bossAnimationLoader.LoadBossAnimation(HandleBossAnimationLoaded, BossAnimationLoader.Boss.Azrael);
            }
            else if (bossShooter.levelData.LannodexData.Location == "Monty's Lair")
            {
                bossShooter.bossAnimationLoader.LoadBossAnimation(HandleBossAnimationLoaded, BossAnimationLoader.Boss.Monty);
            }
            else
            {
                bossShooter.bossAnimationLoader.LoadBossAnimation(HandleBossAnimationLoaded, BossAnimationLoader.Boss.Gargamel);
            }
        }

        /// <summary>
        /// Failures are only logged; Finish is called in every case, so the state machine moves on
        /// whether or not a boss was loaded.
        /// </summary>
        void HandleBossAnimationLoaded(BossAnimationController bossAnim)
        {
            if (bossAnim == null)
            {
                LogIt.Error("BubbleShooterBossInstantiateAnim", "Error instantiating bossAnim");
            }

            if (bossShooter.BossAnimController == null)
            {
                LogIt.Error(this, "null BossAnimController");
            }

            Finish();
        }
    }
}
