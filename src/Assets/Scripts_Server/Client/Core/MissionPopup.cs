/*
 * Popup that raises PlayEvent when its serialized play button is clicked, adding the button
 * listener in OnEnable and removing it in OnDisable.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	public class MissionPopup : ClosePopup
	{
		public event Action PlayEvent
		{
			add
			{
				// A second listener is logged as an error but still added, so every subscriber is
				// invoked.
				if (m_playEvent != null)
				{
					LogIt.Error(this, "Adding another listener to PlayEvent");
				}
				m_playEvent += value;
			}
			remove { m_playEvent -= value; }
		}
		event Action m_playEvent;

		[SerializeField]
		Button m_playButton = null;

		public override void ClearListeners()
		{
			if(m_playEvent != null)
			{
				LogIt.Warn(this, "Listeners still exist on ClearListeners");
			}
			m_playEvent = null;
			base.ClearListeners();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if(m_playButton)
			{
				m_playButton.onClick.AddListener(RequestPlayEvent);
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if(m_playButton)
			{
				m_playButton.onClick.RemoveListener(RequestPlayEvent);
			}
		}

		protected virtual void RequestPlayEvent()
		{
			if(m_playEvent == null)
			{
				// With no subscriber, the click is logged and dropped.
				LogIt.Error(this, "Want to play but no one noticed");
				return;
			}

			m_playEvent();
		}
	}
}
