/*
 * A popup that raises CloseEvent on a left-button release anywhere on screen once its intro has
 * finished, and on the back button when dismissOnBackButton is set. The tappable flag is true only
 * between OnIntroEnd and OnOutroStart, so taps during either transition are ignored.
 */
using System;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	public class TapToClosePopup : AnimatorPopup
	{
	    public bool dismissOnBackButton;

	    private Action m_closeEvent;
		public event Action CloseEvent
		{
			add
			{
				if (m_closeEvent != null) LogIt.Error(this,"Why are we adding another listener to the CloseEvent?");
				m_closeEvent += value;
			}
			remove { m_closeEvent -= value; }
		}

		/// <summary>
		/// Set at intro end and cleared at outro start, which gates both tap and back-button
		/// closing.
		/// </summary>
		protected bool tappable;

		public override void ClearListeners()
		{
			if (m_closeEvent != null) LogIt.Warn(this,"Still had listeners on ClearListeners()");
			m_closeEvent = null;
			base.ClearListeners();
		}

		protected override void Update()
		{
			base.Update();

			// There is no hit test: a release anywhere counts as the closing tap.
			if (tappable && Input.GetMouseButtonUp(0))
			{
				OnTap();
			}
		}

		protected override void OnIntroEnd()
		{
			base.OnIntroEnd();
			tappable = true;
		}

		protected override void OnOutroStart()
		{
			base.OnOutroStart();
			tappable = false;
		}

		protected virtual void OnTap()
		{
			// With no listener, the tap does nothing.
			if (m_closeEvent != null)
			{
				m_closeEvent();
			}
		}

		protected override void OnBackButton()
		{
			// Unlike the other popups, the back button also waits for tappable, that is, for the
			// intro to finish.
			if (dismissOnBackButton && isOn && !isTransitioningIn && !isTransitioningOut && interactable && tappable)
			{
				OnTap();
			}
		}
	}
}
