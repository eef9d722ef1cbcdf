/*
 * Loads a collection NPC animation object on a coroutine owned by a caller-supplied MonoBehaviour
 * and hands the instantiated CollectNpcAnimController to a callback. GetAnimInstance checks its
 * inputs and starts the coroutine, while the GetAnimInstanceAsync overloads return an
 * AnimationResourceRequest built from this loader instead of taking a callback. The coroutine
 * takes one of two paths chosen by UsePrefab. The Spine path takes a texture from an asset bundle,
 * instantiates a shared holder prefab, builds a skeleton and attaches an animator chosen by
 * gender. The prefab path loads the controller straight from Resources. Failed checks are logged
 * and usually end with the callback receiving null.
 */
using UnityEngine;
using System.Collections;
using System;
using Spine.Unity;
using QuameVio.Lannodex;

/// <summary>
/// The only field is the coroutine host, and each load keeps its state in coroutine locals, so one
/// loader can run several loads that overlap.
/// </summary>
public class CollectionNpcAnimationLoader
{
	/// <summary>
	/// Every coroutine this loader starts runs on this behaviour, so Unity stops them if it is
	/// disabled or destroyed, and the callback then never runs.
	/// </summary>
	private readonly MonoBehaviour coroutineRunner;

	/// <summary>
	/// A null runner is logged but still stored. GetAnimInstance checks it again later and answers
	/// null through the callback.
	/// </summary>
	public CollectionNpcAnimationLoader(MonoBehaviour parentCoroutineRunner)
	{
		if (parentCoroutineRunner == null)
		{
			LogIt.Error(nameof(CollectionNpcAnimationLoader), "null parentCoroutineRunner");
		}
		coroutineRunner = parentCoroutineRunner;
	}

	/// <summary>
	/// Returns at once, and the result arrives through loadedCallback, usually some frames later.
	/// With a null callback it only logs, since there is nowhere to report. A null runner or empty
	/// id calls back with null before this method returns.
	/// </summary>
	public void GetAnimInstance(string npcId, CollectionNpcAnimationData npcAnimationData, Action<CollectNpcAnimController> loadedCallback, Transform parent = null)
	{
		if (loadedCallback == null)
		{
			LogIt.Error("CollecitonNpcAnimationLoader", "null loadedCallback");
			return;
		}

		if (coroutineRunner == null)
		{
			LogIt.Error(nameof(CollectionNpcAnimationLoader), "null coroutineRunner");
			loadedCallback(null);
			return;
		}

		if (string.IsNullOrEmpty(npcId))
		{
			LogIt.Error(nameof(CollectionNpcAnimationLoader), "null or empty npcId");
			loadedCallback(null);
			return;
		}

		coroutineRunner.StartCoroutine(LoadInstantiatedNpcAnim(npcId, npcAnimationData, loadedCallback, parent));
	}

    /// <summary>
    /// The overload below also takes the parent Transform the instance is created under.
    /// </summary>
    public AnimationResourceRequest GetAnimInstanceAsync(string npcId, CollectionNpcAnimationData npcAnimationData)
	{
		return new AnimationResourceRequest(this, npcId, npcAnimationData);
	}

	public AnimationResourceRequest GetAnimInstanceAsync(string npcId, CollectionNpcAnimationData npcAnimationData, Transform parent)
	{
		return new AnimationResourceRequest(this, npcId, npcAnimationData, parent);
	}


    /// <summary>
    /// Repeats the callback and id checks from GetAnimInstance so the routine holds up when started
    /// on its own.
    /// </summary>
    private IEnumerator LoadInstantiatedNpcAnim(string npcId, CollectionNpcAnimationData npcAnimationData, Action<CollectNpcAnimController> loadedCallback, Transform parent = null)
	{
		if (loadedCallback == null)
		{
			LogIt.Error(nameof(CollectionNpcAnimationLoader), "LoadNpcAnimRoutine got a null loadedCallback");
			yield break;
		}

		if (string.IsNullOrEmpty(npcId))
		{
			LogIt.Error(nameof(CollectionNpcAnimationLoader), "LoadNpcAnimRoutine got a null or empty npcId");
			loadedCallback(null);
			yield break;
		}

        if (!npcAnimationData.UsePrefab)
        {
            MivilinData tempMivilinData;
            // The Spine path needs the id to exist in MivilinDatabase. Gender selects the default
            // animator path, and any gender other than MALE or FEMALE leaves it empty, which is
            // logged further down.
            if (MivilinDatabase.Instance.TryGetData(npcId, out tempMivilinData))
            { // Load mivilin model via spine
                string animatorPath = string.Empty;
                if (tempMivilinData.npcGender == NpcGender.MALE)
                {
                    animatorPath = MivilinDatabase.Instance.DefaultMaleMivilinAnimationData.AnimatorFilePath;
                }
                else if (tempMivilinData.npcGender == NpcGender.FEMALE)
                {
                    animatorPath = MivilinDatabase.Instance.DefaultFemaleMivilinAnimationData.AnimatorFilePath;
                }
                
                // The yield waits until the bundle has finished loading the named texture. A
                // missing bundle leaves npcTexture null, which ends this path with a null
                // callback.
                AssetBundle tempAssetBundleManager = AssetBundleSystem.Instance.GetAssetBundleManager(npcAnimationData.AssetBundleName);
                Texture2D npcTexture = null;
                if (tempAssetBundleManager != null)
                {
                    AssetBundleRequest request = tempAssetBundleManager.LoadAssetAsync(npcAnimationData.AssetBundleTextureName, typeof(Texture2D));
                    yield return request;
                    npcTexture = (Texture2D)request.asset;
                }
                else
                {
                    LogIt.Error(this, "Could not load asset bundle :" + npcAnimationData.AssetBundleName + "for npc:" + npcId);
                }

                if (npcTexture != null)
                {
                    // Loading the spine resource and instantiating it
                    ResourceRequest loadAnimRequest = Resources.LoadAsync<CollectNpcAnimController>("SpineFiles/CollectionMivilinAssetBundlePrefab");
                    yield return loadAnimRequest;

                    CollectNpcAnimController loadedPrefab = loadAnimRequest.asset as CollectNpcAnimController;
                    if (loadedPrefab == null)
                    {
                        LogIt.Error(nameof(CollectionNpcAnimationLoader), "null loadedPrefab");
                        loadedCallback(null);
                        yield break;
                    }

                    CollectNpcAnimController animInstance = null;
                    // Instantiate with a parent keeps the prefab's local transform, so zeroing
                    // localPosition places the instance at the parent's origin, or at the world
                    // origin when there is no parent.
                    if (parent == null)
                    {
                        animInstance = UnityEngine.Object.Instantiate(loadedPrefab);
                    }
                    else
                    {
                        animInstance = UnityEngine.Object.Instantiate(loadedPrefab, parent);
                    }

                    if (animInstance == null)
                    {
                        LogIt.Error(nameof(CollectionNpcAnimationLoader), "null animInstance for npcid:" + npcId);
                        loadedCallback(null);
                        yield break;
                    }
                    animInstance.transform.localPosition = Vector3.zero;

                    SkeletonAnimator tempSkeletonAnimator = null;
                    // Getting the Spine data needed based on the npcId
                    SkeletonDataAsset tempSkeletonDataAsset =null;
                    // Asks the builder again once per frame until it returns skeleton data. The
                    // routine stays here for as long as that takes.
                    while(tempSkeletonDataAsset == null)
                    {
                        tempSkeletonDataAsset = LannodexSpineBuilder.Instance.GetSkeletonData(npcId);
                        yield return null;
                    }

                    tempSkeletonAnimator = LannodexSpineBuilder.Instance.CreateInstance(tempSkeletonDataAsset);
                    if (tempSkeletonAnimator != null)
                    {
                        // Setting mivilin skin from Spine
                        tempSkeletonAnimator.initialSkinName = npcAnimationData.SkinName;
                        if (animInstance.ArtRoot != null)
                        {
                            tempSkeletonAnimator.transform.SetParent(animInstance.ArtRoot);
                            // A modelScale of 0 means unset and falls back to 1. For example, 0.8
                            // gives a uniform scale of (0.8, 0.8, 0.8).
                            if (npcAnimationData.modelScale==0)
                            {
                                tempSkeletonAnimator.transform.localScale = Vector3.one;
                            }
                            else
                            {
                                tempSkeletonAnimator.transform.localScale = new Vector3(npcAnimationData.modelScale, npcAnimationData.modelScale, npcAnimationData.modelScale);
                            }
                            tempSkeletonAnimator.transform.localPosition = Vector3.zero;
                        }
                        yield return new WaitForEndOfFrame();

                        RuntimeAnimatorController tempRuntimeAnimatorController = null;
                        // Setting the user animator
                        if (!string.IsNullOrEmpty(animatorPath))
                        {
                            // Loaded synchronously from Resources, unlike the prefab and texture.
                            tempRuntimeAnimatorController = (RuntimeAnimatorController)Resources.Load(animatorPath, typeof(RuntimeAnimatorController));
                        }
						else
                        {
                            LogIt.Error(this, "animatorPath file path is missing for :" + tempMivilinData.npcGender.ToString());
                        }

                        // Without a controller the error is logged, but the skeleton is still
                        // initialized and the instance is still returned, with no animator set.
                        if (tempRuntimeAnimatorController != null)
                        {
                            animInstance.SetSkeletonAnimator(tempSkeletonAnimator, tempRuntimeAnimatorController);
                        }
                        else
                        {
                            LogIt.Error(this, "Runtime animation controller not found for npc id:" + npcId);
                        }


                        // Initializing with overwrite rebuilds the skeleton, so the
                        // initialSkinName set above takes effect.
                        tempSkeletonAnimator.Initialize(true);
                        MeshRenderer spineRenderer = tempSkeletonAnimator.GetComponent<MeshRenderer>();

                        if (spineRenderer != null)
                        {
                            spineRenderer.sortingLayerName = "Default";

                            // sharedMaterials are the materials themselves, not per-renderer
                            // copies, so the texture change reaches every renderer using them. The
                            // loop skips null entries and gives the bundle texture to the first
                            // material whose texture is empty or has the same name, then stops.
                            // For [null, A with texture "X", B with none] and a bundle texture
                            // named "X", A is updated and B is untouched.
                            Material[] mats = spineRenderer.sharedMaterials;
                            if (mats != null && mats.Length > 0)
                            {
                                for (int i = 0; i < mats.Length; i++)
                                {
                                    if (mats[i] == null)
                                    {
                                        continue;
                                    }


                                    if (mats[i].mainTexture == null)
                                    {
                                        mats[i].mainTexture = npcTexture;
                                        break;
                                    }
                                    else
                                    {
                                        if (mats[i].mainTexture.name == npcTexture.name)
                                        {
                                            mats[i].mainTexture = npcTexture;
                                            break;
                                        }
                                    }

                                }
                            }
                        }

                        // On the Spine path the callback is reached here only when the builder
                        // created a skeleton animator.
                        loadedCallback(animInstance);
                    }

                }
                else
                {
                    // Reached when the bundle was missing or held no texture under
                    // AssetBundleTextureName.
                    LogIt.Error(this, "Could not load texture :" + npcAnimationData.AssetBundleTextureName + "for npc id :" + npcId);
                    loadedCallback(null);
                }
            }
            else
            {
                LogIt.Error(this, "No mivilin data found for npc id:" + npcId);
                loadedCallback(null);
            }

        }
        else if (npcAnimationData.UsePrefab)
		{
			// animResourcePath is a Resources path to a prefab carrying a
			// CollectNpcAnimController.
			string path = npcAnimationData.animResourcePath;

			if (string.IsNullOrEmpty(path))
			{
				LogIt.Error(nameof(CollectionNpcAnimationLoader), "null or empty path for npcId " + npcId);
				loadedCallback(null);
				yield break;
			}

			ResourceRequest loadAnimRequest = Resources.LoadAsync<CollectNpcAnimController>(path);
            yield return loadAnimRequest;

			CollectNpcAnimController loadedPrefab = loadAnimRequest.asset as CollectNpcAnimController;
			if (loadedPrefab == null)
			{
				LogIt.Error(nameof(CollectionNpcAnimationLoader), "null loadedPrefab");
				loadedCallback(null);
				yield break;
			}

			CollectNpcAnimController animInstance = null;
			if (parent == null)
			{
				animInstance = UnityEngine.Object.Instantiate(loadedPrefab);
			}
			else
			{
				animInstance = UnityEngine.Object.Instantiate(loadedPrefab, parent);
			}

			if (animInstance == null)
			{
				LogIt.Error(nameof(CollectionNpcAnimationLoader), "null animInstance");
				loadedCallback(null);
				yield break;
			}

			// make invisible for now until we check ActiveStatus (if that is active)
			animInstance.SetAlpha(0f);

            // The scale is always reset to one here, because modelScale is only applied on the
            // Spine path.
            animInstance.transform.localScale = Vector3.one;

            // Sets the animator type from the data and puts the instance on the Default sorting
            // layer at order 1.
            animInstance.SetAnimatorNpcType(npcAnimationData.animatorNpcType);
			animInstance.SetSortingLayer("Default");
            animInstance.SetSortingOrder(1);


			// NOTE - this wait for end of frame should no longer be necessary with the new method of importing assets via bundles, but I don't want to create more risk at the moment
			yield return new WaitForEndOfFrame();

			// Restored after one end-of-frame wait, so the new instance stays hidden for that
			// frame, and the callback always receives it fully visible.
			animInstance.SetAlpha(1f);
			loadedCallback(animInstance);
			yield break;
		}
	}
}
