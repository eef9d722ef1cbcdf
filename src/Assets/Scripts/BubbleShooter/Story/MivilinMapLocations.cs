/*
 * Resolves story location ids to serialized map positions and shows a localized location name in a
 * banner that can fade in. Location lookups go through a lazily built static name-to-index table,
 * so several names can share one position and unknown names fall back to the village position. The
 * banner text and image always share one alpha, set directly by ResetMap or ramped to full by a
 * coroutine started from DoFadeIn.
 */
using System.Collections;
using System.Collections.Generic;
using QuameVio.Frameworks.BubbleShooter;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class MivilinMapLocations : MonoBehaviour
	{
		#region Fields
		[SerializeField]
		private RectTransform m_mivilinVillageLocation;
		[SerializeField]
		private RectTransform m_gargamelCastleLocation;
		[SerializeField]
		private RectTransform m_forbiddenFlowerPatchLocation;
		[SerializeField]
		private RectTransform m_rabbitWarrenLocation;
		[SerializeField]
		private RectTransform m_smurfyGroveLocation;
		[SerializeField]
		private RectTransform m_dragonFlyDenLocation;
		[SerializeField]
		private RectTransform m_swampOfNoReturnLocation;
		[SerializeField]
		private RectTransform m_floatingRiverLocation;
		public RectTransform mivilinMap;
		public Image banner;
		public Text bannerText;

		/// <summary>
		/// Static, so it is built on the first lookup and shared by every instance; its values are
		/// the indexes used by the switch in GetLocationTransform.
		/// </summary>
		private static Dictionary<string, int> s_map;
		#endregion

		#region Methods
		public void ResetMap()
		{
			SetAlpha(0f);
		}

		private void SetAlpha(float alpha)
		{
			Color bannerColor = this.banner.color;
			bannerColor.a = alpha;
			this.banner.color = bannerColor;

			bannerColor = bannerText.color;
			bannerColor.a = alpha;
			bannerText.color = bannerColor;
		}

		public void DoFadeIn(float fadeTime)
		{
			SetAlpha(0f);
			StartCoroutine(FadeInOverTime(fadeTime));
		}

		private IEnumerator FadeInOverTime(float fadeTime)
		{
			// Example: with fadeTime 1 and frames of about 0.02 s, alpha steps 0, 0.02, 0.04 and
			// so on; the do-while waits at least one frame even for a tiny fadeTime.
			float timer = 0;
			do
			{
				SetAlpha(Mathf.Clamp01(timer / fadeTime));
				yield return new WaitForEndOfFrame();
				timer += Time.deltaTime;
			} while (timer < fadeTime);

			// The last loop pass sets an alpha below 1, so this makes the banner end fully opaque.
			SetAlpha(1);
		}

		public RectTransform GetLocationTransform(string locationId)
		{
			if (string.IsNullOrEmpty(locationId))
			{
				LogIt.Error(new object[]
				{
					this,
					"Cannot get location transform or a null or empty locationId"
				});
				return null;
			}
			if(locationId != null)
			{
				if (s_map == null)
				{
					s_map = new Dictionary<string, int>(10);
					s_map.Add("Mivilin Village", 0);
					s_map.Add("Gargamel's Castle", 1);
					// Three names map to index 1 and so share the castle position.
					s_map.Add("Azrael's Lair", 1);
					s_map.Add("Monty's Lair", 1);
					s_map.Add("Forbidden Flower Patch", 2);
					s_map.Add("Glow Bunny Underpass", 3);
					s_map.Add("Dragonfly Den", 4);
					s_map.Add("Smurfy Grove", 5);
					s_map.Add("Swamp of No Return", 6);
					s_map.Add("Floating River", 7);
				}

				int index;
				if(s_map.TryGetValue(locationId, out index))
				{
					switch(index)
					{
						case 0:
							return m_mivilinVillageLocation;
						case 1:
							return m_gargamelCastleLocation;
						case 2:
							return m_forbiddenFlowerPatchLocation;
						case 3:
							return m_rabbitWarrenLocation;
						case 4:
							return m_dragonFlyDenLocation;
						case 5:
							return m_smurfyGroveLocation;
						case 6:
							return m_swampOfNoReturnLocation;
						case 7:
							return m_floatingRiverLocation;
					}
				}
			}
			// Reached for ids missing from the table; unlike null or empty input, this returns the
			// village position rather than null.
			LogIt.Warn(new object[]
			{
				this,
                "GetLocationTransform does not recognize locationId " + locationId
			});
			return m_mivilinVillageLocation;
		}

		public void DisplayLocationName(string locationId)
		{
			if (string.IsNullOrEmpty(locationId))
			{
				LogIt.Error(new object[]
				{
					this,
					"Cannot display location name of a null or empty locationId"
				});
			}
			else
			{
				// Aliased as in the lookup table, so both lairs show the castle's banner name.
				if (locationId == "Azrael's Lair" || locationId == "Monty's Lair")
				{
					locationId = "Gargamel's Castle";
				}

				// Display the location name
				if (Localization.HasTextId(locationId))
				{
					this.bannerText.text = Localization.GetText(locationId, null);
				}
				else
				{
					LogIt.Error(new object[]
					{
						this,
						"Unable to find localized name for locationId " + locationId
					});
				}
			}
		}
		#endregion
	}
}
