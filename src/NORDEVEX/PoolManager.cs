using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The pool of one prefab's instances. GetPool hands out the pool for a prefab; RetrieveObject
    /// reuses a released instance (or makes one) and shows it; Release hides an instance and gives
    /// it back to its pool, or destroys an object no pool made.
    /// </summary>
    public class PoolManager
    {
        private static readonly Dictionary<GameObject, PoolManager> Pools = new Dictionary<GameObject, PoolManager>();
        private static readonly Dictionary<GameObject, PoolManager> Owners = new Dictionary<GameObject, PoolManager>();

        private readonly GameObject _prefab;
        private readonly Stack<GameObject> _free = new Stack<GameObject>();

        private PoolManager(GameObject prefab)
        {
            _prefab = prefab;
        }

        public static PoolManager GetPool(GameObject prefab)
        {
            if (!Pools.TryGetValue(prefab, out var pool))
            {
                pool = new PoolManager(prefab);
                Pools[prefab] = pool;
            }

            return pool;
        }

        /// <summary>An active instance at the given pose, under parent when one is given.</summary>
        public GameObject RetrieveObject(Vector3 position, Quaternion rotation, Transform parent = null)
        {
            GameObject instance = null;
            while (_free.Count > 0 && instance == null)
            {
                instance = _free.Pop();
            }

            if (instance == null)
            {
                instance = Object.Instantiate(_prefab, position, rotation, parent);
                Owners[instance] = this;
            }
            else
            {
                instance.transform.SetParent(parent, false);
                instance.transform.position = position;
                instance.transform.rotation = rotation;
            }

            instance.SetActive(true);
            return instance;
        }

        public static void Release(GameObject instance)
        {
            if (instance == null)
            {
                return;
            }

            if (Owners.TryGetValue(instance, out var pool))
            {
                instance.SetActive(false);
                if (!pool._free.Contains(instance))
                {
                    pool._free.Push(instance);
                }
            }
            else
            {
                Object.Destroy(instance);
            }
        }
    }
}
