using System;
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The collection FSM's "JumpToHeftysChallengeReward" step (ChallengeModeHUD sends it when an ended challenge's reward
    /// waits, or on Collect): pops the challenge's reward sequence and marks the reward collected.
    /// </summary>
    [ActionCategory("Collection")]
    public class PayHeftysChallengeRewardAction : CollectionAction
    {
        public FsmString rewardId;

        public override void OnEnter()
        {
            base.OnEnter();

            if (saveService.playerData.challengeRewardCollected)
            {
                Finish();
                return;
            }

            RewardData reward = RewardSystem.GetRewardDataBasedOnId(rewardId.Value);
            if (reward == null)
            {
                LogIt.Error(this, "No reward " + rewardId.Value + " for Hefty's challenge");
                Finish();
                return;
            }

            hud.rewardSequenceHud.PopRewards(reward, RewardSequenceType.HEFTYSCHALLENGE, reward.icon, false, HandleRewardsDone);
        }

        private void HandleRewardsDone()
        {
            saveService.playerData.challengeRewardCollected = true;
            saveService.Save(true);
            Finish();
        }
    }
}
