/*
 * Reuses GameObjects made from prefabs instead of destroying and recreating them. A lazily
 * created, scene-persistent PoolManager keeps static dictionaries keyed by prefab: a list of idle
 * IPoolable components, a container Transform that parents them under the manager, and a
 * PoolConfig saying whether that pool survives a scene unload. GetInstance takes an idle object or
 * instantiates a new one and records its prefab. PoolObject deactivates the object and files it
 * back under that prefab. Every scene unload calls CleanUpPool, which drops the pools that don't
 * persist and the scene-level parent of objects handed out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Per-prefab setting that CleanUpPool reads to decide whether that prefab's pool is kept when
    /// a scene unloads.
    /// </summary>
    public class PoolConfig
    {
        public bool shouldPersistInPool;
    }

    public class PoolManager : MonoBehaviour
    {
        #region private

        private static PoolManager s_instance;
        /// <summary>
        /// All three dictionaries use the prefab as key and PoolObject fills them together, so
        /// CleanUpPool can index one with the keys of another.
        /// </summary>
        private static Dictionary<GameObject, Transform> s_prefabContainerDictionary;
        private static Dictionary<GameObject, List<IPoolable>> s_prefabPoolDictionary;
        private static Dictionary<GameObject, PoolConfig> s_prefabPoolConfigDictionary;

        /// <summary>
        /// Scene-level parent for objects taken out of a pool; it is not marked DontDestroyOnLoad,
        /// so those objects belong to the scene rather than to the persistent manager.
        /// </summary>
        private GameObject m_cachedScenePooledObjectParent;
        #endregion

        #region properties

        /// <summary>
        /// AddComponent runs Awake at once, and Awake assigns s_instance, so the getter returns the
        /// new manager on the same call.
        /// </summary>
        private static PoolManager instance
        {
            get
            {
                if (s_instance == null)
                {
                    CreateInstance();
                }

                return s_instance;
            }
        }

        /// <summary>
        /// These getters build empty dictionaries on demand, so after OnDestroy or a full
        /// CleanUpPool sets the fields to null, the next access starts with fresh, empty pools.
        /// </summary>
        private static Dictionary<GameObject, Transform> prefabContainerDictionary
        {
            get
            {
                if (s_prefabContainerDictionary == null)
                {
                    s_prefabContainerDictionary = new Dictionary<GameObject, Transform>();
                }

                return s_prefabContainerDictionary;
            }
        }

        private static Dictionary<GameObject, List<IPoolable>> prefabPoolDictionary
        {
            get
            {
                if (s_prefabPoolDictionary == null)
                {
                    s_prefabPoolDictionary = new Dictionary<GameObject, List<IPoolable>>();
                }

                return s_prefabPoolDictionary;
            }
        }

        private static Dictionary<GameObject, PoolConfig> prefabPoolConfigDictionary
        {
            get
            {
                if (s_prefabPoolConfigDictionary == null)
                {
                    s_prefabPoolConfigDictionary = new Dictionary<GameObject, PoolConfig>();
                }

                return s_prefabPoolConfigDictionary;
            }
        }
        #endregion
        #region unity methods

        private void Awake()
        {
            // A second manager removes only its own component and leaves the existing one as the
            // single instance.
            if (s_instance != null)
            {
                Destroy(this);
                return;
            }

            s_instance = this;

            SceneManager.sceneUnloaded += HandleSceneUnloadedEvent;

            // Keeping the manager across scene loads also keeps the pool containers parented under
            // it alive.
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            if (s_instance == this)
            {
                s_instance = null;
                s_prefabContainerDictionary = null;
                s_prefabPoolDictionary = null;
                s_prefabPoolConfigDictionary = null;
            }

            SceneManager.sceneUnloaded -= HandleSceneUnloadedEvent;
        }
        #endregion

        #region event handlers

        private void HandleSceneUnloadedEvent(Scene scene)
        {
            // Scene unloads use the default argument, so pools marked to persist survive them.
            CleanUpPool();
        }
        #endregion

        #region private methods

        private static void CreateInstance()
        {
            var gameObject = new GameObject("PoolManager");
            gameObject.AddComponent<PoolManager>();
        }
        #endregion

        #region public methods
        /// <summary>
        /// Preload objects to the pool.
        /// Useful for when you know in anticipation that you are going to need a bunch of objects very soon.
        /// </summary>
        /// <param name="prefab"></param>
        /// <param name="quantity"></param>
        public static void PreloadObjects(GameObject prefab, int quantity)
        {
            // Every instance is fetched before any is pooled again. If the loops were merged, each
            // GetInstance would hand back the object just pooled and only one instance would ever
            // exist.
            var preloadArray = new GameObject[quantity];

            for (var i = 0; i < quantity; i++)
            {
                preloadArray[i] = GetInstance(prefab);
            }

            // The pool ends with the larger of its old size and quantity. For example, 2 idle
            // objects and quantity 5 give 2 reused and 3 new ones, then 5 idle objects.
            for (var i = 0; i < quantity; i++)
            {
                PoolObject(preloadArray[i]);
            }
        }

        public static GameObject GetInstance(GameObject prefab)
        {
            if (prefab == null)
            {
                Debug.LogError("The prefab is null. Can't fetch the instance.");
                return null;
            }

			IPoolable poolable = null;

            if (prefabPoolDictionary.ContainsKey(prefab))
            {
                var pooledObjects = prefabPoolDictionary[prefab];
				if (pooledObjects.Count > 0)
				{
					// The oldest idle entry is taken first, and RemoveAt(0) shifts the rest of the
					// list down.
					poolable = pooledObjects[0];
					pooledObjects.RemoveAt(0);

					// Simple unparenting
					if (s_instance.m_cachedScenePooledObjectParent == null && instance.m_cachedScenePooledObjectParent == null)
					{
						// The parent is created on first need, and again after CleanUpPool has
						// destroyed it.
						s_instance.m_cachedScenePooledObjectParent = new GameObject("UnparentedPooledObjects");
					}

	                // Moving the object out of its pool container keeps it from being destroyed
	                // along with that container when the pool is cleaned up.
	                poolable.gameObject.transform.SetParent(s_instance.m_cachedScenePooledObjectParent.transform);
				}
            }

            if (poolable == null)
            {
                GameObject newInstance = Instantiate(prefab);

				if (newInstance == null)
				{
					LogIt.Error("PoolManager", "Error instantiating prefab");
					return null;
				}

                // For example, a clone named Bubble(Clone) becomes Bubble(Poolable).
                newInstance.name = newInstance.name.Replace("(Clone)", "(Poolable)");

                poolable = newInstance.GetComponent<IPoolable>();

                if (poolable == null)
                {
                    Debug.LogError("The gameObject you are trying to instantiate must have an IPoolable component attached to it.");
                    return null;
                }

                // Storing the source prefab lets PoolObject find the matching pool later.
                poolable.prefab = prefab;
            }

            // Reused and newly created objects both pass through here, so each one is activated
            // and receives OnSpawn.
            poolable.gameObject.SetActive(true);

            poolable.OnSpawn();
            return poolable.gameObject;
        }
        public static void PoolObject(IPoolable poolable)
        {
            // Deactivation and OnDespawn happen before the prefab check, so an object that is then
            // destroyed still gets its despawn callback.
            poolable.gameObject.SetActive(false);
            poolable.OnDespawn();

            if (poolable.prefab == null)
            {
                LogIt.Error(poolable, "gameObject.name - Prefab is null.");
                Destroy(poolable.gameObject);
                return;
            }

            var prefab = poolable.prefab;

            // Standard pool

            if (!prefabPoolDictionary.ContainsKey(prefab))
            {
                prefabPoolDictionary.Add(prefab, new List<IPoolable>());
            }

            PoolConfig poolConfig;
            if (!prefabPoolConfigDictionary.ContainsKey(prefab))
            {
                poolConfig = new PoolConfig();
                poolConfig.shouldPersistInPool = poolable.shouldPersistInPool;
                prefabPoolConfigDictionary.Add(prefab, poolConfig);
            }
            else
            {
                var config = prefabPoolConfigDictionary[prefab];
                // The config follows whichever object was pooled last for this prefab, so
                // differing shouldPersistInPool values overwrite each other.
                config.shouldPersistInPool = poolable.shouldPersistInPool;
            }

            prefabPoolDictionary[prefab].Add(poolable);

            Transform container = null;

            if (prefabContainerDictionary.ContainsKey(prefab))
            {
                container = prefabContainerDictionary[prefab];
            }
            else
            {
                // Containers are named after the prefab and parented under the persistent manager,
                // which carries idle objects across scene loads.
                container = new GameObject(prefab.name).transform;
                container.parent = instance.transform;
                prefabContainerDictionary.Add(prefab, container);
            }

            poolable.gameObject.transform.SetParent(container);
		
			// Ensure that sprites have an alpha value of 1 when added to the pool
			var spriteRenderers = poolable.gameObject.GetComponentsInChildren<SpriteRenderer>();
			if (spriteRenderers.Length > 0)
			{
				for(int i = 0; i < spriteRenderers.Length; i++)
				{
					var c = spriteRenderers[i].color;
					c.a = 1.0f;
					spriteRenderers[i].color = c;
				}
			}
        }

        public static void PoolObject(GameObject gameObjectPoolable)
        {
            var poolable = gameObjectPoolable.GetComponent<IPoolable>();

            if (poolable == null)
            {
                Debug.LogError("The gameObject you are trying to pool must have an IPoolable component attached to it.");
                return;
            }

            PoolObject(poolable);
        }

        /// <summary>
        /// Only prefabs that have a PoolConfig are visited. PoolObject always adds the config and
        /// the container for a prefab together, so the container lookup finds an entry.
        /// </summary>
        public static void CleanUpPool(bool cleanUpPersistingObjects = false)
        {
            if (s_instance.m_cachedScenePooledObjectParent != null)
            {
                Destroy(s_instance.m_cachedScenePooledObjectParent);
                s_instance.m_cachedScenePooledObjectParent = null;
            }

            if (!cleanUpPersistingObjects)
            {
                // The keys are copied into a list because removing from the dictionary while
                // enumerating its Keys would throw.
                var list = new List<GameObject>(prefabPoolConfigDictionary.Keys);
                foreach (var key in list)
                {
                    var config = prefabPoolConfigDictionary[key];
                    if (!config.shouldPersistInPool)
                    {
                        var container = prefabContainerDictionary[key];
                        // Destroying the container also destroys every idle object parented under
                        // it.
                        Destroy(container.gameObject);

                        prefabContainerDictionary.Remove(key);
                        prefabPoolConfigDictionary.Remove(key);
                        prefabPoolDictionary.Remove(key);
                    }
                }
            }
            else
            {
                foreach (var container in prefabContainerDictionary.Values)
                {
                    Destroy(container.gameObject);
                }

                // With the fields null, the getters create empty dictionaries on their next use.
                s_prefabContainerDictionary = null;
                s_prefabPoolDictionary = null;
                s_prefabPoolConfigDictionary = null;
            }
        }
        #endregion
    }
}
