/*
 * Bubble that sets its serialized art prefab at the art placement, then runs the base spawn logic.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class WoodBubble : QuameVio.BubbleShooter.BaseBubble
	{
		[SerializeField] private GameObject artPrefab;

		public override void OnSpawn()
		{
			SetArt(artPrefab, artPlacement);
			base.OnSpawn();
		}
	}
}
