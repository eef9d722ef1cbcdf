// The other half of CollectionStarter: the mission checks and popups its start routine steps through.
using System.Collections;
using QuameVio.Lannodex;
using QuameVio.Popups;
using UnityEngine;

public partial class CollectionStarter
{
    [SerializeField] private MissionService m_missionService;
    [SerializeField] private CollectionHudManager m_hudManager;

    private bool m_missionCompleteHudClicked;
    private bool m_popupClosed;

    private LannodexSaveService SaveService
    {
        get { return LannodexSaveService.Instance; }
    }

    private IPopupService PopupService
    {
        get { return NewPopupService.Instance; }
    }

    private bool GetMainMissionIsInProgress()
    {
        return m_missionService.missionIsInProgress;
    }

    /// <summary>
    /// The level just won collected the current mission's character.
    /// </summary>
    private bool GetItemsWereJustCollected()
    {
        return !string.IsNullOrEmpty(SaveService.playerData.missionNpcNotYetAwarded);
    }

    /// <summary>
    /// The collected character completes the mission: the player reached the mission's unlock level.
    /// </summary>
    private bool GetAllItemsWereJustCollected()
    {
        MissionInfo finishedMission = m_missionService.GetMissionJustEnding();
        return finishedMission != null && finishedMission.unlocksMivilinId == SaveService.playerData.missionNpcNotYetAwarded;
    }

    /// <summary>
    /// Shows the mission-complete badge with the collected character until the player taps it.
    /// </summary>
    private IEnumerator ShowItemMissionProgress()
    {
        m_missionCompleteHudClicked = false;
        m_hudManager.ShowMissionCompleteHud(HandleMissionCompleteHudClicked);
        yield return new WaitUntil(() => m_missionCompleteHudClicked);
        m_hudManager.HideMissionCompleteHud();
    }

    private void HandleMissionCompleteHudClicked()
    {
        m_missionCompleteHudClicked = true;
    }

    /// <summary>
    /// Presents the mission's character in MivilinUnlockPopup, then completes the mission, which unlocks it.
    /// </summary>
    private IEnumerator ShowFindMivilinPopup()
    {
        MivilinUnlockPopup popup = PopupService.GetPopup<MivilinUnlockPopup>("MivilinUnlockPopup");
        m_popupClosed = false;
        popup.CloseEvent += HandleMivilinUnlockPopupClosed;
        popup.InitializePopup(SaveService.playerData.missionNpcNotYetAwarded);
        PopupService.OpenAndCloseOthers(popup);
        yield return new WaitUntil(() => m_popupClosed);

        m_missionService.CompleteCurrentMission();
    }

    private void HandleMivilinUnlockPopupClosed()
    {
        MivilinUnlockPopup popup = PopupService.GetPopup<MivilinUnlockPopup>("MivilinUnlockPopup");
        popup.CloseEvent -= HandleMivilinUnlockPopupClosed;
        PopupService.ClosePopup(popup);
        m_popupClosed = true;
    }

    /// <summary>
    /// Shows the goal of the first main mission (its character and level) and accepts that mission.
    /// </summary>
    private IEnumerator ShowNewMainMissionPopup()
    {
        MissionInfo missionInfo = m_missionService.GetCurrentMissionInfo();
        if (missionInfo == null)
        {
            LogIt.Error(this, "No main mission to start");
            yield break;
        }

        MissionGoalPopup popup = PopupService.GetPopup<MissionGoalPopup>("MissionGoalPopup");
        string bubbleIconName = m_hudManager.MivilinDB.GetBubbleIconName(missionInfo.unlocksMivilinId);
        popup.SetRewardSprite(m_hudManager.IconDB.GetIcon(bubbleIconName));
        popup.SetGoalLevel(missionInfo.mivilinUnlockLevelNumber);

        m_popupClosed = false;
        popup.ConfirmEvent += HandleMissionGoalPopupClosed;
        popup.CancelEvent += HandleMissionGoalPopupClosed;
        PopupService.OpenAndGoToFrontOfQueue(popup);
        yield return new WaitUntil(() => m_popupClosed);

        m_missionService.AcceptMission(missionInfo.missionId);
    }

    private void HandleMissionGoalPopupClosed()
    {
        MissionGoalPopup popup = PopupService.GetPopup<MissionGoalPopup>("MissionGoalPopup");
        popup.ConfirmEvent -= HandleMissionGoalPopupClosed;
        popup.CancelEvent -= HandleMissionGoalPopupClosed;
        PopupService.ClosePopup(popup);
        m_popupClosed = true;
    }
}
