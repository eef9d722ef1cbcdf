/*
 * Game controller that picks a segmented shooter prefab for boss game modes. It also replaces the
 * base win flow with a win-progress popup whose close event leads to the world map. The close
 * handler is attached on opening and detached on closing, so it is registered once per showing.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class LannodexTestGame : ExampleProject.TestGame
    {
        /// <summary>
        /// Shooter used instead of the regular one for the boss game modes.
        /// </summary>
        [SerializeField] private BubbleShooter.BubbleShooter m_segmentedBubbleShooterPrefab;

        protected override BubbleShooter.BubbleShooter InitializeBubbleShooter(BubbleShooter.ILevelData lData)
        {
            var levelData = lData;
            if (levelData != null)
            {
                Debug.Log("LannodexTestGame sees that this game mode is " + levelData.GameMode);
                BubbleShooter.BubbleShooter bubbleShooter = null;
                // GameMode arrives as a string, so it is compared with the enum names; any other
                // mode, including an unrecognized one, uses the regular prefab.
                if (levelData.GameMode == GameMode.BossOnly.ToString() || levelData.GameMode == GameMode.BossWithNpc.ToString())
                {
                    bubbleShooter = Instantiate(m_segmentedBubbleShooterPrefab);
                }
                else
                {
                    bubbleShooter = Instantiate(bubbleShooterPrefab);
                }
                // Listeners hear about the new shooter before Init and Load run on it.
                AnnounceBubbleShooterInstantiated(bubbleShooter);
                bubbleShooter.Init();
                bubbleShooter.Load(levelData, 0, true);
                return bubbleShooter;
            }
            // Without level data no shooter is created and the caller gets null.
            return null;
        }

        protected override void Win()
        {
            OpenMivilinWinPopup();
        }

        private void OpenMivilinWinPopup()
        {
            // Without an injected popup service, the win popup is skipped after an error is
            // logged, and GoToWorldMap is not reached from this path.
            if (popupService == null)
            {
                Debug.LogError("LannodexTestGame did not have a popupService properly injected!");
                return;
            }
            WinProgressPopup winLannodexPopup = popupService.GetPopup<WinProgressPopup>("WinProgressPopup");
            winLannodexPopup.CloseEvent += OnMivilinWinPopupConfirmClicked;
            popupService.OpenAndCloseOthers(winLannodexPopup);
        }

        private void OnMivilinWinPopupConfirmClicked()
        {
            CloseWinPopup();
            GoToWorldMap();
        }

        private void CloseWinPopup()
        {
            WinProgressPopup winLannodexPopup = popupService.GetPopup<WinProgressPopup>("WinProgressPopup");
            winLannodexPopup.CloseEvent -= OnMivilinWinPopupConfirmClicked;
            popupService.ClosePopup(winLannodexPopup);
        }
    }
}
