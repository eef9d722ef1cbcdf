using Trello;
using FullInspector;
using UnityEngine;

/// <summary>
/// # Attach this to any prefab you want to be poolable from the Pool
///
/// See also
/// - BasePool
/// - PoolManager
/// - UnityEditor.PoolSetupEditor
/// - Assets.Resources.Pool.PoolSetup
///
/// </summary>
public class BasePoolable : MonoBehaviour, IPoolable {
    [SerializeField]
    private bool m_shouldPersistInPool;
    public bool shouldPersistInPool { get { return m_shouldPersistInPool; } set { m_shouldPersistInPool = value; } }

    public GameObject prefab { get; set; }

    public virtual void OnSpawn() { }

    public virtual void OnDespawn() { }

    GameObject IPoolable.gameObject { get { return gameObject; } }
}
