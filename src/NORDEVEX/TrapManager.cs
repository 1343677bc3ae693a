/*
 * Turns trap prefabs into ECS entity prefabs and spawns spike hits from them. Awake converts each
 * manifest trap that has an enemy-attack prefab and keys the result by its integer trap ID. Start
 * reads the entity under key 0 to build box geometry and subscribes to the map generator, whose
 * OnEntityInitiated callback copies spike timing data into each new TrapComponent.
 * SpawnSpikesCasting creates two short-lived entities per spike hit, with damage scaled by the
 * current level. The BlobAssetStore used by these conversions lives as long as this component and
 * is disposed in OnDestroy.
 */
using System.Collections.Generic;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class TrapManager : MonoBehaviour, ITrapManager
    {
        [SerializeField]
        private TrapDataManifest trapManifest;
        private EntityManager _entityManager;
        private ILevelSpawner _levelSpawner;
        private IMapGenerator _mapGenerator;
        private BlobAssetStore _blobAssetStore;
        /// <summary>
        /// Enemy-attack entity prefabs, keyed by (int)TrapID. A second manifest entry with the same
        /// ID makes Dictionary.Add throw during Initialize.
        /// </summary>
        private Dictionary<int, Entity> entityMaps;
        private Dictionary<int, Entity> heroEntityMaps = new Dictionary<int, Entity>();
        private BoxColliderDynamic boxColliderDynamic;
        /// <summary>
        /// Converting in Awake fills entityMaps before Start reads key 0 from it.
        /// </summary>
        void Awake()
        {
            Initialize();
        }

        void OnDestroy()
        {
            entityMaps.Clear();
            _blobAssetStore.Dispose();
            _mapGenerator.OnEntityInitiated -= SetupTrapComponent;
        }

        void Initialize()
        {            
            _levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            _mapGenerator = CoreLifetimeScope.SharedContainer.Resolve<IMapGenerator>();            
            _entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            _blobAssetStore = new BlobAssetStore();
            var settings = GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, _blobAssetStore);            
            entityMaps = new Dictionary<int, Entity>();
            foreach (var trap in trapManifest.trapList)
            {
                // A trap whose enemy-attack prefab is null gets no entry, so a later lookup of its
                // ID throws KeyNotFoundException.
                var prefab = trapManifest.GetEnemyAttackPrefab(trap.trapID);
                if (prefab != null)
                {
                    entityMaps.Add((int)trap.trapID, GameObjectConversionUtility.ConvertGameObjectHierarchy(prefab, settings));
                }
            }
        }

        void Start()
        {      
            boxColliderDynamic = new BoxColliderDynamic();
            // This needs an entry under key 0, so the manifest must hold a trap with that ID and a
            // prefab. boxColliderDynamic is only set here, so SpawnSpikesCasting must not run
            // before Start.
            boxColliderDynamic.GetDefaultBoxGeometry(_entityManager, entityMaps[0], 1f);
            _mapGenerator.OnEntityInitiated += SetupTrapComponent;
        }

        public void SpawnSpikesCasting(TrapID trapID, float3 position, quaternion rot)
        {            
            // Only Spikes spawns anything; Poison and any other ID return without creating
            // entities.
            switch (trapID)
            {
                case TrapID.Spikes:
                    
                    //Enemy Attack
                    
                    Entity entityPrefabEnemy = entityMaps[(int)trapID];
                    Entity entityEnemy = _entityManager.Instantiate(entityPrefabEnemy);
                    _entityManager.SetComponentData(entityEnemy, new Translation {Value = position});
                    _entityManager.SetComponentData(entityEnemy, new Rotation { Value = rot});
                    // LocalToWorld is built from the same rot and position as Translation and
                    // Rotation, so all three agree on the new entity.
                    _entityManager.SetComponentData(entityEnemy, new LocalToWorld { Value = new float4x4(new float3x3(rot), position)});
                    var attackComponent = _entityManager.GetComponentData<AttackComponent>(entityEnemy);
                    attackComponent.damage = GetSpikeTrapEnemyDamage();
                    // This is read back from the Translation written above, so it is position
                    // passed through toPinnedY.
                    attackComponent.forceOrigin = _entityManager.GetComponentData<Translation>(entityEnemy).Value.toPinnedY();
                    attackComponent.alwayPassthrough = true;
                    _entityManager.SetComponentData(entityEnemy, attackComponent);
                    // Both entities spawned here get a 0.5 s lifetime with keepAlive false.
                    _entityManager.SetComponentData(entityEnemy, new LifeTimeComponent { lifetime = 0.5f, totalLifetime = 0.5f, keepAlive = false});                    
                    // The collider is sized from the trap's areaOfEnemyDamage, using the geometry
                    // built in Start.
                    boxColliderDynamic.UpdateColliderEntity(_entityManager, entityEnemy, trapManifest.GetData(trapID).areaOfEnemyDamage);


                    // Hero Attack
                    var settings = GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, _blobAssetStore);
                    Entity entityPrefabHero;
                    // The hero prefab is converted on the first spawn and then cached in
                    // heroEntityMaps.
                    if (!heroEntityMaps.TryGetValue((int)trapID, out entityPrefabHero))
                    {
                        entityPrefabHero = GameObjectConversionUtility.ConvertGameObjectHierarchy(trapManifest.GetPlayerAttackPrefab(trapID), settings);
                        heroEntityMaps.Add((int)trapID, entityPrefabHero);
                    }
                    Entity entityHero = _entityManager.Instantiate(entityPrefabHero);
                    _entityManager.SetComponentData(entityHero, new Translation {Value = position});
                    _entityManager.SetComponentData(entityHero, new Rotation {Value = rot});
                    _entityManager.SetComponentData(entityHero, new LocalToWorld {Value = new float4x4(new float3x3(rot), position)});
                    var enemyProjectileComponent = _entityManager.GetComponentData<EnemyProjectileComponent>(entityHero);
                    // This entity gets an AOE damage shape, the hero damage value and a radius of
                    // radiusOfHeroDamage.
                    enemyProjectileComponent.damageShape = DamageShape.AOE;
                    enemyProjectileComponent.damage = GetSpikesDamageHero();
                    enemyProjectileComponent.radius = trapManifest.GetData(TrapID.Spikes).radiusOfHeroDamage;
                    _entityManager.SetComponentData(entityHero, enemyProjectileComponent);
                    _entityManager.SetComponentData(entityHero, new LifeTimeComponent { lifetime = 0.5f, totalLifetime = 0.5f, keepAlive = false});
                    break;
                case TrapID.Poison:
                    break;
            }
        }

        /// <summary>
        /// Damage grows linearly with level as (level + 1) * x + y, taken from damageToEnemy. Level
        /// 2 with x = 10 and y = 5 gives 35; level 0 gives x + y.
        /// </summary>
        float GetSpikeTrapEnemyDamage()
        {
            return (_levelSpawner.CurrentLevelData.level + 1) * trapManifest.GetData(TrapID.Spikes).damageToEnemy.x + trapManifest.GetData(TrapID.Spikes).damageToEnemy.y;
        }
        /// <summary>
        /// Uses the same formula, with damageToHero.
        /// </summary>
        float GetSpikesDamageHero()
        {
            return (_levelSpawner.CurrentLevelData.level + 1) * trapManifest.GetData(TrapID.Spikes).damageToHero.x + trapManifest.GetData(TrapID.Spikes).damageToHero.y;
        }

        public int GetTrapCount(int level)
        {
            return trapManifest.GetTrapCount(level);
        }

        #region TrapComponent

        /// <summary>
        /// Runs for each entity the map generator reports. Entities without a TrapComponent, or
        /// with a trap other than Spikes, are left unchanged.
        /// </summary>
        void SetupTrapComponent(Entity entity, FloorPiece floorPiece)
        {
            if (_entityManager.HasComponent<TrapComponent>(entity))
            {
                var trap = _entityManager.GetComponentData<TrapComponent>(entity);
                if (trap.trapID == TrapID.Spikes)
                {
                    var trapData = trapManifest.GetData(trap.trapID);
                    trap.posYOffsetWhenSpawn = trapData.posYOffsetWhenSpawn;
                    // The field names do not pair one to one: randActiveWhenSpawn takes
                    // randomTimeStart, and randomTimeStart takes randomTime.
                    trap.randActiveWhenSpawn = trapData.randomTimeStart;
                    trap.randomTimeStart = trapData.randomTime;
                    trap.cooldown = trapData.cooldown;
                    trap.durationAct = trapData.actionTime;
                    // TrapComponent is a struct copy, so the edits only take effect once written
                    // back here.
                    _entityManager.SetComponentData(entity, trap);
                }
            }
            
        }

        #endregion
    }
}
