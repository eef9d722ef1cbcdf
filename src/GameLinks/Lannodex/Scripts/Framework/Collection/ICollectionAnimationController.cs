// The NPC shown by MivilinUnlockPopup: an animated character (CollectNpcAnimController) or a plain graphic (CollectNpcGraphicController).
using UnityEngine;

namespace QuameVio.Lannodex
{
    public interface ICollectionAnimationController
    {
        Transform transform { get; }
    }
}
