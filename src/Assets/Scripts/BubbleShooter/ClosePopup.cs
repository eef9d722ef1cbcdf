/*
 * A popup that asks its CloseEvent listener to close it when the optional close button is pressed,
 * when the back button is used, or when a press and release both land outside its listed UI rects.
 * Every path ends in OnCloseClicked, which raises the event or logs an error when nobody listens,
 * and the popup does not hide itself. Back-button and tap-outside handling run only while the
 * popup is on, interactable and not transitioning. Tap-outside also needs the camera that
 * OnIntroStart looks up.
 */
using System;
using QuameVio.Popups;
using Debug = LogIt;
using UnityEngine;
using UnityEngine.UI; // USES_UNITY_UI
using UnityEngine.EventSystems;
using InControl;
using Object = UnityEngine.Object;

namespace QuameVio.BubbleShooter
{
	public class ClosePopup : AnimatorPopup
	{
		[SerializeField] private Button closeButton; // USES_UNITY_UI
		public bool dismissOnBackButton;

	    public bool dismissOnTapOutsideUICollider; // If the gameObject clicked on isn't in this.uiColliders then this popup will close if it is present
	    public RectTransform[] uiColliders; // We use simple UI rects for bounds but they could be anything with a collider
        private Camera renderingCamera;
        bool wasOutsideUIOnTouchStart;  // If we are clicking on multuple objects we want to only close if we click and then release directly on an interactive object and not keep a click down and move onto the object to close it

	    private Action m_closeEvent;
		public event Action CloseEvent
		{
			add
			{
				// The error is only logged: the second listener is still attached, and both run on
				// close.
				if ( m_closeEvent != null ) UnityEngine.Debug.LogError("Why are we attaching multiple listeners to " + name + "'s CloseEvent?");
				m_closeEvent += value;
			}
			remove { m_closeEvent -= value; }
		}

		public override void ClearListeners()
		{
			if (m_closeEvent != null) Debug.Warn(this,"Still had listeners on ClearListeners");
			// This class's event is emptied before the base class clears its own listeners.
			m_closeEvent = null;
			base.ClearListeners();
		}
		
		/// <summary>
		/// Paired with OnDisable, so the button's listener is added on enable and removed on
		/// disable; with no button assigned, both do nothing.
		/// </summary>
		protected virtual void OnEnable()
		{
			if (closeButton)
			{
				closeButton.onClick.AddListener(OnCloseClicked);
			}
		}

        protected virtual void OnDisable()
        {
            if (closeButton)
            {
                closeButton.onClick.RemoveListener(OnCloseClicked);
            }
        }

        protected virtual void OnCloseClicked()
        {
            if ( m_closeEvent == null)
            {
                // Closing is left to the listener, so with no listener the request only produces
                // this error.
                Debug.Error( this, "Want to close "+( gameObject!=null?gameObject.name:"null")+" but no one is listening.");
            }   else            
                m_closeEvent();
        }

		protected override void OnBackButton()
		{
			// A back press during an intro or outro, or while not interactable, is ignored.
			if (dismissOnBackButton && isOn && !isTransitioningIn && !isTransitioningOut && interactable)
			{
				OnCloseClicked();
			}
		}

		public void DispatchCloseEvent()
		{
			OnCloseClicked();
		}

	    protected virtual void OnTapOutsideUICollider() {
            OnCloseClicked();
	    }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();

            // Found when the intro starts; with no Camera among the parents, Update never runs the
            // tap-outside check.
            renderingCamera = this.GetComponentInParent<Camera>();
        }

        protected override void Update() {
            base.Update();

            if (dismissOnTapOutsideUICollider && isOn && !isTransitioningIn && !isTransitioningOut && interactable) {

                // An empty uiColliders array turns tap-outside off.
                if (renderingCamera && uiColliders.Length>0)
                    DismissOnTapOutsideUI();
            }
        }

        void DismissOnTapOutsideUI() {
            bool tapOnTopOfUIColliders = false;
            foreach( var col in uiColliders)
            {
                // Inactive rects are skipped, so a hidden panel never counts as a hit.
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
                    // The press decides the gesture: pressing outside every rect sets the flag,
                    // pressing on one clears it.
                    wasOutsideUIOnTouchStart = !tapOnTopOfUIColliders;
                    return;
                }

                // The flag is refreshed only while it is still true. Once the pointer passes over
                // a rect it turns false and stays false until the next press, so pressing outside,
                // dragging onto a rect and releasing does not close.
                if ( wasOutsideUIOnTouchStart && Input.GetMouseButton(0) ) {
                    wasOutsideUIOnTouchStart = !tapOnTopOfUIColliders;
                    return;
                }

                // Closes only if the press began outside, the pointer never crossed a rect, and
                // the release is also outside.
                if (wasOutsideUIOnTouchStart && Input.GetMouseButtonUp(0) && !tapOnTopOfUIColliders )
                {
                   OnCloseClicked();
                   // Reset so one gesture closes at most once.
                   wasOutsideUIOnTouchStart = false;
                   return;
                }
            }
            else
            {
                // Each matching branch returns, so at most one touch is acted on per frame. The
                // hit test above uses Input.mousePosition, not the touch's own position.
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
                        OnCloseClicked();
                        wasOutsideUIOnTouchStart = false;
                        return;
                    }
                }
            }
        }
	}
}
