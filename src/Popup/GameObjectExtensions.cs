// Puts a GameObject and its children on one layer (e.g. the popup camera's layer).
using UnityEngine;

public static class GameObjectExtensions
{
    public static void SetLayerForChildren(this GameObject gameObject, int layer, bool includeInactive = false)
    {
        foreach (Transform child in gameObject.GetComponentsInChildren<Transform>(includeInactive))
        {
            child.gameObject.layer = layer;
        }
    }
}
