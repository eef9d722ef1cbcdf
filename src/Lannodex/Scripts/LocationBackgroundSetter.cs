/*
 * Sets the gameplay background sprite once the game initializer reports loaded level data. A valid
 * location id gets its location sprite, and any other id gets the database default. A found sprite
 * is scaled against its texture height. When no usable sprite comes back, a Resources sprite is
 * loaded instead, for the castle on boss levels or the village otherwise.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class LocationBackgroundSetter : MonoBehaviour
	{
		[SerializeField]
		private SpriteRenderer m_backgroundSpriteRenderer;

		[SerializeField] private MivilinGameInitializer m_gameInitializer;

		/// <summary>
		/// Subscribing on enable and unsubscribing on disable keeps a disabled setter from reacting
		/// to level loads.
		/// </summary>
		void OnEnable()
		{
			m_gameInitializer.LevelDataLoaded += HandleLevelDataLoaded;
		}
		
		void OnDisable()
		{
			m_gameInitializer.LevelDataLoaded -= HandleLevelDataLoaded;
		}

		void HandleLevelDataLoaded(ILevelData loadedLevelData) 
		{
			// An empty location is only logged; it then fails the id check and takes the default
			// sprite.
			if (string.IsNullOrEmpty(loadedLevelData.LannodexData.Location))
			{
				Debug.LogError("Location is not set for this level. Using default background.");
			}

			var locationId = loadedLevelData.LannodexData.Location;
			
			Sprite background = LocationDatabase.instance.IsValidLocationId(locationId) ? BackgroundTextureDatabase.GetSpriteForLocation(locationId) : BackgroundTextureDatabase.GetDefaultBackgroundSprite();

			if (background != null && background.name != string.Empty)
			{
				m_backgroundSpriteRenderer.sprite = background;
				
				
				// The scale makes the texture height match 2048. A 1024-pixel-high texture gives a
				// scale of 2.0, and a 2048-pixel one gives 1.0.
				float tempBackgroundScale = 2048f/(float)background.texture.height;
				
				LogIt.Log("Got a backgroundScale of "+tempBackgroundScale);
				m_backgroundSpriteRenderer.transform.localScale = tempBackgroundScale * Vector3.one;
			}
			else
			{
				//We couldn't find an asset for this loc. So have a default one.
				var tempPath = string.Empty;
				if (LannodexLevelData.GetIsBossLevel(loadedLevelData))
				{
					tempPath = LocationDatabase.instance.GetResourcesPath("Gargamel's Castle");
				}
				else
				{
					tempPath = LocationDatabase.instance.GetResourcesPath("Mivilin Village");
				}

				// An empty path leaves the current sprite in place. The Resources fallback does
				// not change the transform scale.
				if (!string.IsNullOrEmpty(tempPath))
				{
					m_backgroundSpriteRenderer.sprite = Resources.Load<Sprite>(tempPath);
				}
			}
		}
	}
}
