/*
 * Action that finds the first active BossAnimationController in the scene, triggers its death
 * animation and finishes in the same frame.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    [ActionCategory("Bubble Shooter")]
    public class BubbleShooterBossDeathAnim : BubbleShooterAction
    {
        public override void OnEnter()
        {
            base.OnEnter();

            BossAnimationController bossAnim = UnityEngine.GameObject.FindObjectOfType<BossAnimationController>();
            bossAnim.Die();

            Finish();
        }
    }
}
