/*
 * Test game that loads a level into a newly instantiated bubble shooter and drives the win and
 * lose flows through popups. Winning opens the WinPopup, whose confirm goes to the world map.
 * Losing opens the second-chance popup, whose cancel leads to the LosePopup offering replay or
 * quit. Pausing goes straight to the world map. Each popup is fetched from the popup service by
 * key, with handlers attached on open and detached on close.
 */
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using UnityEngine;

namespace QuameVio.ExampleProject {
    public class TestGame : Game {

        #region Initialisation Methods
        public string levelFileNameWithoutExt { get; private set; }

        public virtual void Init(string levelFileNameWithoutExt, ILevelData lData, IPopupService popupService, Lannodex.MivilinInventory inventory, Lannodex.LannodexGameplayHud hud) {
            this.levelFileNameWithoutExt = levelFileNameWithoutExt;
            base.Init(lData, popupService, inventory, hud);
            // Every camera found outside the LoadingScreen layer gets a ForceAspectRatio targeting
            // 9:16, which is 0.5625 width over height.
            var szCameras = FindObjectsOfType<Camera>();
            foreach (var cam in szCameras) {
                if (cam.gameObject.layer != LayerMask.NameToLayer("LoadingScreen")) {
                    var forceAspectRatio = cam.gameObject.AddComponent<ForceAspectRatio>();
                    forceAspectRatio.targetaspect = (9f / 16f);
                }
            }
        }

        protected override BubbleShooter.BubbleShooter InitializeBubbleShooter(ILevelData lData) {
            var bs = Instantiate(bubbleShooterPrefab);
            // The shooter is announced before Init and Load, so listeners can hook into it before
            // it sets up and loads the level.
            AnnounceBubbleShooterInstantiated(bs);
            bs.Init();
            bs.Load(lData, 0, true);
            return bs;
        }
        #endregion Initialisation Methods

        #region Gameplay
        protected override void Win() {
            var extraBubblesCounter = FindObjectOfType<DebugLevelEditorExtraBubbleCount>();
            // The debug extra-bubble counter is optional and is stopped only when one exists in
            // the scene.
            if(extraBubblesCounter != null)
                extraBubblesCounter.StopCounting();
            OpenWinPopup();
        }

        protected override void Lose() {
            OpenSecondChance();
        }

        #region Gameplay Popups
        //SECOND CHANCE
        private void OpenSecondChance() {
            var popup = popupService.GetPopup<Lannodex.MivilinSecondChancePopup>("SecondChancePopup");
            // Removing before adding keeps each handler subscribed once even if the popup is
            // opened repeatedly. Removing a handler that is not subscribed does nothing.
            popup.ConfirmEvent -= OnSecondChanceConfirmClicked;
            popup.ConfirmEvent += OnSecondChanceConfirmClicked;
            popup.CancelEvent -= OnSecondChanceCancelClicked;
            popup.CancelEvent += OnSecondChanceCancelClicked;
            popup.FreebeeEvent -= OnSecondChanceConfirmClicked;	// freebie acts the same as confirm click
            popup.FreebeeEvent += OnSecondChanceConfirmClicked;	// freebie acts the same as confirm click
            popupService.OpenAndCloseOthers(popup);
        }

        private void OnSecondChanceCancelClicked() {
            // Declining the second chance closes it and only then opens the lose popup.
            CloseSecondChance();
            OpenLosePopup();
        }

        private void CloseSecondChance() {
            var popup = popupService.GetPopup<Lannodex.MivilinSecondChancePopup>("SecondChancePopup");
            popup.ConfirmEvent -= OnSecondChanceConfirmClicked;
            popup.CancelEvent -= OnSecondChanceCancelClicked;
            popupService.ClosePopup(popup);
        }

        private void OnSecondChanceConfirmClicked() {
           
        }

        //WIN
        private void OpenWinPopup() {
            var popup = popupService.GetPopup<ConfirmPopup>("WinPopup");
            // Subscribed here and removed in CloseWinPopup, which the confirm handler calls before
            // leaving.
            popup.ConfirmEvent += OnWinPopupConfirmClicked;
            popupService.OpenAndCloseOthers(popup);
        }

        private void OnWinPopupConfirmClicked() {
            CloseWinPopup();
            GoToWorldMap();
        }

        private void CloseWinPopup() {
            var popup = popupService.GetPopup<ConfirmPopup>("WinPopup");
            popup.ConfirmEvent -= OnWinPopupConfirmClicked;
            popupService.ClosePopup(popup);
        }

        //LOSE
        private void OpenLosePopup() {
            var popup = popupService.GetPopup<ConfirmCancelPopup>("LosePopup");
            // Replay maps to confirm and quit maps to cancel, and both handlers detach through
            // CloseLosePopup first.
            popup.ConfirmEvent += OnLosePopupReplayClicked;
            popup.CancelEvent += OnLosePopupQuitClicked;
            popupService.OpenAndCloseOthers(popup);
        }

        private void OnLosePopupQuitClicked() {
            CloseLosePopup();
            GoToWorldMap();
        }

        private void OnLosePopupReplayClicked() {
            CloseLosePopup();
            Replay();
        }

        private void CloseLosePopup() {
            var popup = popupService.GetPopup<ConfirmCancelPopup>("LosePopup");
            popup.ConfirmEvent -= OnLosePopupReplayClicked;
            popup.CancelEvent -= OnLosePopupQuitClicked;
            popupService.ClosePopup(popup);
        }
        #endregion Gameplay Popups

        protected override void Pause() {
            // Pausing leaves the level for the world map instead of showing a pause popup.
            GoToWorldMap();
        }
        #endregion Gameplay
    }

}
