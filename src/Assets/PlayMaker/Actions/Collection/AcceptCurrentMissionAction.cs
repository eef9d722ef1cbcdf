/*
 * PlayMaker action that accepts whatever mission the mission service reports as current, then
 * finishes; with no current mission it logs an error and finishes without accepting anything.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	public class AcceptCurrentMissionAction : CollectionAction
	{
		private MissionInfo m_missionInfo;

		public override void OnEnter()
		{
			base.OnEnter();
			m_missionInfo = missionService.GetCurrentMissionInfo();
			if (m_missionInfo == null)
			{
				Debug.LogError("NewMissionPopupAction could not find an available mission to show information about.");
				Finish();
				return;
			}
			// A missing giver id is only logged; the mission is still accepted below.
			if (string.IsNullOrEmpty(m_missionInfo.missionGiverMivilinId))
			{
				LogIt.Error("NewMissionPopupAction", "Received null or empty missionGiverMivilinId in m_missionInfo");
			}
			missionService.AcceptMission(m_missionInfo.missionId);
			Finish();
		}
	}
}
