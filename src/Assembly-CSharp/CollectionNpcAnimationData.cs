/*
 * Serializable settings for a collection NPC's animation: a prefab flag, resource paths, an NPC
 * type number, asset bundle and texture names, a skin and a model scale.
 */
using System;
using UnityEngine;

[Serializable]
public struct CollectionNpcAnimationData
{
    public bool UsePrefab;
    public string animResourcePath;
    public string graphicResourcePath;
    public int animatorNpcType;
    public string AssetBundleName;
    public string AssetBundleTextureName;
    public string SkinName;
    public float modelScale;
}
