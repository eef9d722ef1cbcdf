/*
 * Contract for a bubble shooter level that may have collection goals. It raises an event carrying
 * the before, after and total counts whenever a collected item's count changes.
 */
using System;

using System;
using QuameVio.Core;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Windowing;
using static GameConstants;

public interface ICollectionBubbleShooter
{
    bool isCollectionLevel { get; }
    ItemGoal[] collectionGoals { get; }
    event Action<ItemProgress> CollectionCountUpdated;
}
