using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.BubbleShooter {
	/// <summary>
	/// Links a color with a gameobject.
	/// </summary>
	[Serializable]
	public class ColorGameObjectPlacement
	{
		[BitMask(typeof(BubbleColorMask))]
		public BubbleColorMask color;
		public GameObject gameObject;
		public Transform placement;

		public ColorGameObjectPlacement()
		{
			color = BubbleColorMask.None;
			gameObject = null;
			placement = null;
		}

		public ColorGameObjectPlacement(BubbleColorMask color, GameObject gameObject, Transform placement)
		{
			this.color = color;
			this.gameObject = gameObject;
			this.placement = placement;
		}
	}
	
	[Serializable]
	public class ColorUnityColorPair
	{
		[BitMask(typeof(BubbleColorMask))]
		public BubbleColorMask m_colorMask;
		public Color m_unityColor;

		public ColorUnityColorPair()
		{
			m_colorMask = BubbleColorMask.None;
			m_unityColor = Color.black;
		}

		public ColorUnityColorPair(BubbleColorMask colorMask, Color color)
		{
			m_colorMask = colorMask;
			m_unityColor = color;
		}
	}

	/// <summary>
	/// Links a color with a gameobject. DO NOT COMBINE
	/// with ColorGameObjectPlacement... these two are 
	/// separate because engineering wanted the name
	/// objects to be visually separate for designers, but that
	/// code wants hierarchy to remain visually unchanged.
	/// </summary>
	[Serializable]
	public class ColorGameObjectPair
	{
		[BitMask(typeof(BubbleColorMask))]
		public BubbleColorMask color;
		public GameObject gameObject;
		
		public ColorGameObjectPair()
		{
			color = BubbleColorMask.None;
			gameObject = null;
		}
		
		public ColorGameObjectPair(BubbleColorMask color, GameObject gameObject)
		{
			this.color = color;
			this.gameObject = gameObject;
		}
	}
	
	public class ColoredBubble : ColoredBubbleBase
	{
		[SerializeField]
		private ColorGameObjectPlacement[] artPrefabPairs;

		[NonSerialized]
		private Dictionary<BubbleColorMask, ColorGameObjectPlacement> m_artPrefabs;
		private Dictionary<BubbleColorMask, ColorGameObjectPlacement> artPrefabs
		{
			get
			{
				if (m_artPrefabs == null)
				{
					m_artPrefabs = new Dictionary<BubbleColorMask, ColorGameObjectPlacement>();
					var artPrefabPairs = this.artPrefabPairs;
					for (int i = 0, len = artPrefabPairs.Length; i < len; ++i)
					{
						var artPrefabPair = artPrefabPairs[i];
						m_artPrefabs.Add(artPrefabPair.color, artPrefabPair);
					}
				}
				return m_artPrefabs;
			}
		}

		public override BubbleColorMask bubbleColorMask
		{
			get { return base.bubbleColorMask; }
			set 
			{
				var originalMask = base.bubbleColorMask;
				base.bubbleColorMask = value;

				// If we haven't set up our bubble art at all, or our color has changed,
				// then go change out the bubble art so that it reflects the new color.
				if (bubbleArt == null || originalMask != bubbleColorMask)
				{
					// Make sure old bubble art is not disabled
					if (bubbleArt != null)
					{
						var renderers = bubbleArt.GetComponentsInChildren<Renderer>();
						if (renderers != null)
						{
							foreach (var renderer in renderers)
							{
								// BubbleControllers sometimes will disable renderers to let
								// us know that we've landed, but have not TOUCHED any other
								// bubbles. The bubble will plop itself back into its
								// pool if that's the case.
								if (renderer != null && !renderer.enabled && BoardOnScreenDetector.IsOnScreen(this))
								{
									LogIt.Error(this, "We are about to pool a bubble art that has it's renderer turned off!");
								}
							}
						}
					}

					// Colors need to exist already, so we should set them.
					if (artPrefabs.ContainsKey(bubbleColorMask))
					{
						SetArt(artPrefabs[bubbleColorMask].gameObject, artPrefabs[bubbleColorMask].placement);
					}
					else
					{
						LogIt.Warn(this, "Not setting art because we don't understand bubbleColorMask " + bubbleColorMask);
						SetArt(null, null);
					}
				}
			}
		}

		[SerializeField]
		private GameObject randomBubbleArtPrefab;

		public override void Normalize ()
		{
			base.Normalize ();

			if (!this.isRandomizable)
			{
				return;
			}
			
			SetArt (this.randomBubbleArtPrefab, this.artPlacement);
		}
	}
}
