/*
 * Spawns pooled hit and muzzle visual effects, turns gold-related impacts into currency pickup
 * entities, and turns poison impacts and poison kills into poison cloud entities. Start resolves
 * shared services, caches each effect's particle duration, and bakes currency selectors that map
 * gold amounts to entity prefabs. AddDataSpawnPoisonCloud queues cloud positions; Update then
 * registers a TaskMasterSystem callback that drains the queue, either extending a nearby live
 * cloud's lifetime or spawning a new cloud. _poisonCloudData tracks spawned clouds so merging and
 * the level load/end handlers can find them. Entries whose entity no longer exists are pruned as
 * they are visited.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
public class ImpactManager : MonoBehaviour, IImpactSpawner
{
    /// <summary>
    /// Points at the first instance to run Awake; OnDestroy sets it back to null.
    /// </summary>
    public static ImpactManager Instance;

    /// <summary>
    /// Start overwrites each effect's duration from its prefab's particle system, so durations set
    /// in the inspector are replaced.
    /// </summary>
    public List<ImpactEffect> impactEffects;
    public List<MuzzleEffect> muzzleEffects;
    /// <summary>
    /// Clouds created by SpawnPoisonCloud, each stored with its position at the configured cloud
    /// height; used for merging and for mass cleanup.
    /// </summary>
    List<PoisonCloudSpawnData> _poisonCloudData = new List<PoisonCloudSpawnData>();
    /// <summary>
    /// Positions waiting to become clouds, filled by impacts and poison kills and drained only
    /// inside the callback queued from Update.
    /// </summary>
    Queue<Vector3> _positionSpawnPoisonCloud = new Queue<Vector3>();
    #region Variable For Characters Stat

    /// <summary>
    /// Extra prefab entities keyed by prop id; Start adds only PoisonCloud01, and SpawnPoisonCloud
    /// does nothing while it is absent.
    /// </summary>
    private Dictionary<EntityPropID, Entity> _extraItems;
    /// <summary>
    /// Gold amount ranges in ascending order, each mapped to a currency entity and its prefab
    /// scale; read by FindMatchingSelector.
    /// </summary>
    private List<EntitySelector> _currencyEntitySelectors;
    #endregion

    #region Interal State

    private IEntityPropProvider _entityPropProvider;
    private ILevelSpawner _levelSpawner;

    #endregion

    #region References

    private ICharacterStatProvider _characterStatProvider;
    private TaskMasterSystem _taskMasterSystem;
    private EntityManager _entityManager;

    #endregion
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }
    private void OnDestroy()
    {
        Instance = null;
    }
    void Start()
    {
        // Cached here so the spawn calls can hand pooled effects back to their pool after this
        // delay.
        impactEffects.ForEach(x => { x.duration = GetDuration(x.prefab); });
        muzzleEffects.ForEach(x => { x.duration = GetDuration(x.prefab); });
        _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
        _entityPropProvider = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>();
        // The provider is initialized before the GetConvertedEntityProp calls below use it.
        _entityPropProvider.Initialize();
        _entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
        _taskMasterSystem = World.DefaultGameObjectInjectionWorld.GetOrCreateSystem<TaskMasterSystem>();
        _levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
        // On level load, clouds left from the previous level are force-cleaned and the tracking
        // list is emptied inside a task-master callback, after the cleanup in that same callback.
        // Pending positions are dropped immediately so no stale cloud spawns.
        _levelSpawner.eventLoadLevel += () =>
        {
            _taskMasterSystem.AddUpdateCallback(() =>
            {
                CheckDestroyAllPoisonCloud();
                _poisonCloudData.Clear();
            });
            _positionSpawnPoisonCloud.Clear();
        };
        // At level end clouds are force-cleaned but stay in the list; they are pruned later, once
        // their entities no longer exist.
        _levelSpawner.eventEndLevel += () =>
        {
            _taskMasterSystem.AddUpdateCallback(() =>
            {
                CheckDestroyAllPoisonCloud();
            });
        };
        //Load CurrencyEntitySelector
        
        var manifest = Resources.Load<EntityPropManifest>("Manifests/EntityPropManifest");
        
        _currencyEntitySelectors = new();

        //sort the mapping
        var mapItems = manifest.currenciesProps.OrderBy(x => x.min).ToList();
        //use the sorted order to bake entity selector
        
        //Debug check mapItems
        if (mapItems.Count < 2)
        {
            // Only logged; baking still goes on with whatever entries exist.
            Debug.LogError("CurrentMapping not configured");
        }
        // Each range ends one below the next entry's min, and the last range is open-ended.
        // Example: mins 1, 10 and 50 give the ranges 1–9, 10–49 and 50–int.MaxValue.
        for (int i = 0; i < mapItems.Count; i++)
        {
            
            var prefabcheck = manifest.GetPrefab(mapItems[i].propID);
            if (prefabcheck == null)
            {
                Debug.LogError("Prefab not configured for " + mapItems[i].propID);

                // A missing prefab stops baking, so this entry and every higher range get no
                // selector.
                break;
            }

            if (i == mapItems.Count - 1)
            {
                _currencyEntitySelectors.Add(new EntitySelector
                {
                    min = mapItems[i].min,
                    max = int.MaxValue,
                    propID = mapItems[i].propID,
                    entity = _entityPropProvider.GetConvertedEntityProp(mapItems[i].propID),
                    scale = prefabcheck.transform.localScale.x
                });
                continue;
            }
                
            _currencyEntitySelectors.Add(new EntitySelector
            {
                min = mapItems[i].min,
                max = mapItems[i + 1].min - 1,
                propID = mapItems[i].propID,
                entity = _entityPropProvider.GetConvertedEntityProp(mapItems[i].propID),
                scale = prefabcheck.transform.localScale.x
            });

        }
        _extraItems = new();
        var entityPoisonCloud = _entityPropProvider.GetConvertedEntityProp(EntityPropID.PoisonCloud01);
        _extraItems.Add(EntityPropID.PoisonCloud01, entityPoisonCloud);
    }
    /// <summary>
    /// A callback is registered each frame while positions are pending; the first one to run
    /// empties the queue, so any extra callbacks find nothing to do.
    /// </summary>
    private void Update()
    {
        if (_positionSpawnPoisonCloud.Count > 0)
        {
            _taskMasterSystem.AddUpdateCallback(() =>
            {

                CheckMergePoisonCloud();
            });
        }
    }
    /// <summary>
    /// For each queued position, scans the tracked clouds newest first and drops those whose entity
    /// is gone. The first live cloud within maxDistanceMergeCloud that has a LifeTimeComponent
    /// absorbs the new cloud: its lifetime becomes the larger of the configured lifeTime and what
    /// remains. Example: 1.5 remaining with 4 configured gives 4. If no cloud merges, a new one is
    /// spawned.
    /// </summary>
    private void CheckMergePoisonCloud()
    {
        int count = 0;
        while (_positionSpawnPoisonCloud.Count > 0)
        {
            var position = _positionSpawnPoisonCloud.Dequeue();
            bool isMerge = false;
            if (_poisonCloudData.Count > 0)
            {
                for (int i = _poisonCloudData.Count - 1; i >= 0; i--)
                {
                    var entity = _poisonCloudData[i].poisonEntity;
                    if (!_entityManager.Exists(entity))
                    {
                        _poisonCloudData.RemoveAt(i);
                        continue;
                    }
                    // Distance is measured in 3D against the stored position, whose y was replaced
                    // with the cloud height, so a height difference counts toward the merge limit.
                    var distanceCap = Vector3.Distance(position, _poisonCloudData[i].position);
                    var poisonCloudData = _characterStatProvider.GetPoisonCloudData;
                    var maxDistanceMergeCloud = poisonCloudData.maxDistanceMergeCloud;
                    if (distanceCap <= maxDistanceMergeCloud && _entityManager.HasComponent<LifeTimeComponent>(entity))
                    {
                        var lifeTimeComponent = _entityManager.GetComponentData<LifeTimeComponent>(entity);
                        lifeTimeComponent.lifetime = math.max(poisonCloudData.lifeTime, lifeTimeComponent.lifetime);
                        _entityManager.SetComponentData(entity, lifeTimeComponent);
                        isMerge = true;
                        count++;
                        break;
                    }
                }
            }
            // Covers both an empty list and a scan that found no cloud close enough.
            if (_poisonCloudData.Count == 0 || !isMerge)
            {
                SpawnPoisonCloud(position);
            }
        }
    }

    /// <summary>
    /// Makes every tracked, still-existing cloud end now by setting lifetime to zero with
    /// forceClean set. Entries whose entity is gone are removed; live clouds stay in the list.
    /// </summary>
    private void CheckDestroyAllPoisonCloud()
    {
        if (_poisonCloudData.Count > 0)
        {
            for (int i = _poisonCloudData.Count - 1; i >= 0; i--)
            {
                var entity = _poisonCloudData[i].poisonEntity;
                if (!_entityManager.Exists(entity))
                {
                    _poisonCloudData.RemoveAt(i);
                    continue;
                }
                if (_entityManager.HasComponent<LifeTimeComponent>(entity))
                {
                    var lifeTimeComponent = _entityManager.GetComponentData<LifeTimeComponent>(entity);
                    lifeTimeComponent.lifetime = 0;
                    lifeTimeComponent.forceClean = true;
                    lifeTimeComponent.useDifferentClean = false;
                    lifeTimeComponent.keepAlive = false;
                    _entityManager.SetComponentData(entity, lifeTimeComponent);
                }
            }
        }
    }

    /// <summary>
    /// Reads only a ParticleSystem on the prefab's root object; if there is none, the duration
    /// falls back to one second.
    /// </summary>
    float GetDuration(GameObject fxObj)
    {
        ParticleSystem particleSystem = fxObj.GetComponent<ParticleSystem>();

        if (particleSystem)
        {
            return particleSystem.main.duration;
        }

        return 1;
    }

    /// <summary>
    /// In the batch form, only types with an entry in impactEffects play an effect. Types without
    /// an entry, including the gold and poison types, are ignored here, unlike in the single-point
    /// overload.
    /// </summary>
    public void SpawnImpacts(NativeList<ImpactPoint> impactPoints)
    {
        foreach (var ipoint in impactPoints)
        {
            var imp = impactEffects.Find(x => x.impactType == ipoint.impactType);
            if (imp != null)
            {
                // The position is set again after retrieval, and the object returns to its pool
                // after the effect's cached duration.
                GameObject pooledExplosionVFX = PoolManager.GetPool(imp.prefab).RetrieveObject(ipoint.location, Quaternion.identity);
                pooledExplosionVFX.transform.position = ipoint.location;

                DelayedPoolManager.Instance.AddToPoolLater(pooledExplosionVFX, imp.duration);
            }
        }
    }

    /// <summary>
    /// A listed effect takes precedence: a gold or poison type reaches the branches below only if
    /// impactEffects has no entry for it.
    /// </summary>
    public void SpawnImpacts(ImpactPoint ipoint)
    {
        var imp = impactEffects.Find(x => x.impactType == ipoint.impactType);
        if (imp != null)
        {
            GameObject pooledExplosionVFX = PoolManager.GetPool(imp.prefab).RetrieveObject(ipoint.location, Quaternion.identity);
            pooledExplosionVFX.transform.position = ipoint.location;

            DelayedPoolManager.Instance.AddToPoolLater(pooledExplosionVFX, imp.duration);
        }
        else if(ipoint.impactType == ImpactType.GoldGainOnHit)
        {
            for (int i = 0; i < _characterStatProvider.NumberGoldGivingOnHit; i++)
            {
                SpawnGold(ipoint.location, _characterStatProvider.GoldGainOnHitAmount);
            }
            
        }
        else if (ipoint.impactType == ImpactType.GoldGainWhenKillNormalEnemy)
        {
            // The kill data packs the pickup count in x and the amount per pickup in y; for
            // example, (3, 5) spawns three pickups worth 5 each.
            for (int i = 0; i < _characterStatProvider.GoldGivingWhenKillNormalEnemyData.x; i++)
            {
                SpawnGold(ipoint.location, _characterStatProvider.GoldGivingWhenKillNormalEnemyData.y);
            } 
        }
        else if (ipoint.impactType == ImpactType.GoldGainWhenKillEliteEnemy)
        {
            for (int i = 0; i < _characterStatProvider.GoldGivingWhenKillEliteEnemyData.x; i++)
            {
                SpawnGold(ipoint.location, _characterStatProvider.GoldGivingWhenKillEliteEnemyData.y);
            }
        }
        else if (ipoint.impactType == ImpactType.PoisonCloud)
        {
            // The position is only queued here; CheckMergePoisonCloud creates or merges the cloud
            // later.
            AddDataSpawnPoisonCloud(ipoint.location);
        }
    }
    public void SpawnMuzzle(MuzzleID muzzleID, float3 position, quaternion rotation)
    {
        var imp = muzzleEffects.Find(x => x.muzzleID == muzzleID);
        if (imp != null)
        {
            GameObject pooledExplosionVFX = PoolManager.GetPool(imp.prefab).RetrieveObject(position, rotation);
            pooledExplosionVFX.transform.position = position;
            DelayedPoolManager.Instance.AddToPoolLater(pooledExplosionVFX, imp.duration);
        }
    }
    /// <summary>
    /// Creates one currency pickup worth number, using the selector whose range holds the amount
    /// and that selector's scale as the target scale. The spawn height is raised to at least 0.2,
    /// so a hit at y 0 spawns at y 0.2, while the attractor origin keeps the original position.
    /// Rotation is random on each axis within 0–180 degrees.
    /// </summary>
    private void SpawnGold(float3 position, int number)
    {
        EntitySelector bestEntitySelector =
            FindMatchingSelector(_currencyEntitySelectors, number);
        float3 spawnPosition = position;
        if (spawnPosition.y < 0.2f)
        {
            spawnPosition.y = 0.2f;
        }
        Quaternion rotation = Quaternion.Euler(Random.Range(0f, 180f), Random.Range(0f, 180f), Random.Range(0f, 180f));
        var xEntity = _entityManager.Instantiate(bestEntitySelector.entity);
        _entityManager.SetComponentData(xEntity, new Translation { Value = spawnPosition });
        _entityManager.SetComponentData(xEntity, new Rotation { Value = rotation });
        _entityManager.SetComponentData(xEntity, new AttractorComponent
        {
            attractorType = AttractorType.Bonus,
            appearAnimationType = StreamAnimationType.Explode,
            origin = position,
            rotation = quaternion.identity,
            streamId = -1,
            animationParams = float3.zero,
            attractDistance = 1.5f,
            speed = 5,
            bonus = number,
            targetScale = bestEntitySelector.scale,
        });
        _entityManager.SetComponentData(xEntity, new LocalToWorld() { Value = new float4x4(rotation, spawnPosition) });
    }

    /// <summary>
    /// Linear search over the baked ranges. An amount below the lowest min, or in a range lost to a
    /// missing prefab, returns a selector whose entity is Entity.Null and whose other fields are
    /// default.
    /// </summary>
    private EntitySelector FindMatchingSelector(
        List<EntitySelector> currencyEntitySelectors, int goldVal)
    {
        for (int i = 0; i < currencyEntitySelectors.Count; i++)
        {
            var xEntitySelector = currencyEntitySelectors[i];
            if (goldVal >= xEntitySelector.min &&
                goldVal <= xEntitySelector.max)
            {
                return xEntitySelector;
            }
        }
        return new EntitySelector { entity = Entity.Null };
    }
    /// <summary>
    /// Visits every kill stored under the Poison status key and queues a cloud at each kill
    /// position; other keys are ignored.
    /// </summary>
    public void SpawnItemByKillWithStatusData(NativeParallelMultiHashMap<int, EnemyKilledData> killWithStatusData) //int key -> StatusEffectID
    {
        int poisonKey = (int)StatusEffectID.Poison;
        if (killWithStatusData.TryGetFirstValue(poisonKey, out EnemyKilledData enemyKilledData, out var iterator))
        {
            do
            {
                AddDataSpawnPoisonCloud(enemyKilledData.position);
            } while (killWithStatusData.TryGetNextValue(out enemyKilledData, ref iterator));
        }
    }
    private void AddDataSpawnPoisonCloud(Vector3 position)
    {
        _positionSpawnPoisonCloud.Enqueue(position);
    }
    /// <summary>
    /// Clouds deal no direct damage: damage is zero and poison is applied through procData. The
    /// proc value is damageBase plus the resolved power-up bonus, with the configured chance and
    /// proc duration. The spawn height is replaced by yPosition, and lifetime and totalLifetime
    /// both start at lifeTime with a scale-lerp clean.
    /// </summary>
    private void SpawnPoisonCloud(float3 position)
    {
        if (_extraItems.ContainsKey(EntityPropID.PoisonCloud01))
        {
            var poisonCloudData = _characterStatProvider.GetPoisonCloudData;
            float3 position1 = position;
            position1.y = poisonCloudData.yPosition;
            Quaternion rotation = Quaternion.identity;
            var xEntity = _entityManager.Instantiate(_extraItems[EntityPropID.PoisonCloud01]);
            _entityManager.SetComponentData(xEntity, new Translation { Value = position1 });
            _entityManager.SetComponentData(xEntity, new Rotation { Value = rotation });
            _entityManager.SetComponentData(xEntity, new LocalToWorld() { Value = new float4x4(rotation, position1) });
            var duration = poisonCloudData.duration;
            var damageDefault = poisonCloudData.damageBase + poisonCloudData.dynamicPowerUpResolver.Resolve();
            var attackComponent = _entityManager.GetComponentData<AttackComponent>(xEntity);
            attackComponent.damage = 0;
            attackComponent.noDamageNoHit = false;
            attackComponent.procData = new ProcData
            {
                useProcHandler = false,
                statusEffectID = StatusEffectID.Poison,
                chance = poisonCloudData.chance,
                duration = poisonCloudData.procDuration,
                value = damageDefault,
                indicatorParameter = 0,
            };
            attackComponent.duration = duration;
            attackComponent.alwayPassthrough = true;
            attackComponent.multihit = true;
            _entityManager.SetComponentData(xEntity, attackComponent);
        
            var lifetimeComponent = _entityManager.GetComponentData<LifeTimeComponent>(xEntity);
            lifetimeComponent.lifetime = poisonCloudData.lifeTime;
            lifetimeComponent.totalLifetime = poisonCloudData.lifeTime;
            lifetimeComponent.cleanType = CleanType.LerpScale;
            lifetimeComponent.useDifferentClean = false;
            lifetimeComponent.keepAlive = false;
            _entityManager.SetComponentData(xEntity, lifetimeComponent);
            // Tracked so later poison positions can merge into this cloud and the level handlers
            // can clean it up.
            _poisonCloudData.Add(new PoisonCloudSpawnData()
            {
                poisonEntity = xEntity,
                position = position1,
            });
        }
    }
    #region Fixer and Hepler

    private void FixParticleSystemDestroy()
    {
    }

    private void FindMissingMaterial()
    {
    }
    #endregion

}
}
