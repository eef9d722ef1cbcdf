/*
 * Generic item counter keyed by item type and serialized by Json.NET through the private items
 * dictionary, with the callback excluded. A missing key reads as zero, and Remove drops a key once
 * its count reaches zero or below.
 */
using AssetBundles;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.ExampleProject {
    public class Inventory<T> {

        [JsonProperty] private Dictionary<T, int> items;
        [JsonIgnore] public Action onInventoryUpdated;
        public Inventory() {
            items = new Dictionary<T, int>();
        }

        /// <summary>
        /// Missing keys start at 0, so Add(x, 2) on an empty inventory stores 2 and then fires
        /// onInventoryUpdated.
        /// </summary>
        public void Add(T itemType, int quantity = 1) {
            if (!items.ContainsKey(itemType)) {
                items.Add(itemType, 0);
            }

            items[itemType] += quantity;

            if(onInventoryUpdated != null)
                onInventoryUpdated();
        }

        public void Remove(T itemType, int quantity = 1) {
            if (items.ContainsKey(itemType)) {
                items[itemType] -= quantity;

                if (items[itemType] <= 0) {
                    items.Remove(itemType);
                }

                if(onInventoryUpdated != null)
                    onInventoryUpdated();
            }

        }

        /// <summary>
        /// Unlike Add and Remove, this deletion raises no onInventoryUpdated, and Clear behaves the
        /// same way.
        /// </summary>
        public void RemoveAll(T itemType) {
            if (items.ContainsKey(itemType)) {
                items.Remove(itemType);
            }
        }

        public int GetQuantity(T itemType) {
            if (items.ContainsKey(itemType)) {
                return items[itemType];
            }

            return 0;
        }

        public void Clear() {
            // Iterates over a copy because RemoveAll edits the dictionary, which cannot change
            // while it is being enumerated.
            foreach (var kvp in new List<KeyValuePair<T, int>>(items)) {
                RemoveAll(kvp.Key);
            }
        }
    }

}
