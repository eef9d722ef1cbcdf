/*
 * Loads an NPC graphic prefab from Resources, instantiates it and hands the instance to a
 * callback. The work runs as a coroutine on the MonoBehaviour given to the constructor.
 * GetGraphicInstance checks its inputs and starts LoadInstantiatedNpcGraphic. That coroutine loads
 * the prefab at graphicResourcePath and instantiates it, under the parent if one is given. For
 * NPCs that MivilinDatabase marks as MIVILIN, it also loads a texture under UI/Characters/ and
 * sets it as the instance's sprite. Each failure after the callback check calls the callback with
 * null. The GetGraphicInstanceAsync overloads instead return a GraphicResourceRequest built from
 * this loader.
 */
using System;
using System.Collections;
using UnityEngine;
using QuameVio.Lannodex;

public class CollectionNpcGraphicLoader
{
    private const string NPC_UI_RESOURCE_PATH = "UI/Characters/";
	private const string graphicDatabaseResourcePath = "CollectionAnims/CollectionNpcGraphicDatabase";
	private static ResourceRequest loadingGraphicDatabaseRequest;

    private readonly MonoBehaviour coroutineRunner;
	/// <summary>
	/// A null runner is only logged; later GetGraphicInstance calls then answer null through the
	/// callback instead of starting a coroutine.
	/// </summary>
	public CollectionNpcGraphicLoader(MonoBehaviour parentCoroutineRunner)
	{
		if (parentCoroutineRunner == null)
		{
			LogIt.Error(nameof(CollectionNpcGraphicLoader), "null parentCoroutineRunner");
		}
		coroutineRunner = parentCoroutineRunner;
	}

    public void GetGraphicInstance(string npcId, CollectionNpcAnimationData npcAnimationData, Action<CollectNpcGraphicController> loadedCallback, UnityEngine.Transform parent = null)
	{
		if (loadedCallback == null)
		{
			LogIt.Error(nameof(CollectionNpcGraphicLoader), "null loadedCallback");
			return;
		}

		if (coroutineRunner == null)
		{
			LogIt.Error(nameof(CollectionNpcGraphicLoader), "null coroutineRunner");
			loadedCallback(null);
			return;
		}

		if (string.IsNullOrEmpty(npcId))
		{
			LogIt.Error(nameof(CollectionNpcGraphicLoader), "null or empty npcId");
			loadedCallback(null);
			return;
		}

		// The result arrives on a later frame through the coroutine, not before this method
		// returns.
		coroutineRunner.StartCoroutine(LoadInstantiatedNpcGraphic(npcId, npcAnimationData, loadedCallback, parent));
	}

	public GraphicResourceRequest GetGraphicInstanceAsync(string npcId, CollectionNpcAnimationData npcAnimationData)
	{
		return new GraphicResourceRequest(this, npcId, npcAnimationData);
	}

	public GraphicResourceRequest GetGraphicInstanceAsync(string npcId, CollectionNpcAnimationData npcAnimationData, UnityEngine.Transform parent)
	{
		return new GraphicResourceRequest(this, npcId, npcAnimationData, parent);
	}

    private IEnumerator LoadInstantiatedNpcGraphic(string npcId, CollectionNpcAnimationData npcAnimationData, Action<CollectNpcGraphicController> loadedCallback, UnityEngine.Transform parent = null)
	{
		if (loadedCallback == null)
		{
			LogIt.Error(nameof(CollectionNpcGraphicLoader), "LoadNpcAnimRoutine got a null loadedCallback");
			yield break;
		}

		if (string.IsNullOrEmpty(npcId))
		{
			LogIt.Error(nameof(CollectionNpcGraphicLoader), "LoadNpcAnimRoutine got a null or empty npcId");
			loadedCallback(null);
			yield break;
		}

		if (string.IsNullOrEmpty(npcAnimationData.graphicResourcePath))
		{
			LogIt.Error(nameof(CollectionNpcGraphicLoader), "Could not find npcAnimData for " + npcId);
			loadedCallback(null);
			yield break;
		}

		string path = npcAnimationData.graphicResourcePath;


		if (string.IsNullOrEmpty(path))
		{
			LogIt.Error(nameof(CollectionNpcGraphicLoader), "null or empty path");
			loadedCallback(null);
			yield break;
		}

		// Yields until the async load finishes; asset is null when the path holds no
		// CollectNpcGraphicController.
		ResourceRequest loadAnimRequest = Resources.LoadAsync<CollectNpcGraphicController>(path);
		yield return loadAnimRequest;

		CollectNpcGraphicController loadedPrefab = loadAnimRequest.asset as CollectNpcGraphicController;
		if (loadedPrefab == null)
		{
			LogIt.Error(nameof(CollectionNpcGraphicLoader), "null loadedPrefab : " + npcId);
			loadedCallback(null);
			yield break;
		}

		CollectNpcGraphicController graphicInstance = null;
		// Without a parent, the instance is created at the scene root.
		if (parent == null)
		{
            graphicInstance = UnityEngine.Object.Instantiate(loadedPrefab);
		}
        else
        {
            graphicInstance = UnityEngine.Object.Instantiate(loadedPrefab, parent);
        }

        if (graphicInstance == null)
		{
            LogIt.Error(nameof(CollectionNpcAnimationLoader), "null animInstance");
			loadedCallback(null);
            yield break;
		}

        // update the sprite
        MivilinData tempMivilinData;
        // Only NPCs found in MivilinDatabase with npcType MIVILIN get a new sprite; all others
        // keep the prefab's sprite.
        if (MivilinDatabase.Instance.TryGetData(npcId, out tempMivilinData))
        {
            if (tempMivilinData.npcType == NpcType.MIVILIN)
            {
                // Every U+0010 character is stripped from mivilinId before it is appended to the
                // UI/Characters/ resource path.
                string tempNpcId = tempMivilinData.mivilinId.Replace('\u0010'.ToString(), string.Empty);
                ResourceRequest textureRequest = Resources.LoadAsync<UnityEngine.Texture2D>(NPC_UI_RESOURCE_PATH + tempNpcId);
                yield return textureRequest;
                UnityEngine.Texture2D tempTexture = (UnityEngine.Texture2D)textureRequest.asset;
                UnityEngine.Sprite tempSprite = null;
                if (tempTexture != null)
                {
                    // The sprite covers the whole texture with its pivot at the centre. A missing
                    // texture leaves the instance's sprite unchanged.
                    tempSprite = UnityEngine.Sprite.Create(tempTexture, new UnityEngine.Rect(0.0f, 0.0f, tempTexture.width, tempTexture.height), new UnityEngine.Vector2(0.5f, 0.5f));
                }

                if (tempSprite != null)
                {
                    graphicInstance.SetSprite(tempSprite);
                }
            }
        }        

		// The loader keeps no reference to the instance, so the callback's receiver owns it and
		// must destroy it.
		loadedCallback(graphicInstance);
		yield break;
	}
}
