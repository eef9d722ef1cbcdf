using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Maps a bubble type id to the prefab of that bubble.
    /// </summary>
    public interface IBubbleDatabase
    {
        GameObject GetBubblePrefab(int bubbleType);
    }
}
