/*
 * A coroutine waits on the request while CollectionNpcAnimationLoader loads an NPC animation. The
 * loader's callback stores the controller in anim and clears m_keepWaiting. Unity reads
 * keepWaiting each frame, so the coroutine resumes the frame after the callback.
 */
using UnityEngine;
using QuameVio.Lannodex;

/// <summary>
/// Can be used in coroutines to wait until an NPC animation finished loading.
/// 
/// E.g. yield return request = new AnimationResourceRequest(...)
/// </summary>
public class AnimationResourceRequest : CustomYieldInstruction
{
    private CollectionNpcAnimationLoader m_animationLoader;

    bool m_keepWaiting;

    public AnimationResourceRequest(CollectionNpcAnimationLoader collectionNpcAnimationLoader, string npcId, CollectionNpcAnimationData npcAnimationData)
    {
        m_keepWaiting = true;

        m_animationLoader = collectionNpcAnimationLoader;
        // m_keepWaiting is set before this call, so a callback that runs during the call is not
        // undone afterwards. A null parent leaves placement to the loader.
        m_animationLoader.GetAnimInstance(npcId, npcAnimationData, HandleAnimLoaded, null);
    }

    public AnimationResourceRequest(CollectionNpcAnimationLoader collectionNpcAnimationLoader, string npcId, CollectionNpcAnimationData npcAnimationData, Transform parent)
    {
        m_keepWaiting = true;

        m_animationLoader = collectionNpcAnimationLoader;
        m_animationLoader.GetAnimInstance(npcId, npcAnimationData, HandleAnimLoaded, parent);
    }

    void HandleAnimLoaded(CollectNpcAnimController instance)
    {
        // anim is set before waiting stops, so the resumed coroutine always finds the controller.
        anim = instance;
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
    /// Null until the loader's callback has run.
    /// </summary>
    public CollectNpcAnimController anim { get; private set; }
}
