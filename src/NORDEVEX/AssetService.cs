using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace NORDEVEX
{
    /// <summary>
    /// Loads the addressable assets that the game needs at once later: the enemy prefabs
    /// (addressed by the enemy id's name) and the boss controller prefabs, kept as inactive
    /// templates, and a character's modification data.
    /// </summary>
    public class AssetService
    {
        /// <summary>
        /// A loaded character modification: a prefab whose renderers carry the materials to put on
        /// the renderers of the same name in a character.
        /// </summary>
        public class ModificationData
        {
            private readonly GameObject _source;

            public ModificationData(GameObject source)
            {
                _source = source;
            }

            /// <summary>
            /// Copies the materials of each source renderer onto every renderer of the same name
            /// under target, then releases the loaded source. Does nothing when nothing was loaded.
            /// </summary>
            public void ApplyModification(Transform target)
            {
                if (_source == null || target == null)
                {
                    return;
                }
                var targetRenderers = target.GetComponentsInChildren<Renderer>(true);
                foreach (var sourceRenderer in _source.GetComponentsInChildren<Renderer>(true))
                {
                    foreach (var targetRenderer in targetRenderers)
                    {
                        if (targetRenderer.name == sourceRenderer.name)
                        {
                            targetRenderer.sharedMaterials = sourceRenderer.sharedMaterials;
                        }
                    }
                }
                Addressables.ReleaseInstance(_source);
            }
        }

        private readonly Dictionary<EnemyID, GameObject> _enemyPrefabs = new Dictionary<EnemyID, GameObject>();
        private readonly HashSet<EnemyID> _pendingEnemyPrefabs = new HashSet<EnemyID>();
        private readonly Dictionary<EnemyID, GameObject> _bossControllerPrefabs = new Dictionary<EnemyID, GameObject>();
        private readonly Dictionary<EnemyID, AssetReference> _pendingBossAssets = new Dictionary<EnemyID, AssetReference>();
        private GameObject _holder;

        /// <summary>
        /// Inactive parent of the loaded templates, so their components do not wake up.
        /// </summary>
        private Transform Holder
        {
            get
            {
                if (_holder == null)
                {
                    _holder = new GameObject("AssetService");
                    _holder.SetActive(false);
                }
                return _holder.transform;
            }
        }

        /// <summary>
        /// Queues the prefab of every target enemy of the manifest, and the controller prefab of
        /// every boss among them; StartLoading loads them.
        /// </summary>
        public void LoadEnemyAssets(EnemyManifest enemyManifest, HashSet<EnemyID> targets)
        {
            foreach (var enemyID in targets)
            {
                var data = enemyManifest.GetData(enemyID);
                if (data == null)
                {
                    continue;
                }
                if (!_enemyPrefabs.ContainsKey(enemyID))
                {
                    _pendingEnemyPrefabs.Add(enemyID);
                }
                if (!data.isBoss || data.controllerObjectRef == null || !data.controllerObjectRef.RuntimeKeyIsValid())
                {
                    continue;
                }
                if (!_bossControllerPrefabs.ContainsKey(enemyID))
                {
                    _pendingBossAssets[enemyID] = data.controllerObjectRef;
                }
            }
        }

        /// <summary>
        /// Loads everything queued.
        /// </summary>
        public void StartLoading()
        {
            var pendingEnemies = new List<EnemyID>(_pendingEnemyPrefabs);
            _pendingEnemyPrefabs.Clear();
            foreach (var enemyID in pendingEnemies)
            {
                var template = new AssetReference(enemyID.ToString()).InstantiateAsync(Holder).WaitForCompletion();
                if (template != null)
                {
                    _enemyPrefabs[enemyID] = template;
                }
            }
            var pending = new List<KeyValuePair<EnemyID, AssetReference>>(_pendingBossAssets);
            _pendingBossAssets.Clear();
            foreach (var entry in pending)
            {
                LoadBossAsset(entry.Key, entry.Value);
            }
        }

        /// <summary>
        /// Loads a boss controller prefab now, once per boss.
        /// </summary>
        public void LoadBossAsset(EnemyID enemyID, AssetReference assetReference)
        {
            if (_bossControllerPrefabs.TryGetValue(enemyID, out var loaded) && loaded != null)
            {
                return;
            }
            if (assetReference == null || !assetReference.RuntimeKeyIsValid())
            {
                return;
            }
            _pendingBossAssets.Remove(enemyID);
            var template = assetReference.InstantiateAsync(Holder).WaitForCompletion();
            if (template != null)
            {
                _bossControllerPrefabs[enemyID] = template;
            }
        }

        /// <summary>
        /// The loaded prefab of an enemy, to convert or instantiate; null when it was not loaded.
        /// </summary>
        public GameObject GetEnemyPrefab(EnemyID enemyID)
        {
            return _enemyPrefabs.TryGetValue(enemyID, out var prefab) ? prefab : null;
        }

        /// <summary>
        /// The loaded controller prefab of a boss, to instantiate; null when it was not loaded.
        /// </summary>
        public GameObject GetBossControllerPrefab(EnemyID enemyID)
        {
            return _bossControllerPrefabs.TryGetValue(enemyID, out var prefab) ? prefab : null;
        }

        /// <summary>
        /// Loads the character's modification asset now.
        /// </summary>
        public ModificationData LoadModificationData(CharacterData characterData)
        {
            GameObject source = null;
            if (characterData != null && characterData.modificationData != null && characterData.modificationData.RuntimeKeyIsValid())
            {
                source = characterData.modificationData.InstantiateAsync(Holder).WaitForCompletion();
            }
            return new ModificationData(source);
        }

        /// <summary>
        /// Frees every loaded asset.
        /// </summary>
        public void ReleaseResouces()
        {
            foreach (var template in _enemyPrefabs.Values)
            {
                if (template != null)
                {
                    Addressables.ReleaseInstance(template);
                }
            }
            foreach (var template in _bossControllerPrefabs.Values)
            {
                if (template != null)
                {
                    Addressables.ReleaseInstance(template);
                }
            }
            _enemyPrefabs.Clear();
            _pendingEnemyPrefabs.Clear();
            _bossControllerPrefabs.Clear();
            _pendingBossAssets.Clear();
            if (_holder != null)
            {
                Object.Destroy(_holder);
                _holder = null;
            }
        }
    }
}
