/*
 * Extends ConfirmPopup with a cancel button that raises CancelEvent. The back button and taps
 * outside the UI rects are also sent to CancelEvent instead of ConfirmEvent, while the confirm
 * button still reaches ConfirmEvent through the base class.
 */
using System;
using UnityEngine;
using Debug = LogIt;
using UnityEngine.UI; // USES_UNITY_UI

namespace QuameVio.BubbleShooter
{
	public class ConfirmCancelPopup : ConfirmPopup
	{
		[SerializeField] private Button closeButton; // USES_UNITY_UI

		private Action m_cancelEvent;
		public event Action CancelEvent
		{
		    add
			{
				if (m_cancelEvent != null) Debug.Error(this,"Why are we adding another listener to " + this + " CancelEvent?");
				m_cancelEvent += value;
			}
			remove { m_cancelEvent -= value; }
			
		}

		public override void ClearListeners()
		{
			if (m_cancelEvent != null) Debug.Warn(this,"Still had listeners on ClearListeners");
			m_cancelEvent = null;
			base.ClearListeners();
		}

		protected override void OnEnable()
		{
		    base.OnEnable();
            // Added after the base class wires its confirm button. OnDisable removes it before
            // calling the base class, reversing that order.
            closeButton.onClick.AddListener(OnCloseClicked);
		}
        
        protected override void OnDisable()
        {
            if (closeButton)
            {
                closeButton.onClick.RemoveListener(OnCloseClicked);
            }
            base.OnDisable();
        }

        protected virtual void OnCloseClicked()
		{
			// With no listener, cancelling does nothing and logs nothing.
			if (m_cancelEvent != null)
			{
				m_cancelEvent();
			}
		}

		protected override void OnBackButton()
		{
			if (dismissOnBackButton && isOn && !isTransitioningIn && !isTransitioningOut && interactable) {
                OnCloseClicked();
			}
		}

	    /// <summary>
	    /// The base class's tap-outside check calls this override, so a tap outside cancels.
	    /// </summary>
	    protected override void OnTapOutsideUICollider() {
            OnCloseClicked();
	    }
	}
}
