/*
 * Base HUD for gameplay. It forwards pause-button clicks as `PauseButtonClickEvent` unless
 * `InputLocker` has the PAUSE input locked. It also mirrors an interactable flag onto the pause
 * button and the popup animator. `Init` stores the shooter and then runs `Setup` and `Bind` in
 * that order, and `OnDestroy` removes the click listener.
 */
namespace QuameVio.BubbleShooter
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    public class BaseGameplayHUD : MonoBehaviour
    {
        #region Public Events

        public event Action PauseButtonClickEvent;

        #endregion

        #region Fields

        [SerializeField]
        protected Button pauseButton;

        public Canvas canvas;

        public CanvasGroup canvasGroup;
        public AnimatorPopup animatorPopup;

        private bool m_interactable;

        #endregion

        #region Public Properties

        /// <summary>
        /// Forwards directly to `animatorPopup`, so reading or writing it requires `animatorPopup`
        /// to be assigned.
        /// </summary>
        public bool isOn
        {
            get { return animatorPopup.isOn; }
            set { animatorPopup.isOn = value; }
        }

        public bool interactable
        {
            get { return m_interactable; }
            // The stored flag is applied to the pause button first. A missing `animatorPopup` only
            // logs a warning, so the button still follows the flag.
            set
            {
                m_interactable = value;
                SetPauseButtonInteractable(m_interactable);
                if (animatorPopup == null)
                {
                    global::LogIt.Warn(this, "Not sure what animatorPopup is supposed to reference.");
                }
                else
                {
                    animatorPopup.interactable = m_interactable;
                }
            }
        }

        #endregion

        #region Properties

        public BubbleShooter bubbleShooter { get; protected set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// `Setup` runs before `Bind`, so overrides of `Setup` can prepare state that their `Bind`
        /// later relies on.
        /// </summary>
        public virtual void Init(BubbleShooter bubbleShooter)
        {
            this.bubbleShooter = bubbleShooter;
            Setup();
            Bind();
        }

        #endregion

        #region Methods

        protected virtual void Setup()
        {
        }

        protected virtual void OnDestroy()
        {
            UnBind();
        }

        protected virtual void Bind()
        {
            pauseButton.onClick.AddListener(OnPauseClicked);
        }

        /// <summary>
        /// Unity's object test skips a button that is already destroyed or unassigned during
        /// teardown.
        /// </summary>
        protected virtual void UnBind()
        {
            if (pauseButton)
            {
                pauseButton.onClick.RemoveListener(OnPauseClicked);
            }
        }

        protected virtual void SetPauseButtonInteractable(bool isInteractable)
        {
            if (pauseButton)
            {
                pauseButton.interactable = isInteractable;
            }
        }

        /// <summary>
        /// A click that arrives while the PAUSE input is locked is dropped entirely and is not
        /// queued.
        /// </summary>
        private void OnPauseClicked()
        {
            if (InputLocker.IsLocked(InputLocker.Inputs.PAUSE))
            {
                return;
            }

            if (PauseButtonClickEvent != null)
            {
                PauseButtonClickEvent();
            }
        }
        #endregion
    }
}
