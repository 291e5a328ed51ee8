/*
 * Remembers the prefab behind every instance it creates. Returned instances go onto a per-prefab
 * stack, and the next request for that prefab takes the most recently returned one before falling
 * back to Instantiate. Instances are parked through PoolNow and reactivated through
 * ResumePooledObject, so subclasses of PoolableFoxBase can hook both steps.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fox
{
    /// <summary>
    /// Scene component that hands out instances of prefabs and keeps returned ones, inactive under
    /// its own transform, for the next request of the same prefab.
    /// </summary>
    public class ObjectPoolHandler : FoxBase, IObjectPoolHandler
    {
        /// <summary>
        /// Maps each instance it created to its prefab, so AddInstanceToPool can find the right
        /// pool; entries stay while an instance is in use.
        /// </summary>
        private readonly Dictionary<GameObject, GameObject> _prefabOfInstance = new Dictionary<GameObject, GameObject>();
        /// <summary>
        /// Inactive instances for each prefab, used as a stack.
        /// </summary>
        private readonly Dictionary<GameObject, List<PoolableFoxBase>> _pools = new Dictionary<GameObject, List<PoolableFoxBase>>();

        public T GetInstance<T>(GameObject prefab) where T : Component
        {
            return GetInstance<T>(prefab, null);
        }

        public T GetInstance<T>(GameObject prefab, Transform parent) where T : Component
        {
            var pooled = TakeFromPool(prefab);
            if (pooled == null)
            {
                var instance = Instantiate(prefab, parent);
                _prefabOfInstance[instance] = prefab;
                // Null when the prefab has no T.
                return instance.GetComponent<T>();
            }

            // worldPositionStays false keeps the local transform it had under the pool root.
            pooled.transform.SetParent(parent, false);
            pooled.ResumePooledObject();
            return pooled.GetComponent<T>();
        }

        public T GetInstance<T>(GameObject prefab, Transform parent, Vector3 position) where T : Component
        {
            var instance = GetInstance<T>(prefab, parent);
            instance.transform.position = position;
            return instance;
        }

        /// <summary>
        /// An instance that did not come from this pool is destroyed instead.
        /// </summary>
        public void AddInstanceToPool(PoolableFoxBase instance)
        {
            if (instance == null)
            {
                return;
            }
            // An object made with a plain Instantiate has no entry here and is destroyed.
            if (!_prefabOfInstance.TryGetValue(instance.gameObject, out var prefab))
            {
                Destroy(instance.gameObject);
                return;
            }
            if (!_pools.TryGetValue(prefab, out var pool))
            {
                pool = new List<PoolableFoxBase>();
                _pools[prefab] = pool;
            }
            // Returning the same instance twice does not add it twice.
            if (!pool.Contains(instance))
            {
                instance.PoolNow(transform);
                pool.Add(instance);
            }
        }

        /// <summary>
        /// Destroys the pooled (inactive) instances that carry a T.
        /// </summary>
        public void DestroyPool<T>() where T : Component
        {
            foreach (var pool in _pools.Values)
            {
                // Iterates over a copy, since the loop removes items from the pool.
                foreach (var instance in pool.Where(p => p != null && p.GetComponent<T>() != null).ToList())
                {
                    pool.Remove(instance);
                    _prefabOfInstance.Remove(instance.gameObject);
                    Destroy(instance.gameObject);
                }
            }
        }

        private PoolableFoxBase TakeFromPool(GameObject prefab)
        {
            if (!_pools.TryGetValue(prefab, out var pool))
            {
                return null;
            }
            // Drops entries whose objects were destroyed elsewhere; Unity compares them equal to
            // null.
            pool.RemoveAll(p => p == null);
            if (pool.Count == 0)
            {
                return null;
            }
            // Last in, first out.
            var pooled = pool[pool.Count - 1];
            pool.RemoveAt(pool.Count - 1);
            return pooled;
        }
    }
}
