// Something on the placemat (an NPC, a coin) whose transform the placemat can move.
using UnityEngine;

namespace QuameVio.Lannodex
{
	public interface IPlacematRepositionable
	{
		Transform transform { get; }
	}
}
