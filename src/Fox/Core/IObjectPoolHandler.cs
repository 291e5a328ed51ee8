/*
 * Hands out prefab instances as component T, takes instances back for reuse, and destroys pooled
 * ones by component type.
 */
using UnityEngine;

namespace Fox
{
    public interface IObjectPoolHandler
    {
        T GetInstance<T>(GameObject prefab) where T : Component;

        T GetInstance<T>(GameObject prefab, Transform parent) where T : Component;

        T GetInstance<T>(GameObject prefab, Transform parent, Vector3 position) where T : Component;

        void AddInstanceToPool(PoolableFoxBase instance);

        void DestroyPool<T>() where T : Component;
    }
}
