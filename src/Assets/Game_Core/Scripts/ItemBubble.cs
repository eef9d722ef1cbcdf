using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Bubble type 2: holds a mission item (bubbleData key "item"). It has no colour, so it never matches; the
    /// player collects the item when the bubble is popped (bombs, zaps...) or dropped.
    /// </summary>
    public class ItemBubble : BaseBubble
    {
        private const string itemKey = "item";

        [SerializeField]
        private GameObject m_bubbleArtPrefab;

        public string item { get; set; }

        public static string GetItemId(Dictionary<string, object> bubbleData)
        {
            if (bubbleData == null)
            {
                LogIt.Error("ItemBubble", "GetItemId got a null bubbleData");
                return null;
            }

            object loadedItem;
            if (bubbleData.TryGetValue(itemKey, out loadedItem))
            {
                return loadedItem as string;
            }
            return null;
        }

        public override void OnSpawn()
        {
            SetArt(m_bubbleArtPrefab, artPlacement);
            base.OnSpawn();
        }

        public override Dictionary<string, object> GetSaveData()
        {
            Dictionary<string, object> saveData = base.GetSaveData();
            saveData[itemKey] = item;
            return saveData;
        }

        public override void Load(Dictionary<string, object> saveData)
        {
            base.Load(saveData);
            item = GetItemId(saveData);
        }
    }
}
