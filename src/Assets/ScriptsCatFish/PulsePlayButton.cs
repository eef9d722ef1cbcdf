/*
 * Starts a pulse animation on every enabled PulsePlayButton through the static Pulse call, because
 * each instance adds itself to a shared event while enabled.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class PulsePlayButton : MonoBehaviour
	{
		// EXPOSED FIELDS
		[SerializeField] Animator m_pulseAnimation;
		[SerializeField] string m_animationOnName = "PulseOn";
		[SerializeField] string m_animationOffName = "PulseOff";

        // PUBLIC METHODS
        public static void Pulse()
		{
			PulseEvent.Invoke();
		}

		// PRIVATE METHODS
		static System.Action PulseEvent = delegate { };

		void OnEnable()
		{
			PulseEvent += DoPulse;
		}

		void OnDisable()
		{
			PulseEvent -= DoPulse;
			StopPulse();
		}

		void DoPulse()
		{
			m_pulseAnimation.SetTrigger(m_animationOnName);
		}

		void StopPulse()
		{
			m_pulseAnimation.SetTrigger(m_animationOffName);
		}
	}
}
