// Stand-in for UnityEngine.AddressableAssets.AssetReference: a serialized key of an addressable asset, which the start registers the asset under.
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReference
    {
        [SerializeField] private string m_AssetGUID = "";

        public AssetReference()
        {
        }

        /// <summary>A reference to the asset registered under <paramref name="guid"/>.</summary>
        public AssetReference(string guid)
        {
            m_AssetGUID = guid ?? "";
        }

        public bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(m_AssetGUID);

        public AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool worldPositionStays = false)
            => Addressables.Instantiate(m_AssetGUID, prefab => Object.Instantiate(prefab, parent, worldPositionStays));

        public AsyncOperationHandle<GameObject> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null)
            => Addressables.Instantiate(m_AssetGUID, prefab => Object.Instantiate(prefab, position, rotation, parent));
    }
}
