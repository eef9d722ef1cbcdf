/*
 * PlayMaker action that switches the collection background to the player's saved current location,
 * either over several frames behind a fade to black or within one call. Both paths disable HUD
 * scrolling, unload asset bundles and unused assets, cache skeleton data, swap the background,
 * then re-enable scrolling and finish.
 */
using System.Collections;
using HutongGames.PlayMaker;
using QuameVio.Lannodex;
using UnityEngine;

public class ChangeCollectionLocationBackgroundAction : CollectionAction
{
	public bool isInstant;

	/// <summary>
	/// Set after the first faded change so later faded changes skip re-caching skeleton data; the
	/// instant path caches on every call and ignores this flag.
	/// </summary>
	private bool isSkeletonDataCached;

	public override void OnEnter()
	{
		if (!isInstant)
		{
			StartCoroutine(BackgroundChangeRoutine());
		}
		else
		{
			BackgroundChange();
		}
	}

	private IEnumerator BackgroundChangeRoutine()
	{
		hud.ModifyScrollInput(isEnabled: false);
		yield return StartCoroutine(CollectionViewModel.FadeToBlackRoutine());
		AssetBundleSystem.Instance.UnloadAllLoadedBundles();
		Caching.CleanCache();
		Resources.UnloadUnusedAssets();
		string collectionLocationId = saveService.playerData.CurrentCollectionLocationId;
		if (!isSkeletonDataCached)
		{
			yield return StartCoroutine(collectionController.CacheSkeletonDataRoutine());
			isSkeletonDataCached = true;
		}
		yield return StartCoroutine(CollectionViewModel.ChangeBackgroundRoutine(collectionLocationId));
		yield return StartCoroutine(CollectionViewModel.FadeFromBlackRoutine());
		yield return null;
		hud.ModifyScrollInput(isEnabled: true);
		Finish();
	}

	private void BackgroundChange()
	{
		hud.ModifyScrollInput(isEnabled: false);
		AssetBundleSystem.Instance.UnloadAllLoadedBundles();
		Caching.CleanCache();
		Resources.UnloadUnusedAssets();
		string collectionLocationId = saveService.playerData.CurrentCollectionLocationId;
		collectionController.CacheSkeletonData();
		CollectionViewModel.ChangeBackground(collectionLocationId);
		hud.ModifyScrollInput(isEnabled: true);
		Finish();
	}
}
