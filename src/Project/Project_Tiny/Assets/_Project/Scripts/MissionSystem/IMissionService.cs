// The mission flow the collection FSM actions drive (implemented by MissionService).
namespace QuameVio.Lannodex
{
	public interface IMissionService
	{
		bool missionIsInProgress { get; }

		MissionInfo GetMissionJustEnding();

		MissionInfo GetCurrentMissionInfo();

		bool HasMoreMissions();

		void AcceptMission(string missionId);

		void CompleteCurrentMission();
	}
}
