// Stand-in for UnityEngine.AddressableAssets.Addressables: instantiates the assets that the start registered under their key, at once, and releases the instances.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly HashSet<GameObject> _instances = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);

        static Addressables()
        {
            EngineLoop.Resetting += _instances.Clear;
        }

        /// <summary>Destroys an object that Addressables instantiated; false for any other object.</summary>
        public static bool ReleaseInstance(GameObject instance)
        {
            if (ReferenceEquals(instance, null) || !_instances.Remove(instance))
            {
                return false;
            }
            Object.Destroy(instance);
            return true;
        }

        /// <summary>Instantiates the prefab registered under <paramref name="key"/>; the result is null when there is none.</summary>
        internal static AsyncOperationHandle<GameObject> Instantiate(string key, Func<GameObject, GameObject> instantiate)
        {
            if (!EngineLoop.TryGetAsset(key, out var asset) || !(asset is GameObject prefab))
            {
                Debug.LogError($"InvalidKeyException: No Location found for Key={key}");
                return new AsyncOperationHandle<GameObject>(null);
            }
            var instance = instantiate(prefab);
            _instances.Add(instance);
            return new AsyncOperationHandle<GameObject>(instance);
        }
    }
}
