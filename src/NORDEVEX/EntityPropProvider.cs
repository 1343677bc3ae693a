/*
 * Converts GameObject prefabs listed in a manifest into ECS entity prefabs in the default world
 * and spawns them, caching each conversion by prefab so that a prefab is converted only once per
 * cache. Two caches exist, each with its own BlobAssetStore, so the managed cache and its blob
 * data can be dropped without affecting the main one. Setup waits until TAGameManager reports that
 * the ECS world exists, and a single static instance is kept.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace NORDEVEX
{
    public class EntityPropProvider : MonoBehaviour, IEntityPropProvider
    {
        public static EntityPropProvider Instance;
        [SerializeField] EntityPropManifest entityPropManifest;

        public bool Initialized { get; private set; }

        BlobAssetStore _blobAssetStore;
        BlobAssetStore _managedBlobAssetStore;
        EntityManager entityManager;

        Dictionary<GameObject, Entity> _conversionServiceMapping = new Dictionary<GameObject, Entity>();
        Dictionary<GameObject, Entity> _managedConversionServiceMapping = new Dictionary<GameObject, Entity>();

        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                this.gameObject.name = "GLOBAL_ENTITY_PROP_PROVIDER";
            }
            else
            {
                Destroy(this.gameObject);
                return;
            }

            // If the ECS world is not ready yet, Initialize is subscribed to the world-created
            // event; it runs only once because it checks Initialized.
            if (!Initialized)
            {
                if (TAGameManager.Instance.IsECSWorldInitialized)
                {
                    Initialize();
                }
                else
                {
                    TAGameManager.Instance.eventEcsWorldCreated += Initialize;
                }
            }
        }

        public void Initialize()
        {
            if (!Initialized)
            {
                _blobAssetStore = new BlobAssetStore();
                _managedBlobAssetStore = new BlobAssetStore();
                // The entity manager comes from the default injection world, the same world the
                // converters target.
                World world = World.DefaultGameObjectInjectionWorld;
                entityManager = world.EntityManager;

                Initialized = true;
                Debug.Log("EntityPropProvider Initialized");
            }
        }

        public List<ConvertedStatusIndicator> GetConvertedStatusIndicators()
        {
            return entityPropManifest.statusIndicators.ConvertAll(x => {

                // The main indicator prefab is always converted; the low-quality and additional
                // prefabs become Entity.Null when unset.
                return new ConvertedStatusIndicator {
                    statusID = x.statusID,
                    entityPrefab = ConvertEntity(x.indicatorPrefab),
                    entityPrefabLowQuality = x.indicatorPrefabLowQuality != null ? ConvertEntity(x.indicatorPrefabLowQuality) : Entity.Null,
                    additionalEntityPrefab = x.indicatorPrefabAdditional != null ? ConvertEntity(x.indicatorPrefabAdditional) : Entity.Null
                };
            });
        }

        public void SpawnEntityProp(EntityPropID prop, float radius, float y = 3f)
        {
            var entityPrefab = entityPropManifest.GetPrefab(prop);
            var convertedPrefab = ConvertEntity(entityPrefab);

            // The radius is passed for both range arguments, and the height is then replaced by y,
            // which defaults to 3.
            float3 spawnPosition = RGUtility.RandomPositionNearby(TAGameManager.Instance.TargetPosition3, radius, radius);
            spawnPosition.y = y;

            Entity entity = entityManager.Instantiate(convertedPrefab);
            entityManager.SetComponentData(entity, new Translation { Value = spawnPosition });
        }

        public Entity GetConvertedEntityProp(EntityPropID entityPropID)
        {
            var entityPrefab = entityPropManifest.GetPrefab(entityPropID);
            // A missing prefab returns Entity.Null instead of reaching the dictionary lookup.
            if (entityPrefab != null)
            {
                return ConvertEntity(entityPrefab);
            }

            return Entity.Null;
        }

        public Entity ConvertEntity(GameObject entityPrefab)
        {
            if (_conversionServiceMapping.ContainsKey(entityPrefab)) {
                return _conversionServiceMapping[entityPrefab];
            }

            // All main conversions share _blobAssetStore, so blob data is kept across them; the
            // resulting entity is cached and returned on later calls.
            var settings = GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, _blobAssetStore);
            var converted = GameObjectConversionUtility.ConvertGameObjectHierarchy(entityPrefab, settings);
            _conversionServiceMapping[entityPrefab] = converted;

            return converted;
        }

        public Entity ConvertManagedEntity(GameObject entityPrefab)
        {
            if (_managedConversionServiceMapping.ContainsKey(entityPrefab))
            {
                return _managedConversionServiceMapping[entityPrefab];
            }

            // Uses the separate managed store, which ClearManagedEntities can dispose and replace
            // on its own.
            var settings = GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, _managedBlobAssetStore);
            var converted = GameObjectConversionUtility.ConvertGameObjectHierarchy(entityPrefab, settings);
            _managedConversionServiceMapping[entityPrefab] = converted;

            return converted;
        }

        public void ClearManagedEntities()
        {
            _managedBlobAssetStore?.Dispose();
            // A fresh store and an empty cache mean the next ConvertManagedEntity call converts
            // its prefab again.
            _managedBlobAssetStore = new BlobAssetStore();
            _managedConversionServiceMapping.Clear();
        }

        private void OnDestroy()
        {
            // The stores are created only in Initialize, so an instance that never initialized,
            // such as a destroyed duplicate, has nothing to dispose.
            if (Initialized)
            {
                _blobAssetStore.Dispose();
                _managedBlobAssetStore.Dispose();
            }
        }
    }
}
