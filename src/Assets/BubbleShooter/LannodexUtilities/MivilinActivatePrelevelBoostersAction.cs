/*
 * Runs the Lannodex shooter's pre-level booster sequence from a PlayMaker state and keeps the
 * action active until that sequence raises its end event.
 */
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    [HutongGames.PlayMaker.ActionCategory("Bubble Shooter")]
    public class MivilinActivatePrelevelBoostersAction : BubbleShooterAction
    {
        private LannodexBubbleShooter lannodexBubbleShooter;

        public override void OnEnter()
        {
            base.OnEnter();
            lannodexBubbleShooter = bubbleShooter as LannodexBubbleShooter;
            if (lannodexBubbleShooter != null)
            {
                // Subscribing before starting means the end event is still caught if
                // ActivatePrelevelBoosters raises it synchronously.
                lannodexBubbleShooter.PrelevelBoosterActivationSequenceEndEvent += OnPrelevelBoosterActivationDone;
                lannodexBubbleShooter.ActivatePrelevelBoosters();
            }
            else
            {
                Finish();
            }
        }

        void OnPrelevelBoosterActivationDone()
        {
            // Unsubscribing stops a later sequence end from finishing this action again.
            lannodexBubbleShooter.PrelevelBoosterActivationSequenceEndEvent -= OnPrelevelBoosterActivationDone;
            Finish();
        }
    }
}
