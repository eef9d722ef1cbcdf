/*
 * Branches a PlayMaker FSM on whether the mission now ending still has a mivilin waiting to be
 * awarded. It sends yesEvent when a mission is ending and save data holds a non-empty
 * missionNpcNotYetAwarded, and noEvent otherwise.
 */
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class WasMivilinCollectedAction : CollectionAction
    {
        #region Data

        public FsmEvent yesEvent;
        public FsmEvent noEvent;

        #endregion Data

        #region FsmStateAction Methods

        public override void OnEnter()
        {
            base.OnEnter();

            MissionInfo finishedMission = missionService.GetMissionJustEnding();
            string mivilinToCollect = null;
            if (saveService != null && saveService.playerData != null)
            {
                mivilinToCollect = saveService.playerData.missionNpcNotYetAwarded;
            }

            bool wasCollected = false;
            if (finishedMission != null && !string.IsNullOrEmpty(mivilinToCollect))
            {
                wasCollected = true;
                // A mismatch with the mission's own unlock id is only logged; the answer stays
                // yes.
                if (finishedMission.unlocksMivilinId != mivilinToCollect)
                {
                    LogIt.Error(this, "finishedMission.unlocksMivilinId " + finishedMission.unlocksMivilinId + " does not match mivilinToCollect " + mivilinToCollect);
                }
            }

            // Ends the state by firing an FSM event rather than calling Finish.
            Fsm.Event(wasCollected ? yesEvent : noEvent);
        }

        #endregion FsmStateAction Methods
    }
}
