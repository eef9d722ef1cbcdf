/*
 * Lets a coroutine wait for an NPC graphic to load. Each constructor asks the loader for an
 * instance and passes HandleAnimLoaded as the callback. keepWaiting stays true until that callback
 * stores the instance in npcGraphicLoader and clears the flag.
 */
using UnityEngine;
using QuameVio.Lannodex;

/// <summary>
/// Can be used in coroutines to wait until an NPC graphic finished loading.
/// 
/// E.g. yield return request = new GraphicResourceRequest(...)
/// </summary>
public class GraphicResourceRequest : CustomYieldInstruction
{
    private CollectionNpcGraphicLoader _graphicLoaderLoader;

    bool m_keepWaiting;

    public GraphicResourceRequest(CollectionNpcGraphicLoader collectionNpcGraphicLoader, string npcId, CollectionNpcAnimationData npcAnimationData)
    {
        m_keepWaiting = true;

        _graphicLoaderLoader = collectionNpcGraphicLoader;
        // If the loader invokes the callback synchronously, the request is already finished before
        // the first yield. The other constructor differs only by passing a parent.
        _graphicLoaderLoader.GetGraphicInstance(npcId, npcAnimationData, HandleAnimLoaded, null);
    }

    public GraphicResourceRequest(CollectionNpcGraphicLoader collectionNpcGraphicLoader, string npcId, CollectionNpcAnimationData npcAnimationData, Transform parent)
    {
        m_keepWaiting = true;

        _graphicLoaderLoader = collectionNpcGraphicLoader;
        _graphicLoaderLoader.GetGraphicInstance(npcId, npcAnimationData, HandleAnimLoaded, parent);
    }

    void HandleAnimLoaded(CollectNpcGraphicController instance)
    {
        npcGraphicLoader = instance;
        m_keepWaiting = false;
    }

    public override bool keepWaiting
    {
        get
        {
            return m_keepWaiting;
        }
    }

    /// <summary>
    /// Stays null until HandleAnimLoaded runs, so read it only after the yield returns.
    /// </summary>
    public CollectNpcGraphicController npcGraphicLoader { get; private set; }
}
