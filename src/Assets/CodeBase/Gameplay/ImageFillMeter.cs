// A meter drawn by a filled Image: a new fill amount is reached gradually, then TransitionDoneEvent reports it.
// After Finish (until Begin) the meter shows new fill amounts at once.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
	public class ImageFillMeter : MonoBehaviour
	{
		[SerializeField]
		private Image m_image;

		// Fill per second while moving to a new fill amount.
		[SerializeField]
		private float m_fillSpeed = 0.5f;

		public event Action<float> TransitionDoneEvent;

		private float m_currentFill;
		private float m_targetFill;
		private bool m_isTransitioning;
		private bool m_isRunning = true;

		// The fill amount the meter is moving to.
		public float fillAmount
		{
			get { return m_targetFill; }
			set
			{
				m_targetFill = Mathf.Clamp01(value);
				if (m_isRunning)
				{
					m_isTransitioning = true;
				}
				else
				{
					m_currentFill = m_targetFill;
					ShowFill();
				}
			}
		}

		// Shows this value at once, without a transition.
		public void SetInitialValue(float value)
		{
			m_currentFill = Mathf.Clamp01(value);
			m_targetFill = m_currentFill;
			m_isTransitioning = false;
			ShowFill();
		}

		// New fill amounts are reached gradually again.
		public void Begin()
		{
			m_isRunning = true;
		}

		// Ends a running transition at its fill amount and stops animating.
		public void Finish()
		{
			m_isRunning = false;
			if (!m_isTransitioning)
			{
				return;
			}
			m_currentFill = m_targetFill;
			ShowFill();
			EndTransition();
		}

		private void Update()
		{
			if (!m_isTransitioning)
			{
				return;
			}

			float step = m_fillSpeed * Time.deltaTime;
			if (m_currentFill < m_targetFill)
			{
				m_currentFill = Mathf.Min(m_currentFill + step, m_targetFill);
			}
			else
			{
				m_currentFill = Mathf.Max(m_currentFill - step, m_targetFill);
			}
			ShowFill();

			if (m_currentFill == m_targetFill)
			{
				EndTransition();
			}
		}

		private void EndTransition()
		{
			m_isTransitioning = false;
			if (TransitionDoneEvent != null)
			{
				TransitionDoneEvent(m_currentFill);
			}
		}

		private void ShowFill()
		{
			if (m_image == null)
			{
				LogIt.Error(this, "null m_image");
				return;
			}
			m_image.fillAmount = m_currentFill;
		}
	}
}
