/*
 * Gives static access to a single LoadingScreenLoader. The loader property finds one in the scene,
 * or instantiates the Resources prefab, and caches it. LoadLevel and isLoading forward to that
 * loader, and its pre-load notification is relayed through the static PreLoadLevelEvent.
 */
using System;
using UnityEngine;
using QuameVio.Lannodex;

namespace QuameVio.BubbleShooter
{
	public class LoadingScreen
	{
		public static event Action PreLoadLevelEvent;

		private const string path = "Loading/LoadingScreen";

		private static LoadingScreenLoader s_loader;

		private static LoadingScreenLoader loader
		{
			get
			{
				// The relay is subscribed only when the cache is filled, so it is attached once
				// per loader that is found or created.
				if (s_loader == null)
				{
					s_loader = UnityEngine.Object.FindObjectOfType<LoadingScreenLoader>();
					if (s_loader == null)
					{
						var prefab = Resources.Load<LoadingScreenLoader>(path);
						if (prefab == null)
						{
							LogIt.Error("LoadingScreen", "null prefab when attempting to load from resources path " + path);
							return null;
						}
						s_loader = UnityEngine.Object.Instantiate(prefab);
						if (s_loader == null)
						{
							Debug.LogError("Cannot find Loader object from the scene. Cannot find Loader from Resources folder: " + path);
						}
						else
						{
							s_loader.PreLoadLevelEvent += OnPreLevelLoad;
						}
					}
					else
					{
						s_loader.PreLoadLevelEvent += OnPreLevelLoad;
					}
				}

				return s_loader;
			}
		}

		public static bool isLoading
		{
			get
			{
				return loader.isLoading;
			}
		}

		public static void LoadLevel(string levelName)
		{
			loader.LoadLevel(levelName);
		}

		private static void OnPreLevelLoad()
		{
			if (PreLoadLevelEvent != null)
			{
				PreLoadLevelEvent();
			}
		}
	}
}
