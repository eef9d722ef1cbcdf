/*
 * Builds Spine skeleton data at runtime from atlas text, skeleton data text and textures, and
 * caches the resulting SkeletonDataAsset per NPC id so later lookups can create animators without
 * rebuilding. The first CreateInstance overload builds data for one NPC and returns a new
 * SkeletonAnimator. CreateSkeletonDataForMultipleNpcs builds one shared asset for a list of ids,
 * using a ghost shader and a material per texture. The cache is emptied when a scene unloads,
 * after which that handler unsubscribes itself until the next Awake.
 */
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuameVio.Lannodex
{
	public class LannodexSpineBuilder : MonoBehaviour
	{
		/// <summary>
		/// Set by the latest Awake; each new instance overwrites it.
		/// </summary>
		private static LannodexSpineBuilder m_instance;

		private Dictionary<string, SkeletonDataAsset> m_cachedSkeletonDataAsset = new Dictionary<string, SkeletonDataAsset>();

		[System.Obsolete("WARNING: Not a singleton! Please pass a reference instead.")]
		public static LannodexSpineBuilder Instance => m_instance;

		private void Awake()
		{
			LogIt.Garth(this, "LannodexSpineBuilder.Awake " + GetHashCode());
			m_instance = this;
			// Removing before adding keeps a repeated Awake from subscribing twice.
			SceneManager.sceneUnloaded -= SceneManagerOnSceneUnloaded;
			SceneManager.sceneUnloaded += SceneManagerOnSceneUnloaded;
		}

		private void SceneManagerOnSceneUnloaded(Scene arg0)
		{
			LogIt.Garth(this, "LannodexSpineBuilder.SceneManagerOnSceneUnloaded " + GetHashCode());
			SceneManager.sceneUnloaded -= SceneManagerOnSceneUnloaded;
			ClearCachedData();
		}

		public SkeletonAnimator CreateInstance(string npcId, TextAsset atlasText, TextAsset skeletonData, Texture2D[] textures)
		{
			Material material = new Material(Shader.Find("Spine/Skeleton"))
			{
				renderQueue = 3000,
				mainTexture = Texture2D.blackTexture
			};
			material.SetFloat("_Cutoff", 0.1f);
			AtlasAsset atlas = AtlasAsset.CreateRuntimeInstance(atlasText, textures, material, initialize: true);
			SkeletonDataAsset skeletonDataAsset = SkeletonDataAsset.CreateRuntimeInstance(skeletonData, atlas, initialize: true, 0.01f);
			SkeletonAnimator result = SkeletonRenderer.NewSpineGameObject<SkeletonAnimator>(skeletonDataAsset);
			// Building again for an existing npcId overwrites its cached entry.
			m_cachedSkeletonDataAsset[npcId] = skeletonDataAsset;
			return result;
		}

		public void CreateSkeletonDataForMultipleNpcs(List<string> npcIds, TextAsset atlasText, TextAsset skeletonData, Texture2D[] textures)
		{
			// An empty id list returns before any material or asset is built.
			if (npcIds.Count <= 0)
			{
				return;
			}
			Material material = new Material(Shader.Find("Spine/Special/SkeletonGhost"))
			{
				renderQueue = 3000,
				mainTexture = Texture2D.blackTexture
			};
			material.SetFloat("_Cutoff", 0.1f);
			// Each texture gets its own copy of the base material, indexed to match the textures
			// array.
			Material[] array = new Material[textures.Length];
			for (int i = 0; i < textures.Length; i++)
			{
				array[i] = new Material(material);
				array[i].mainTexture = textures[i];
			}
			AtlasAsset atlas = AtlasAsset.CreateRuntimeInstance(atlasText, array, initialize: true);
			SkeletonDataAsset skeletonDataAsset = SkeletonDataAsset.CreateRuntimeInstance(skeletonData, atlas, initialize: true, 0.01f);
			for (int j = 0; j < npcIds.Count; j++)
			{
				// All ids in the list map to the same asset instance.
				m_cachedSkeletonDataAsset[npcIds[j]] = skeletonDataAsset;
			}
		}

		public SkeletonDataAsset GetSkeletonData(string npcId)
		{
			if (m_cachedSkeletonDataAsset.ContainsKey(npcId))
			{
				return m_cachedSkeletonDataAsset[npcId];
			}
			return null;
		}

		public SkeletonAnimator CreateInstance(SkeletonDataAsset _skeletonDataAsset)
		{
			return SkeletonRenderer.NewSpineGameObject<SkeletonAnimator>(_skeletonDataAsset);
		}

		private void ClearCachedData()
		{
			if (m_cachedSkeletonDataAsset != null)
			{
				m_cachedSkeletonDataAsset.Clear();
			}
			else
			{
				m_cachedSkeletonDataAsset = new Dictionary<string, SkeletonDataAsset>();
			}
		}
	}
}
