/*
 * Holds the data and callbacks for the mission tally popup: the completed level number, whether a
 * mivilin was unlocked, and an optional daily give value. All of these are fixed by the
 * constructor except DailyGiveActive, which has a public setter. The three button actions passed
 * in are kept in private events and raised by GotoCollection, GotoNextLevel and
 * HandleShareButtonClick; each does nothing if its action was null. Icon lookups go straight to
 * the supplied icon database.
 */
using UnityEngine;
using System;
using QuameVio.Windowing;
using QuameVio.Lannodex;

namespace QuameVio.Lannodex
{
	public class MissionTallyPopupViewModel : BaseViewModel, IMissionTallyPopupViewModel
	{
		private	bool m_isMivilinUnlocked;
		/// <summary>
		/// Null means no daily give value was supplied.
		/// </summary>
		private int? m_dailyGiveActive;

		private IconDatabase m_iconDatabase;

		public MissionTallyPopupViewModel(int _levelCompleted, bool _isMivilinUnlocked, int? _dailyGiftActive, IconDatabase _iconDatabase, Action _gotoCollectionAction, Action _shareAction, Action _playButtonAction)
		{
			m_levelNumberCompleted = _levelCompleted;
			m_isMivilinUnlocked = _isMivilinUnlocked;
			m_iconDatabase = _iconDatabase;
			DailyGiveActive = _dailyGiftActive;

			GoToCollectionEvent = _gotoCollectionAction;
			ShareClickedEvent = _shareAction;
			PlayButtonClickedEvent = _playButtonAction;
		}

		//1 Start of properties

		public bool IsMivilinUnlocked
		{
			get
			{
				return m_isMivilinUnlocked;
			}
		}

		int m_levelNumberCompleted = -1;
		public int LevelNumberCompleted
		{
			get
			{
				return m_levelNumberCompleted;
			}
		}

		public int? DailyGiveActive
		{
			set
			{
				m_dailyGiveActive = value;
			}
			get
			{
				return m_dailyGiveActive;
			}
		}

		//2 Start of events
		event Action GoToCollectionEvent;
		event Action ShareClickedEvent;
		event Action PlayButtonClickedEvent;

		//3 Start of public functions

		public void GotoCollection()
		{
			if(GoToCollectionEvent != null)
			{
				GoToCollectionEvent();
			}
		}

		public void GotoNextLevel()
		{
			if (PlayButtonClickedEvent != null)
			{
				PlayButtonClickedEvent();
			}
		}

		public void HandleShareButtonClick()
		{
			if (ShareClickedEvent != null)
			{
				ShareClickedEvent();
			}
		}

		public Sprite GetIconForId(string iconId)
		{
			return m_iconDatabase.GetIcon(iconId);
		}
	}
}
