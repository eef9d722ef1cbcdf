/*
 * Abstract gameplay base that stores the popup service, inventory and Lannodex HUD passed to Init,
 * then defers to the base Init(lData). Its InitializeHUD hook wires the HUD to the bubble shooter
 * and inventory, and StartGame starts the shooter before showing the gameplay HUD. Subclasses
 * build the shooter from bubbleShooterPrefab and call AnnounceBubbleShooterInstantiated so that
 * BubbleShooterInstantiated listeners receive it.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using UnityEngine;

namespace QuameVio.ExampleProject {
    public abstract class Game : BaseGame, Lannodex.IInstaniateBubbleShooter {
        public Lannodex.MivilinInventory inventory { get; protected set; }

        [SerializeField] protected BubbleShooter.BubbleShooter bubbleShooterPrefab;
        protected IPopupService popupService;

        public event Action<BubbleShooter.BubbleShooter> BubbleShooterInstantiated;
        /// <summary>
        /// Raises BubbleShooterInstantiated, and does nothing when there are no subscribers.
        /// </summary>
        protected void AnnounceBubbleShooterInstantiated(BubbleShooter.BubbleShooter bs) {
            BubbleShooterInstantiated?.Invoke(bs);
        }

        #region Initialization
        public virtual void Init(ILevelData lData, IPopupService popupService, Lannodex.MivilinInventory inventory, Lannodex.LannodexGameplayHud hud) {
            LogIt.Log("Game.Init(PopupService, Camera)");
            // These are assigned before Init(lData) so that InitializeHUD, which reads hud and
            // inventory, finds them set if it runs during that call.
            this.popupService = popupService;
            this.inventory = inventory;
            this.hud = hud;
            Init(lData);
        }

        protected override BaseGameplayHUD InitializeHUD() {
            if (hud == null) {
                LogIt.Error("Game", "Game.InitialiseHUD has a null hud");
            }
            else {
                hud.Init(bubbleShooter, inventory);
            }

            return hud;
        }
        #endregion Initialization

        #region Start Game
        protected override void StartGame() {
            bubbleShooter.StartGame();
            TurnOnGameplayHud();
        }

        private void TurnOnGameplayHud() {
            if (gameplayHud == null) {
                LogIt.Error(this, "null gamplayHud");
            }
            else {
                gameplayHud.isOn = true;
            }
        }
        #endregion Start Game

        public Lannodex.LannodexGameplayHud hud { get; private set; }
    }

}
