/*
 * Serializable file paths for an animation's skeleton JSON, atlas, common texture, HD texture and
 * animator.
 */
using System;
using UnityEngine;

[Serializable]
public struct DefaultAnimationData
{
    public string SkeletonJsonFilepath;
    public string AtlasFilepath;
    public string CommonTextureFilePath;
    public string CommonHDTextureFilePath;
    public string AnimatorFilePath;
}
