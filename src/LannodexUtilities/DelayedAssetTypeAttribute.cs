// Marks a DelayedAsset field with the type of asset it may reference (the Editor offers only that type).
using System;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    [AttributeUsage(AttributeTargets.Field)]
    public class DelayedAssetTypeAttribute : PropertyAttribute
    {
        public readonly Type assetType;

        public DelayedAssetTypeAttribute(Type assetType)
        {
            this.assetType = assetType;
        }
    }
}
