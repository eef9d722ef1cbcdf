/*
 * Wraps an asynchronous NPC animation load as a Unity yield instruction, so a coroutine can `yield
 * return` it until the loader calls back with an instance or a failure. The constructors pass
 * HandleAnimLoaded to CollectionNpcAnimationLoader.GetAnimInstance, and that callback fills `anim`
 * or `Error`, which ends keepWaiting. Separate static coroutines build Spine runtime assets from a
 * PNG on disk: CreateRuntimeAssetsAndGameObject makes the texture, material, atlas and skeleton
 * data, then Start builds a SkeletonAnimation game object from them. These static coroutines use
 * the static skeletonJson and atlasText fields, which must be assigned before they run.
 */
using System;
using System.Collections;
using System.IO;
using Spine.Unity;
using QuameVio.ServerService;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.Rendering;

public class SpineResourceRequest : CustomYieldInstruction
{
    public static TextAsset skeletonJson;
    public static TextAsset atlasText;

    // outputs
    static AtlasAsset runtimeAtlasAsset;
    static SkeletonDataAsset runtimeSkeletonDataAsset;
    static SkeletonAnimation runtimeSkeletonAnimation;

    private CollectionNpcAnimationLoader animLoader;

    public SkeletonAnimation SkeletonAnimation { get; private set; }
    public string Error { get; private set; }

	public SpineResourceRequest(CollectionNpcAnimationLoader collectionNpcAnimationLoader, string npcId, CollectionNpcAnimationData npcAnimationData)
	{
	    animLoader = collectionNpcAnimationLoader;
	    // The overload without a parent passes null where the other constructor passes its
	    // Transform.
	    animLoader.GetAnimInstance(npcId, npcAnimationData, HandleAnimLoaded, null);
	}

    public SpineResourceRequest(CollectionNpcAnimationLoader collectionNpcAnimationLoader, string npcId, CollectionNpcAnimationData npcAnimationData, Transform parent)
    {
        animLoader = collectionNpcAnimationLoader;
        animLoader.GetAnimInstance(npcId, npcAnimationData, HandleAnimLoaded, parent);
    }

    /// <summary>
    /// A null instance counts as a failed load, so Error is set and keepWaiting turns false with
    /// `anim` still null.
    /// </summary>
    private void HandleAnimLoaded(CollectNpcAnimController instance)
    {
        anim = instance;
        if (instance == null)
        {
            Error = "Animation instance failed to load";
        }
    }

    #region CustomYieldInstruction
    public override bool keepWaiting
    {
        get
        {
            // Waiting stops as soon as any one of three things holds: an instance has arrived,
            // SkeletonAnimation is set, or an error message exists.
            return anim == null && SkeletonAnimation == null && string.IsNullOrEmpty(Error);
        }
    }
    #endregion

    public CollectNpcAnimController anim { get; private set; }

    static IEnumerator CreateRuntimeAssetsAndGameObject()
    {
        // Strips the "-unity" and ".skel" parts from the asset name, so "hero.skel-unity" becomes
        // "hero" and the texture looked up is "hero.png".
        var name = skeletonJson.name.Replace("-unity", string.Empty).Replace(".skel", string.Empty);

        var filepath = Application.dataPath;
        filepath = Path.Combine(filepath, "SpineTests");
        filepath = Path.Combine(filepath, "Azrael");
        filepath = Path.Combine(filepath, name + ".png");

        // A missing file is only logged, and loading continues with the same URL.
        if (!File.Exists(filepath))
        {
            Debug.LogError("No file found at " + filepath);
        }

        var url = "file://";
        url += filepath;

        var www = new WWW(url);
        yield return www;

        // The 1x1 size is only a starting point, because LoadImageIntoTexture replaces the
        // texture's size with the loaded image's.
        var compressedTexture = new Texture2D(1, 1, TextureFormat.DXT5, false);
        www.LoadImageIntoTexture(compressedTexture);
        compressedTexture.name = name;

        var loadedArray = new Texture2D[] { compressedTexture };

        var spineShader = Shader.Find("Spine/Skeleton");
        var newSource = new Material(spineShader);
        // The Transparent render queue and the 0.1 cutoff set how the Spine/Skeleton shader sorts
        // and clips the atlas pages built from this material.
        newSource.renderQueue = (int)RenderQueue.Transparent;
        newSource.SetFloat("_Cutoff", 0.1f);
        newSource.mainTexture = Texture2D.blackTexture;


        runtimeAtlasAsset = AtlasAsset.CreateRuntimeInstance(atlasText, loadedArray, newSource, true);
        // The 0.01 argument is the skeleton scale passed to Spine, and the skeleton data depends
        // on the atlas created just above.
        runtimeSkeletonDataAsset = SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, runtimeAtlasAsset, true, 0.01f);
    }

    static IEnumerator Start()
    {
        // Waits for the asset coroutine to finish, because both calls below use
        // runtimeSkeletonDataAsset, which that coroutine assigns.
        yield return CoroutineRunner.Instance.StartCoroutine(CreateRuntimeAssetsAndGameObject());
        runtimeSkeletonDataAsset.GetSkeletonData(false);

        runtimeSkeletonAnimation = SkeletonAnimation.NewSkeletonAnimationGameObject(runtimeSkeletonDataAsset);
    }
}
