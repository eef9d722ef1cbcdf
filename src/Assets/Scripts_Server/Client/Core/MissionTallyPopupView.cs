/*
 * Shows the end-of-level mission tally popup and passes its button presses to a view model.
 * Assigning ViewModel stores it and at once redraws the sub-header text, the visible button group
 * and an alert badge. Click listeners are added in OnEnable and removed in OnDisable. Every
 * handler calls into ViewModel, so it must be assigned before any button is pressed. Home, Collect
 * and the close button all lead to GotoCollection, while Share and Play each have their own
 * view-model call.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Windowing;

public class MissionTallyPopupView : ClosePopup, IView<IMissionTallyPopupViewModel>
{
	[SerializeField]
	Text m_subHeaderText = null;

	[SerializeField]
	GameObject m_regularButtonsParent = null;

	[SerializeField]
	GameObject m_collectButtonParent = null;

	[SerializeField]
	Button m_homeButton = null;

	[SerializeField]
	Button m_collectButton = null;

	[SerializeField]
	Button m_shareButton = null;

	[SerializeField]
	Button m_playButton = null;

	IMissionTallyPopupViewModel m_viewModel;
	public IMissionTallyPopupViewModel ViewModel
	{
		private get
		{
			return m_viewModel;
		}

        set
        {
            m_viewModel = value;
            // The view is redrawn on every assignment, so the assigned view model must be
            // non-null, because RefreshView reads it without a check.
            RefreshView();
        }
	}

    [SerializeField]
    GameObject m_alertBadgeObject = null;

    protected override void OnEnable()
	{
		base.OnEnable();
		// Each button may be missing from the scene and is then skipped here and in OnDisable,
		// which removes these same handlers so that re-enabling does not add them twice.
		if(m_homeButton)
		{
			m_homeButton.onClick.AddListener(HandleHomeButtonClick);
		}
		if(m_collectButton)
		{
			m_collectButton.onClick.AddListener(HandleCollectButtonClick);
		}
		if(m_shareButton)
		{
			m_shareButton.onClick.AddListener(HandleShareButtonClick);
		}
		if(m_playButton)
		{
			m_playButton.onClick.AddListener(HandlePlayButtonClick);
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		if(m_homeButton)
		{
			m_homeButton.onClick.RemoveListener(HandleHomeButtonClick);
		}
		if(m_collectButton)
		{
			m_collectButton.onClick.RemoveListener(HandleCollectButtonClick);
		}
		if(m_shareButton)
		{
			m_shareButton.onClick.RemoveListener(HandleShareButtonClick);
		}
		if(m_playButton)
		{
			m_playButton.onClick.RemoveListener(HandlePlayButtonClick);
		}
	}

	protected override void OnCloseClicked()
	{
		base.OnCloseClicked();

		ViewModel.GotoCollection();
	}

	void HandleHomeButtonClick()
	{
		ViewModel.GotoCollection();
	}

	void HandleCollectButtonClick()
	{
		ViewModel.GotoCollection();
	}

	void HandleShareButtonClick()
	{
		ViewModel.HandleShareButtonClick();
	}

	void HandlePlayButtonClick()
	{
		ViewModel.GotoNextLevel();
	}

	void RefreshView()
	{
		// Zero or a negative level uses a separate text with no number; for example, level 5 fills
		// the formatted text's placeholder with 5.
		if(ViewModel.LevelNumberCompleted <= 0)
		{
			m_subHeaderText.text = QuameVio.Frameworks.Localization.Localization.GetText("Mission_LevelEnd_Description_Level0");
		}
		else
		{
			m_subHeaderText.text = string.Format(QuameVio.Frameworks.Localization.Localization.GetText("Mission_LevelEnd_Description"), ViewModel.LevelNumberCompleted);
		}

		// Exactly one of the two button groups is shown at a time.
		if(ViewModel.IsMivilinUnlocked)
		{
			m_collectButtonParent.SetActive(true);
			m_regularButtonsParent.SetActive(false);
		}
		else
		{
			m_regularButtonsParent.SetActive(true);
			m_collectButtonParent.SetActive(false);
		}

		int? dailyGiveActive = ViewModel.DailyGiveActive;
		if (dailyGiveActive != null)
		{
			if (ViewModel.DailyGiveActive.Value > 0)
			{
	            m_alertBadgeObject.SetActive(true);
	        }
	    }
		// This call sets the badge's final state: shown if the daily count is above zero or the
		// quest service reports a completed quest; a null count with no completed quest hides it.
		m_alertBadgeObject.SetActive ((dailyGiveActive != null && dailyGiveActive.Value > 0) || PapaQuestService.instance.hasCompletedQuest);
	}
}
