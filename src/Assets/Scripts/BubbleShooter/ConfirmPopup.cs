/*
 * A popup whose confirm button raises ConfirmEvent, which expects a single listener. The back
 * button (when dismissOnBackButton is set) and a press-and-release outside the listed UI rects
 * also count as confirming. The tap-outside path goes through the virtual OnTapOutsideUICollider,
 * so a subclass can send it elsewhere. With no listener, confirming does nothing. Update runs the
 * input checks only while the popup is on, interactable, not transitioning, and has a camera found
 * at intro start.
 */
using System;
using UnityEngine;
using Debug = LogIt;
using UnityEngine.UI; // USES_UNITY_UI

namespace QuameVio.BubbleShooter
{
	public class ConfirmPopup : AnimatorPopup
	{
		[SerializeField] private Button confirmButton; // USES_UNITY_UI
		public bool dismissOnBackButton;
        public bool dismissOnTapOutsideUICollider;
	    public RectTransform[] uiColliders;
	    private Camera renderingCamera;
	    bool wasOutsideUIOnTouchStart;

	    private Action m_confirmEvent;
		public event Action ConfirmEvent
		{
			add
			{
				// Logged, but the extra listener is still attached and will also run.
				if (m_confirmEvent != null) UnityEngine.Debug.LogError("Why are multiple things listening to " + name + "'s ConfirmEvent?");
				m_confirmEvent += value;
			}
			remove { m_confirmEvent -= value; }
		}

		public override void ClearListeners()
		{
			if (m_confirmEvent != null) Debug.Warn(this,"Still had listeners on ClearListeners");
			// The confirm event is emptied before the base class clears the rest.
			m_confirmEvent = null;
			base.ClearListeners();
		}

		protected virtual void OnEnable()
		{
			// confirmButton has to be assigned here, whereas OnDisable tolerates it being missing.
			confirmButton.onClick.AddListener(OnConfirmClicked);
		}

        protected virtual void OnDisable()
        {
            if (confirmButton)
            {
                confirmButton.onClick.RemoveListener(OnConfirmClicked);
            }
        }

        protected virtual void OnConfirmClicked()
		{
			if (m_confirmEvent != null)
			{
				m_confirmEvent();
			}
		}

		protected override void OnBackButton()
		{
			if (dismissOnBackButton && isOn && !isTransitioningIn && !isTransitioningOut && interactable)
			{
				// A back press is treated as a confirmation, not as a dismissal with no choice.
				OnConfirmClicked();
			}
		}

        protected virtual void OnTapOutsideUICollider() {
            OnConfirmClicked();
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();

            // With no Camera among the parents, the tap-outside check never runs.
            renderingCamera = this.GetComponentInParent<Camera>();
        }

        protected override void Update() {
            base.Update();

            if (dismissOnTapOutsideUICollider && isOn && !isTransitioningIn && !isTransitioningOut && interactable) {

                if (renderingCamera && uiColliders.Length>0)
                    DismissOnTapOutsideUI();
            }
        }

        void DismissOnTapOutsideUI() {
            bool tapOnTopOfUIColliders = false;
            // Only active rects count. The first one containing the pointer ends the search.
            foreach( var col in uiColliders)
            {
                if ( !col.gameObject.activeInHierarchy )
                    continue;
                if ( RectTransformUtility.RectangleContainsScreenPoint(col, Input.mousePosition, renderingCamera) )
                {
                    tapOnTopOfUIColliders = true;
                    break;
                }
            }

            if (Input.mousePresent)
            {
                if ( Input.GetMouseButtonDown(0) ) {
                    // Pressing outside every rect arms the flag, and pressing on one disarms it.
                    wasOutsideUIOnTouchStart = !tapOnTopOfUIColliders;
                    return;
                }

                // Once a held pointer moves over a rect, the flag drops and stays false until the
                // next press, so a drag onto a rect cannot trigger.
                if ( wasOutsideUIOnTouchStart && Input.GetMouseButton(0) ) {
                    wasOutsideUIOnTouchStart = !tapOnTopOfUIColliders;
                    return;
                }

                if (wasOutsideUIOnTouchStart && Input.GetMouseButtonUp(0) && !tapOnTopOfUIColliders )
                {
                    // This virtual call lets ConfirmCancelPopup turn a tap outside into a cancel.
                    OnTapOutsideUICollider();
                    wasOutsideUIOnTouchStart = false;
                    return;
                }
            }
            else
            {
                // Every matching branch returns, so at most one touch is handled per frame. The
                // hit test still uses Input.mousePosition.
                for ( int i = 0; i < Input.touchCount; i++ ) {
                    Touch t = Input.GetTouch(i);
                    if ( t.phase == TouchPhase.Began ) {
                        wasOutsideUIOnTouchStart = !tapOnTopOfUIColliders;
                        return;
                    }

                    if ( wasOutsideUIOnTouchStart && t.phase == TouchPhase.Moved )
                    {
                        wasOutsideUIOnTouchStart = !tapOnTopOfUIColliders;
                        return;
                    }

                    if ( wasOutsideUIOnTouchStart && t.phase == TouchPhase.Ended && !tapOnTopOfUIColliders )
                    {
                        OnTapOutsideUICollider();
                        wasOutsideUIOnTouchStart = false;
                        return;
                    }
                }
            }
        }
	}
}
