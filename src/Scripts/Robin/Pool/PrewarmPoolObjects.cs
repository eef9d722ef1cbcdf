/*
 * On Awake, takes count instances of each listed prefab from the pool manager and then returns
 * them all, so the pool holds them before they are first needed.
 */
using System.Collections.Generic;
using UnityEngine;
using QuameVio.BubbleShooter;

public class PrewarmPoolObjects : MonoBehaviour {
    public PrefabCountPair[] prewarmedPrefabs;

    [System.Serializable]
    public class PrefabCountPair {
        public GameObject prefab;
        public int count;
    }

    void Awake() {
        foreach (var pair in prewarmedPrefabs) {
            // Every instance is taken before any is returned, so no request can be served by an
            // object that was just returned.
            List<GameObject> instances = new List<GameObject>();
            for (int i = 0; i < pair.count; ++i) {
                instances.Add(PoolManager.GetInstance(pair.prefab));
            }

            foreach (var instance in instances) {
                PoolManager.PoolObject(instance);
            }
        }
    }
}
