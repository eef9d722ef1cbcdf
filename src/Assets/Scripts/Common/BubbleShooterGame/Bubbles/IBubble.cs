/*
 * The contract for a bubble on the board, in the queue or in flight. It covers the events it
 * raises at each stage of its life, each with the bubble itself as argument, and its board, type,
 * colour mask, position and Unity objects. It also covers its pop, drop and lock state, the calls
 * that pop, drop, lock or activate it, and the dictionary it saves to and loads from.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A bubble on the board, in the queue or in flight (implemented by BaseBubble).
    /// </summary>
    public interface IBubble : IGridCell
    {
        event Action<IBubble> PopEvent;
        event Action<IBubble> PopScheduledEvent;
        event Action<IBubble> LockEvent;
        event Action<IBubble> UnlockEvent;
        event Action<IBubble> DropEvent;
        event Action<IBubble> PopEndEvent;
        event Action<IBubble> DropEndEvent;
        event Action<IBubble> ActivateEvent;

        IBoard board { get; set; }
        int bubbleType { get; set; }
        BubbleColorMask bubbleColorMask { get; set; }
        /// <summary>
        /// new hides IGridCell's Position with a VectorHex that has a setter; code holding only an
        /// IGridCell reference reaches the base member.
        /// </summary>
        new VectorHex Position { get; set; }
        int layer { get; }
        bool isAnchor { get; set; }
        GameObject gameObject { get; }
        GameObject bubbleArt { get; }
        Collider2D collider2d { get; }

        bool isPoppable { get; }
        bool isPopped { get; }
        bool isDropped { get; }
        bool isScheduledToPop { get; }
        PopCondition wasPoppedBy { get; set; }
        bool isChainable { get; set; }
        GameObject OverridePopEffectPrefab { get; set; }

        void SchedulePop(float delay = 0f, bool activateUponPop = false);
        void Pop();
        void PopIgnoreDrop();
        void Drop();
        void Activate();
        void AddLock();
        void RemoveLock();
        /// <summary>
        /// Same signatures as ISaveable, but IBubble does not inherit it, so an IBubble reference
        /// is not an ISaveable by itself.
        /// </summary>
        void Load(Dictionary<string, object> saveData);
        Dictionary<string, object> GetSaveData();
    }
}
