/*
 * Builds Spine skeleton data for every database entry that does not use a prefab. Entries are
 * sorted by gender into matching id and texture lists. Then, for male and then female, the
 * gender's shared texture, atlas and skeleton JSON are loaded from Resources, and the ids and
 * textures are handed to LannodexSpineBuilder. The coroutine pair loads assets asynchronously, and
 * the plain pair loads them in the same frame. Neither pair keeps instance state, so each call
 * rebuilds its lists from scratch. A missing input or asset logs an error and skips only that
 * gender.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;


namespace QuameVio.Lannodex
{
    /// <summary>
    /// Abstract, so a concrete subclass must sit on a GameObject; the coroutine path also needs the
    /// component active for StartCoroutine to run.
    /// </summary>
    public abstract class BaseCollectionController : MonoBehaviour
	{
		protected	BaseCollectionController (){}

		// CacheSkeletonData
        public IEnumerator CacheSkeletonDataRoutine()
        {
            // Gather texture and ids
            List<Texture2D> maleTextures = new List<Texture2D>();
            // The id and texture lists for a gender grow together in the same case, so index i of
            // the ids matches index i of the textures.
            List<string> maleIds = new List<string>();
            List<Texture2D> femaleTextures = new List<Texture2D>();
            List<string> femaleIds = new List<string>();

            ReadOnlyCollection<MivilinData> npcDatas = MivilinDatabase.Instance.GetAllLannodex();
            foreach(MivilinData data in npcDatas)
            {
                if(data.npcAnimationData.UsePrefab)
                {
                    //Skip turning this piggybank into spine animation...
                    continue;
                }

                Texture2D texture;
                // A 1x1 texture that carries only a name from the animation data. No pixels are
                // loaded for it here; the builder receives it beside its NPC id.
                texture = new Texture2D(1, 1);
                texture.name = data.npcAnimationData.AssetBundleTextureName;
                switch (data.npcGender)
                {
                    case NpcGender.MALE:
                    {
                        maleTextures.Add(texture);
                        maleIds.Add(data.mivilinId);
                        break;
                    }

                    case NpcGender.FEMALE:
                    {
                        femaleTextures.Add(texture);
                        femaleIds.Add(data.mivilinId);
                        break;
                    }

                    // OTHER entries are logged and dropped, so they get no skeleton data at all.
                    case NpcGender.OTHER:
                    {
                        LogIt.Warn(this, "What do we do with NpcGender.OTHER?");
                        break;
                    }
                    default:
                    {
                        LogIt.Error(this, "Did not recognize NpcGender " + data.npcGender);
                        break;
                    }
                }
            }

            //Cache Skeleton references for pack
            yield return StartCoroutine(CacheNpcSkeletonDataRoutine(NpcGender.MALE, maleIds, maleTextures));
            // The female pass starts only after the male coroutine finishes. If the male list was
            // empty, that routine logs and ends at once, and the female pass still runs.
            yield return StartCoroutine(CacheNpcSkeletonDataRoutine(NpcGender.FEMALE, femaleIds, femaleTextures));
        }

		
        IEnumerator CacheNpcSkeletonDataRoutine (NpcGender gender, List<string> npcIds, List<Texture2D> textures)
        {
			// This is hit when, for example, every entry of this gender uses a prefab: the error
			// is logged and no skeleton is built for the gender.
			if (npcIds == null || npcIds.Count <= 0)
            {
				LogIt.Error(this, "npcids list is empty");
                yield break;
			}

			if (textures == null || textures.Count <= 0)
            {
				LogIt.Error(this, "textures list is empty");
                yield break;
            }

            // The paths stay empty for OTHER or unknown genders, so the common texture check below
            // fails and ends the routine.
            string commonTexturePath = string.Empty;
			string atlasFilePath = string.Empty;
			string skeletonJsonPath = string.Empty;

            TextAsset atlasDataTextAsset = null;
            TextAsset skeletonDataTextAsset = null;
            Texture2D commonTexture = null;

            switch (gender)
			{
			case NpcGender.MALE:
                    // Low-end devices get the standard common texture, and every other device gets
                    // the HD path.
                    commonTexturePath = QualitySettingsManager.IsLowEndDevice ? MivilinDatabase.Instance.DefaultMaleMivilinAnimationData.CommonTextureFilePath : MivilinDatabase.Instance.DefaultMaleMivilinAnimationData.CommonHDTextureFilePath;
					atlasFilePath = MivilinDatabase.Instance.DefaultMaleMivilinAnimationData.AtlasFilepath;
					skeletonJsonPath = MivilinDatabase.Instance.DefaultMaleMivilinAnimationData.SkeletonJsonFilepath;
					break;
			case NpcGender.FEMALE:
                    commonTexturePath = QualitySettingsManager.IsLowEndDevice ? MivilinDatabase.Instance.DefaultFemaleMivilinAnimationData.CommonTextureFilePath : MivilinDatabase.Instance.DefaultFemaleMivilinAnimationData.CommonHDTextureFilePath;
					atlasFilePath = MivilinDatabase.Instance.DefaultFemaleMivilinAnimationData.AtlasFilepath;
					skeletonJsonPath = MivilinDatabase.Instance.DefaultFemaleMivilinAnimationData.SkeletonJsonFilepath;
					break;
			case NpcGender.OTHER:
				LogIt.Warn(this, "CacheNpcSkeletonData does nothing with NpcGender.OTHER");
				break;
			default:
				LogIt.Error(this, "Unknown NpcGender " + gender);
				break;
			}	

			//Load common texture for Mivilin
			if (!string.IsNullOrEmpty(commonTexturePath))
			{
				ResourceRequest tempRequest = Resources.LoadAsync<Texture2D>(commonTexturePath);
				// Yielding the ResourceRequest suspends the coroutine until the asynchronous load
				// completes.
				yield return tempRequest;
				if(tempRequest.asset != null)
				{
					commonTexture = tempRequest.asset as Texture2D;
					// The shared texture is appended after the per-NPC textures, so it ends up
					// last in the array. The caller's list grows by one.
					textures.Add(commonTexture);
				}
			}

			// This also covers an empty path, where no load was tried.
			if (commonTexture == null)
			{
                LogIt.Error(this, "Could not find common texture at path:" + commonTexturePath);
                yield break;
			}

			//Load atlas file
            if (!string.IsNullOrEmpty(atlasFilePath))
            {
				ResourceRequest tempRequest = Resources.LoadAsync<TextAsset>(atlasFilePath);
				yield return tempRequest;
				if(tempRequest.asset != null)
				{
					atlasDataTextAsset = tempRequest.asset as TextAsset;
				}
            }

			if (atlasDataTextAsset == null)
			{
                LogIt.Error(this, "Could not find atlas data at path:" + atlasFilePath);
				yield break;
			}

			//Load Skeleton file
			if (!string.IsNullOrEmpty(skeletonJsonPath))
			{
				ResourceRequest tempRequest = Resources.LoadAsync<TextAsset>(skeletonJsonPath);
				yield return tempRequest;
				if(tempRequest.asset != null)
				{
					skeletonDataTextAsset = tempRequest.asset as TextAsset;
				}
			}

			if (skeletonDataTextAsset == null)
			{
                LogIt.Error(this, "Could not find skeleton data at path:" + skeletonJsonPath);
                yield break;
			}

			// textures holds one more element than npcIds. For example, 3 male ids give 3 named
			// textures plus the common one, 4 in all.
			LannodexSpineBuilder.Instance.CreateSkeletonDataForMultipleNpcs(npcIds, atlasDataTextAsset, skeletonDataTextAsset, textures.ToArray ());
		}

		/// <summary>
		/// Same gathering as CacheSkeletonDataRoutine, but the loads below block the calling frame
		/// instead of spreading across frames.
		/// </summary>
		public void	CacheSkeletonData()
		{
			// Gather texture and ids
			List<Texture2D> maleTextures = new List<Texture2D>();
			List<string> maleIds = new List<string>();
			List<Texture2D> femaleTextures = new List<Texture2D>();
			List<string> femaleIds = new List<string>();

			ReadOnlyCollection<MivilinData> npcDatas = MivilinDatabase.Instance.GetAllLannodex();
			foreach (MivilinData data in npcDatas)
			{
				if (data.npcAnimationData.UsePrefab)
				{
					//Skip turning this piggybank into spine animation...
					continue;
				}

				Texture2D texture;
				texture = new Texture2D(1, 1);
				texture.name = data.npcAnimationData.AssetBundleTextureName;
				switch (data.npcGender)
				{
				case NpcGender.MALE:
					{
						maleTextures.Add(texture);
						maleIds.Add(data.mivilinId);
						break;
					}

				case NpcGender.FEMALE:
					{
						femaleTextures.Add(texture);
						femaleIds.Add(data.mivilinId);
						break;
					}

				case NpcGender.OTHER:
					{
						LogIt.Warn(this, "What do we do with NpcGender.OTHER?");
						break;
					}
				default:
					{
						LogIt.Error(this, "Did not recognize NpcGender " + data.npcGender);
						break;
					}
				}
			}

			//Cache Skeleton references for pack
			CacheNpcSkeletonData(NpcGender.MALE, maleIds, maleTextures);
			// Runs after the male call returns, whatever its outcome. An early return for one
			// gender does not stop the other.
			CacheNpcSkeletonData(NpcGender.FEMALE, femaleIds, femaleTextures);

		}

		/// <summary>
		/// Synchronous counterpart of CacheNpcSkeletonDataRoutine, with the same checks in the same
		/// order and the same early exits.
		/// </summary>
		private void CacheNpcSkeletonData (NpcGender gender, List<string> npcIds, List<Texture2D> textures)
		{
			if (npcIds == null || npcIds.Count <= 0)
			{
				LogIt.Error(this, "npcids list is empty");
				return;
			}

			if (textures == null || textures.Count <= 0)
			{
				LogIt.Error(this, "textures list is empty");
				return;
			}

            string commonTexturePath = string.Empty;
            string atlasFilePath = string.Empty;
            string skeletonJsonPath = string.Empty;

            TextAsset atlasDataTextAsset = null;
            TextAsset skeletonDataTextAsset = null;
            Texture2D commonTexture = null;


			switch (gender)
			{
			case NpcGender.MALE:
                    commonTexturePath = QualitySettingsManager.IsLowEndDevice ? MivilinDatabase.Instance.DefaultMaleMivilinAnimationData.CommonTextureFilePath : MivilinDatabase.Instance.DefaultMaleMivilinAnimationData.CommonHDTextureFilePath;
                    atlasFilePath = MivilinDatabase.Instance.DefaultMaleMivilinAnimationData.AtlasFilepath;
                    skeletonJsonPath = MivilinDatabase.Instance.DefaultMaleMivilinAnimationData.SkeletonJsonFilepath;
					break;
			case NpcGender.FEMALE:
                    commonTexturePath = QualitySettingsManager.IsLowEndDevice ? MivilinDatabase.Instance.DefaultFemaleMivilinAnimationData.CommonTextureFilePath : MivilinDatabase.Instance.DefaultFemaleMivilinAnimationData.CommonHDTextureFilePath;
					atlasFilePath = MivilinDatabase.Instance.DefaultFemaleMivilinAnimationData.AtlasFilepath;
					skeletonJsonPath = MivilinDatabase.Instance.DefaultFemaleMivilinAnimationData.SkeletonJsonFilepath;
					break;
			case NpcGender.OTHER:
				LogIt.Warn(this, "CacheNpcSkeletonData does nothing with NpcGender.OTHER");
				break;
			default:
				LogIt.Error(this, "Unknown NpcGender " + gender);
				break;
			}	

			//Load common texture for Mivilin
			if (!string.IsNullOrEmpty(commonTexturePath))
			{
				// Resources.Load returns null when nothing is found at the path. That null is
				// still added to the list, but the check below then returns before the list
				// reaches the builder.
				commonTexture = Resources.Load<Texture2D>(commonTexturePath);
				textures.Add(commonTexture);
			}

			if (commonTexture == null)
			{
				LogIt.Error(this, "Could not find common texture at path:" + commonTexturePath);
				return;
			}

			//Load atlas file
			if (!string.IsNullOrEmpty(atlasFilePath))
			{
				// The atlas is loaded only after the common texture was found, so a missing
				// texture never triggers this load.
				atlasDataTextAsset = Resources.Load<TextAsset>(atlasFilePath);
			}

			if (atlasDataTextAsset == null)
			{
				LogIt.Error(this, "Could not find atlas data at path:" + atlasFilePath);
				return;
			}

			//Load Skeleton file
			if (!string.IsNullOrEmpty(skeletonJsonPath))
			{
				skeletonDataTextAsset = Resources.Load<TextAsset>(skeletonJsonPath);
			}

			if (skeletonDataTextAsset == null)
			{
				LogIt.Error(this, "Could not find skeleton data at path:" + skeletonJsonPath);
				return;
			}

			// Same builder call as the coroutine path: per-NPC textures first, then the common
			// texture last.
			LannodexSpineBuilder.Instance.CreateSkeletonDataForMultipleNpcs(npcIds, atlasDataTextAsset, skeletonDataTextAsset, textures.ToArray());
		}
    } //End Class
} //End Namespace
