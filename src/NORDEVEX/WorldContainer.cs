using System;
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;
using Object = UnityEngine.Object;

namespace NORDEVEX
{
    /// <summary>
    /// The game's hold on the entity world: converts every enemy of the manifest into an entity
    /// prefab (with its animation registered on the AnimatorSystem), switches the game's systems on
    /// and off, and cleans the run's entities. The TaskMasterSystem stays on, so work queued on it
    /// runs even while the other systems are off.
    /// </summary>
    public class WorldContainer : IDisposable
    {
        private readonly EnemyManifest _enemyManifest;
        private readonly AssetService _assetService;
        private BlobAssetStore _blobAssetStore;
        private World _world;

        public event Action eventEcsWorldCreated;

        public WorldContainer(GameConfig gameConfig, EnemyManifest enemyManifest, AssetService assetService)
        {
            _enemyManifest = enemyManifest;
            _assetService = assetService;
        }

        public bool IsECSWorldInitialized { get; private set; }

        /// <summary>True while the game's systems run.</summary>
        public bool EnableSystem { get; private set; } = true;

        public Dictionary<EnemyID, EnemyData> enemiesDataDict { get; } = new Dictionary<EnemyID, EnemyData>();

        /// <summary>The converted entity prefab of each enemy, instantiated to spawn one.</summary>
        public Dictionary<EnemyID, Entity> enemiesEntityDict { get; } = new Dictionary<EnemyID, Entity>();

        public void InitWorld()
        {
            _world = World.DefaultGameObjectInjectionWorld;
            _blobAssetStore = new BlobAssetStore();
            var settings = GameObjectConversionSettings.FromWorld(_world, _blobAssetStore);
            var animatorSystem = _world.GetOrCreateSystem<AnimatorSystem>();

            foreach (var enemyData in _enemyManifest.list)
            {
                if (enemyData == null)
                {
                    continue;
                }

                enemiesDataDict[enemyData.enemyID] = enemyData;
                if (enemyData.animationData != null)
                {
                    animatorSystem.SetAnimationData(enemyData.enemyID, enemyData.animationData);
                }

                var prefab = _assetService.GetEnemyPrefab(enemyData.enemyID);
                if (prefab != null)
                {
                    enemiesEntityDict[enemyData.enemyID] = GameObjectConversionUtility.ConvertGameObjectHierarchy(prefab, settings);
                    continue;
                }

                // Without a loaded prefab the enemy still gets an entity prefab, with no art.
                Debug.LogWarning($"WorldContainer: no prefab loaded for {enemyData.enemyID}, converting a blank one");
                var blank = new GameObject(enemyData.enemyID.ToString());
                enemiesEntityDict[enemyData.enemyID] = GameObjectConversionUtility.ConvertGameObjectHierarchy(blank, settings);
                Object.Destroy(blank);
            }

            IsECSWorldInitialized = true;
            Debug.Log("ECS world created");
            eventEcsWorldCreated?.Invoke();
        }

        public void EnableSystems()
        {
            SetSystemsEnabled(true);
        }

        public void DisableSystems()
        {
            SetSystemsEnabled(false);
        }

        private void SetSystemsEnabled(bool enabled)
        {
            EnableSystem = enabled;
            var world = _world ?? World.DefaultGameObjectInjectionWorld;
            foreach (var system in world.Systems)
            {
                if (!(system is TaskMasterSystem))
                {
                    system.Enabled = enabled;
                }
            }
        }

        /// <summary>
        /// Cleans the run's entities (converted prefabs stay). Nothing runs in the background of
        /// the world, so the clean is played back at once: what the next run spawns right after
        /// this call is not touched.
        /// </summary>
        public void QueueCleanEntities()
        {
            var world = _world ?? World.DefaultGameObjectInjectionWorld;
            if (world.IsCreated)
            {
                world.GetOrCreateSystem<UCCleanSystem>().CleanAllEntities();
            }
        }

        /// <summary>Destroys the run's entities and the converted enemy prefabs now, and forgets the enemies.</summary>
        public void Dispose()
        {
            if (_world != null && _world.IsCreated)
            {
                _world.GetOrCreateSystem<UCCleanSystem>().CleanAllEntities();
                var entityManager = _world.EntityManager;
                foreach (var entity in enemiesEntityDict.Values)
                {
                    entityManager.DestroyEntity(entity);
                }

                SetSystemsEnabled(true);
            }

            _blobAssetStore?.Dispose();
            _blobAssetStore = null;
            enemiesDataDict.Clear();
            enemiesEntityDict.Clear();
            IsECSWorldInitialized = false;
            _world = null;
        }
    }
}
