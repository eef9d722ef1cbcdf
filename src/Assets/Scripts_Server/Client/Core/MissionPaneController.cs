/*
 * Builds the state shown on the mission pane. When mission info is given, it marks a mission
 * present and resolves the objective sprite through the mivilin database's bubble icon name and
 * the icon database. Otherwise it records whether a challenge was in progress at construction
 * time. Challenge timing is read from ChallengeManager and the static
 * ActiveChallengeData.timeRemaining on every call rather than cached.
 */
using UnityEngine;
using System;
using QuameVio.Windowing;
using QuameVio.Lannodex;
using QuameVio.BubbleShooter;

public class MissionPaneViewModel : BaseViewModel, IMissionPaneViewModel
{
	private Sprite m_objectiveImage;
	private bool m_missionExists;
	private bool m_challengeExists;


	public MissionPaneViewModel(IconDatabase _iconDatabase, MivilinDatabase _mivilinDatabase, MissionInfo _currentMissionInfo, int _levelToBePlayed, Action _missionPlayAction, Action _heftysPlayAction)
	{
		MissionPlayButtonClick = _missionPlayAction;
		HeftysPlayButtonClick = _heftysPlayAction;
		LevelToBePlayed = _levelToBePlayed;

		if(_currentMissionInfo != null)
		{
			m_missionExists = true;
			if(_mivilinDatabase.NpcExists(_currentMissionInfo.unlocksMivilinId))
			{
				string iconName = _mivilinDatabase.GetBubbleIconName(_currentMissionInfo.unlocksMivilinId);
				m_objectiveImage = _iconDatabase.GetIcon(iconName);
			}
			else
			{
				// The pane is still built in this case, with a null ObjectiveImage.
				LogIt.Error(this, "NPC does not exist in mivilin database. Npc Id:"+ _currentMissionInfo.unlocksMivilinId);
			}
		}
		else
		{
			m_missionExists = false;
			// This is a snapshot taken once; later changes to the challenge state do not update
			// ChallengeExists.
			if (ChallengeManager.challengeIsInProgress)
			{
				m_challengeExists = true;
			}
		}

	}

	//Start of properties
	public Sprite ObjectiveImage
	{
		get{ return m_objectiveImage; }
	}

	public bool MissionExists
	{
		get
		{
			return m_missionExists;
		}
	}

	public bool ChallengeExists
	{
		get
		{
			return m_challengeExists;
		}
	}

	public string TimeRemainingTextForHeftys
	{
		get
		{
			ActiveChallengeData challengeData = ChallengeManager.GetCurrentChallengeState();
			if (challengeData != null)
			{
				if (ActiveChallengeData.timeRemaining == null)
				{
					return string.Empty;
				}
				return challengeData.TimeRemainingText();
			}

			return string.Empty;
		}
	}

	public int LevelToBePlayed
	{
		get;
		private set;
	}


	//Start of events
	event Action MissionPlayButtonClick;
	event Action HeftysPlayButtonClick;

	//Start of public functions
	public void HandleMissionPlayButtonClick()
	{
		if (MissionPlayButtonClick != null)
		{
			MissionPlayButtonClick();
		}
	}

	public void HandleHeftysPlayButtonClick()
	{
		// Checks the live challenge flag at click time, so the action is skipped if the challenge
		// ended after the pane was built.
		if (ChallengeManager.challengeIsInProgress && HeftysPlayButtonClick != null)
		{
			HeftysPlayButtonClick();
		}
	}

    public TimeSpan? GetRemainingTimeForHeftysChallenge()
    {
        ActiveChallengeData challengeData = ChallengeManager.GetCurrentChallengeState();
        // The text returned here is discarded; only the static timeRemaining is returned.
        challengeData.TimeRemainingText();
        return ActiveChallengeData.timeRemaining;
    }
}
