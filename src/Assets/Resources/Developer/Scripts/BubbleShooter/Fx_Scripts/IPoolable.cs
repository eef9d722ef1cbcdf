using UnityEngine;

/// <summary>
/// An object the PoolManager can hand out and take back.
/// </summary>
public interface IPoolable
{
    GameObject gameObject { get; }
    GameObject prefab { get; set; }
    bool shouldPersistInPool { get; }

    void OnSpawn();
    void OnDespawn();
}
