/*
 * Base MonoBehaviour for a level's game flow. `Init` creates the shooter and the HUD through
 * subclass factories, subscribes to the game-over and pause events, and then starts play.
 * Game-over results are routed to the abstract `Win` or `Lose`. Subscriptions are removed when the
 * object is destroyed. Navigation helpers either load the world-map scene or reload the active
 * scene.
 */
namespace QuameVio.BubbleShooter
{
    using UnityEngine;
    using UnityEngine.SceneManagement;

    public abstract class BaseGame : MonoBehaviour
    {
        #region Fields

        protected BubbleShooter bubbleShooter;

        protected BaseGameplayHUD gameplayHud;

        /// <summary>
        /// Scene name used by `GoToWorldMap`; it can be changed in the inspector.
        /// </summary>
        [SerializeField]
        private string worldMapSceneName = "WorldMap";

        #endregion

        #region Public Methods

        /// <summary>
        /// The order matters: `Bind` dereferences both `bubbleShooter` and `gameplayHud`, so the
        /// two factories must run first and must return non-null objects. `StartGame` runs only
        /// after the handlers are attached.
        /// </summary>
        public virtual void Init(ILevelData lData)
        {
            Debug.Log("BaseGame.Init()");
            bubbleShooter = InitializeBubbleShooter(lData);
            gameplayHud = InitializeHUD();
            Bind();
            StartGame();
        }

        #endregion

        #region Methods

        protected abstract BubbleShooter InitializeBubbleShooter(ILevelData levelData);

        protected abstract BaseGameplayHUD InitializeHUD();

        protected virtual void Bind()
        {
            bubbleShooter.GameOverEvent += OnBubbleShooterGameOver;
            gameplayHud.PauseButtonClickEvent += OnHudPauseButtonClicked;
        }

        /// <summary>
        /// The null checks let `OnDestroy` run safely on an object whose `Init` was never called.
        /// </summary>
        protected virtual void Unbind()
        {
            if (bubbleShooter != null)
            {
                bubbleShooter.GameOverEvent -= OnBubbleShooterGameOver;
            }

            if (gameplayHud != null)
            {
                gameplayHud.PauseButtonClickEvent -= OnHudPauseButtonClicked;
            }
        }

        protected abstract void StartGame();

        protected virtual void Pause()
        {
        }

        protected abstract void Win();

        protected abstract void Lose();

        protected virtual void GoToWorldMap()
        {
            LoadingScreen.LoadLevel(worldMapSceneName);
        }

        /// <summary>
        /// Restarts the level by passing the active scene's name back to
        /// `BaseGameInitializer.PlayLevel`.
        /// </summary>
        protected virtual void Replay()
        {
            BaseGameInitializer.PlayLevel(SceneManager.GetActiveScene().name, false);
        }

        private void OnDestroy()
        {
            Unbind();
        }

        /// <summary>
        /// `didWin` true calls `Win()`; any other game-over calls `Lose()`.
        /// </summary>
        private void OnBubbleShooterGameOver(bool didWin)
        {
            if (didWin)
            {
                Win();
            }
            else
            {
                Lose();
            }
        }

        private void OnHudPauseButtonClicked()
        {
            Pause();
        }

        protected virtual void Update()
        {
        }
        #endregion
    }
}
