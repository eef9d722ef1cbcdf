/*
 * Abstract HUD component exposing a settable BubbleColorMask and a meter orb Transform.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	public abstract class SuperMeterHud : MonoBehaviour
	{
		public abstract BubbleColorMask color { get; set; }

		public abstract Transform MeterOrbLocationTransform { get; }
	}
}
