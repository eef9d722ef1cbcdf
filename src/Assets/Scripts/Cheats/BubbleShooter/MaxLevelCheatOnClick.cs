/*
 * Empty MonoBehaviour component with no fields or behaviour of its own.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class MaxLevelCheatOnClick : MonoBehaviour
	{
	}
}
