/*
 * Breaks props, chests and item bombs into physics debris entities, and spawns and cleans up the
 * dust, loot rays and explosion effects around them. SpawnBreakProp and SpawnItemBombBreakPiece
 * read piece layouts from the manifest. For each layout they create one entity per piece, posed
 * relative to the parent, give it a push through AddForceComponent and a random lifetime, and
 * record it in _breakPieceData. Chests are told apart by their key in the chest spawner's
 * ChestData, and this class removes that entry when a chest breaks. Loot rays are tracked in
 * lootRayDict and pruned every gameplay frame, while bomb effects in _itemBoomVFX are cleared when
 * a level ends. Nothing works until Initialize has run, which waits for the ECS world if it does
 * not exist yet.
 */
using NORDEVEX;
using NORDEVEX.Collector;
using NORDEVEX.FSM;
using System.Collections.Generic;
using System.Linq;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class BreakablePropManager : MonoBehaviour, IBreakablePropManager
    {
        /// <summary>
        /// Set at the end of Initialize; Update does nothing while it is false.
        /// </summary>
        public bool Initialized { get; private set; }

        private IGameStateProvider _gameStateProvider;
        private ISoundPlayer _soundPlayer;
        private IEntityPropProvider _entityPropProvider;
        private IChestSpawner _chestSpawner;
        private ILevelSpawner _levelSpawner;
        private IMapGenerator _mapGenerator;
        private IUnlockStatusProvider _unlockStatusProvider;
        
        private GameConfig _gameConfig;
        private EntityManager _entityManager;

        /// <summary>
        /// Minimum (x) and maximum (y) of the random lifetime given to each debris piece, 5 to 10
        /// by default.
        /// </summary>
        [SerializeField] private Vector2 timeStartDestroyBreakProp = new Vector2(5f, 10f);
        /// <summary>
        /// Push strength AddForce gives a chest for its upward bounce.
        /// </summary>
        [SerializeField] private float forceBouncing = 55f;
        [SerializeField] private float dustLifeTime = 0.6f;
        [SerializeField] private float lootRayScale = 1f;
        /// <summary>
        /// Uniform scale of the danger indicator entity, which SpawnLootRay also uses as the
        /// indicator's radius.
        /// </summary>
        [SerializeField] private float dangerLootRayScale = 0.7f;
        /// <summary>
        /// Fixed height of the danger indicator; the spawn position's own Y is discarded.
        /// </summary>
        [SerializeField] private float dangerLootRayOffsetY = 0.2f;
        
        [SerializeField] private float radiusBombAttackHero = 3.5f;
        /// <summary>
        /// Height at which the bomb explosion and burn mark are placed, replacing the bomb's Y.
        /// </summary>
        [SerializeField] private float offsetSpawnExploPosY = 0.05f;
        
        
        [SerializeField] private BreakPropManifest _breakPropManifest;
        /// <summary>
        /// Every debris entity spawned here; entries are removed only by HandleOnClearMap, even
        /// after ClearBreakProp or a lifetime has ended.
        /// </summary>
        private List<Entity> _breakPieceData;
        
        [SerializeField] private GameObject chestDustPrefab;
        [SerializeField] private GameObject breakChestPieceDustPrefab;
        /// <summary>
        /// Entity prototypes converted once in Initialize from the two dust prefabs; SpawnDust
        /// instantiates copies of them.
        /// </summary>
        private Entity _chestDustEntity;
        private Entity _breakChestPieceDustEntity;
        
        [SerializeField] private GameObject lootRayPrefab;
        [SerializeField] private GameObject dangerLootRayPrefab;
        [SerializeField] private GameObject bombExplosionVFXPrefab;
        [SerializeField] private GameObject bombExplosionBurnMark;
        
        /// <summary>
        /// Maps each normal loot ray GameObject to the prop entity it marks; CheckClearLootRay
        /// destroys the ray once that entity no longer exists.
        /// </summary>
        private Dictionary<GameObject, Entity> lootRayDict = new Dictionary<GameObject, Entity>();

        /// <summary>
        /// Explosion and burn-mark objects, kept so they can be removed at level end before their
        /// timed Destroy fires.
        /// </summary>
        private List<GameObject> _itemBoomVFX = new List<GameObject>();
        
        private void Awake()
        {
            if (Initialized == false)
            {
                // If the ECS world is not ready yet, initialization is deferred until
                // TAGameManager raises eventEcsWorldCreated.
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
        

        private void Initialize()
        {
            // Services come from the shared container, so it must exist before this runs; the game
            // config is taken from the game state provider rather than resolved.
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _gameConfig = _gameStateProvider.GameConfig;
            
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _entityPropProvider = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>();
            _levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            _chestSpawner = CoreLifetimeScope.SharedContainer.Resolve<ChestSpawner>();
            _mapGenerator = CoreLifetimeScope.SharedContainer.Resolve<IMapGenerator>();
            _unlockStatusProvider = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
            _entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            _breakPieceData = new List<Entity>();
            // Dust prefabs are converted once here so that each SpawnDust call only has to
            // instantiate the prototypes.
            _chestDustEntity = _entityPropProvider.ConvertEntity(chestDustPrefab);
            _breakChestPieceDustEntity = _entityPropProvider.ConvertEntity(breakChestPieceDustPrefab);

            // Bomb explosion objects left over from a level are removed when the level ends.
            _levelSpawner.eventEndLevel += ClearItemBoomVFX;

            // Set last so Update only starts pruning loot rays once every service and prototype is
            // in place.
            Initialized = true;
        }
        
        private void Update()
        {
            if (!Initialized)
                return;

            // Outside the GamePlay state, loot rays are neither flattened nor removed.
            if (GameStateMachine.Instance.CurrentStateID != StateID.GamePlay)
                return;

            CheckClearLootRay();
        }

        public void SpawnBreakProp(Entity propEntity)
        {
            // Chests use the Chest piece list and also clean up their ChestData entry; every other
            // prop uses its own breakPropID.
            if (_chestSpawner.ChestData.ContainsKey(propEntity))
            {
                // parameters.x holds a tile index as a float; the cast truncates toward zero, so
                // 2.9 selects tile 2's piece list.
                var currentTile = (int)_entityManager.GetComponentData<BreakablePropComponent>(propEntity).parameters.x;
                
                List<BreakPieceData> listPiecesData =
                    _breakPropManifest.GetListPiecesData(EntityPropID.Chest, currentTile);
            
                float3 forceOrigin = _entityManager.GetComponentData<BreakablePropComponent>(propEntity).forceOrigin;
            
                foreach (var pieceData in listPiecesData)
                {                                   
                    // create
                    Vector3 parentPos = _entityManager.GetComponentData<Translation>(propEntity).Value;
                    Quaternion parentRotation = _entityManager.GetComponentData<Rotation>(propEntity).Value;
                
                    // Offsets are in the parent's local frame: offset (1,0,0) on a prop turned 90
                    // degrees about Y ends up at the parent position plus (0,0,-1).
                    Vector3 p = parentPos + parentRotation * pieceData.offsetPosition;
                    float3 position = p;
                
                    // The piece prefab is converted to an entity prototype, and the piece itself
                    // is a fresh instance of it.
                    var breakablePropEntity = _entityPropProvider.ConvertEntity(pieceData.piecePrefab);   
                    var breakEntity = _entityManager.Instantiate(breakablePropEntity);

                    _entityManager.SetComponentData(breakEntity, new Translation(){Value = position});
                    _entityManager.SetComponentData(breakEntity, new Rotation(){Value = parentRotation});
                    // Scale comes from the piece prefab's local scale, not from the parent.
                    _entityManager.AddComponentData(breakEntity, new NonUniformScale(){Value = pieceData.piecePrefab.transform.localScale});
                
                    if (_entityManager.HasComponent<CompositeScale>(breakEntity))
                    {
                        // Removing CompositeScale leaves the NonUniformScale just added as the
                        // piece's only scale component.
                        _entityManager.RemoveComponent<CompositeScale>(breakEntity);
                    }
                
                    // The matrix is written directly so it already matches the new position,
                    // rotation and scale before the transform systems run.
                    _entityManager.SetComponentData(breakEntity, new LocalToWorld()
                    {
                        Value = float4x4.TRS(position, parentRotation, pieceData.piecePrefab.transform.localScale)
                    });
                
                    // Every piece is pushed along the prop's forceOrigin direction; in Unity, a
                    // zero forceOrigin normalizes to a zero vector.
                    _entityManager.SetComponentData(breakEntity, new AddForceComponent(){
                        force = 1f,
                        forceVector = Vector3.Normalize(forceOrigin),
                        duration = 0.5f
                    });

                    // Float Random.Range includes both ends, so with the defaults each piece lives
                    // between 5 and 10.
                    float timeDestroy = UnityEngine.Random.Range(timeStartDestroyBreakProp.x, timeStartDestroyBreakProp.y);
                    _entityManager.AddComponentData<LifeTimeComponent>(breakEntity, new LifeTimeComponent()
                    {
                        lifetime = timeDestroy,
                        totalLifetime = timeDestroy,
                        useDifferentClean = true
                    });
                    // Recorded so ClearBreakProp and HandleOnClearMap can find the piece later.
                    _breakPieceData.Add(breakEntity);
                }
                
                // Clean
                Destroy(_chestSpawner.ChestData[propEntity].chestCollider);
                // The collider GameObject destroyed above is read from this entry, so the entry
                // may only be removed after that.
                _chestSpawner.ChestData.Remove(propEntity);
                // The prop is destroyed only after the loop, because every piece reads its
                // Translation and Rotation.
                _entityManager.DestroyEntity(propEntity);
                // Lowers the spawner's chest count by one for the chest just removed.
                _chestSpawner.CurrentNumberChest--;
                _soundPlayer.PlaySFXSound(GameSoundID.ChestBreak);
            }
            else
            {
                // The component is read once here, because its breakPropID is still needed for the
                // sound after the entity is destroyed.
                var breakableComponent = _entityManager.GetComponentData<BreakablePropComponent>(propEntity);
                var currentTile = (int)breakableComponent.parameters.x;
                List<BreakPieceData> listPiecesData =
                    _breakPropManifest.GetListPiecesData(breakableComponent.breakPropID, currentTile);
            
                float3 forceOrigin = _entityManager.GetComponentData<BreakablePropComponent>(propEntity).forceOrigin;
            
                foreach (var pieceData in listPiecesData)
                {                                   
                    // create
                    Vector3 parentPos = _entityManager.GetComponentData<Translation>(propEntity).Value;
                    Quaternion parentRotation = _entityManager.GetComponentData<Rotation>(propEntity).Value;
                
                    Vector3 p = parentPos + parentRotation * pieceData.offsetPosition;
                    float3 position = p;
                
                    var breakablePropEntity = _entityPropProvider.ConvertEntity(pieceData.piecePrefab);   
                    var breakEntity = _entityManager.Instantiate(breakablePropEntity);

                    _entityManager.SetComponentData(breakEntity, new Translation(){Value = position});
                    _entityManager.SetComponentData(breakEntity, new Rotation(){Value = parentRotation});
                    _entityManager.AddComponentData(breakEntity, new NonUniformScale(){Value = pieceData.piecePrefab.transform.localScale});
                
                    if (_entityManager.HasComponent<CompositeScale>(breakEntity))
                    {
                        _entityManager.RemoveComponent<CompositeScale>(breakEntity);
                    }
                
                    _entityManager.SetComponentData(breakEntity, new LocalToWorld()
                    {
                        Value = float4x4.TRS(position, parentRotation, pieceData.piecePrefab.transform.localScale)
                    });
                
                    _entityManager.SetComponentData(breakEntity, new AddForceComponent(){
                        force = 1f,
                        forceVector = Vector3.Normalize(forceOrigin),
                        duration = 0.5f
                    });

                    float timeDestroy = UnityEngine.Random.Range(timeStartDestroyBreakProp.x, timeStartDestroyBreakProp.y);
                    _entityManager.AddComponentData<LifeTimeComponent>(breakEntity, new LifeTimeComponent()
                    {
                        lifetime = timeDestroy,
                        totalLifetime = timeDestroy,
                        useDifferentClean = true
                    });
                    _breakPieceData.Add(breakEntity);
                }
            
                _entityManager.DestroyEntity(propEntity);
                
                // The sound is picked from the ID saved before destruction.
                PlayBreakSFX(breakableComponent.breakPropID);
            }
        }

        private void PlayBreakSFX(EntityPropID bpBreakPropID)
        {
            // Ranges compare the enum's underlying values, so they depend on declaration order:
            // IDs declared between BreakableBarrel and BreakableFruitOrange get the tile-break
            // sound. Any ID outside both ranges plays nothing.
            if (bpBreakPropID >= EntityPropID.BreakableBarrel && bpBreakPropID <= EntityPropID.BreakableFruitOrange)
            {
                _soundPlayer.PlayThrottledSFXSound(GameSoundID.BreakableTileBreak);
            }
            else if (bpBreakPropID >= EntityPropID.BreakablePaintBandit && bpBreakPropID <= EntityPropID.BreakablePaintRobot)
            {
                // The BreakablePaint range reuses the chest-break sound.
                _soundPlayer.PlayThrottledSFXSound(GameSoundID.ChestBreak);
            }
        }

        public void ClearBreakProp(Entity chestEntity)
        {
            // Entities not spawned as debris here are ignored.
            var isContainsList = _breakPieceData.Contains(chestEntity);
            if (isContainsList)
            {
                // need to delete Collider for Physic can't effect to other breakpiece
                _entityManager.RemoveComponent<PhysicsCollider>(chestEntity);
                
                // The remaining lifetime is replaced by 1.5 whatever it was, and keepAlive and
                // useDifferentClean are both turned off.
                var lifeTimeBreakPiece = _entityManager.GetComponentData<LifeTimeComponent>(chestEntity);
                lifeTimeBreakPiece.lifetime = 1.5f;
                lifeTimeBreakPiece.totalLifetime = 1.5f;
                lifeTimeBreakPiece.keepAlive = false;
                lifeTimeBreakPiece.useDifferentClean = false;
                _entityManager.SetComponentData(chestEntity, lifeTimeBreakPiece);
            }
        }
        
        public void SetPropDistortion(Entity chestEntity)
        {
            // Distortion happens at most once per chest. It needs a ChestData entry with
            // hadDistorted false and canDistortion true, and canDistortion is then cleared. The
            // component is read before the key check, so while any chest exists, the entity passed
            // in must have BreakablePropComponent.
            if (_chestSpawner.ChestData.Count > 0)
            {
                var breakablePropComponent = _entityManager.GetComponentData<BreakablePropComponent>(chestEntity);
                if (_chestSpawner.ChestData.ContainsKey(chestEntity))
                {
                    if (_chestSpawner.ChestData[chestEntity].hadDistorted == false)
                    {
                        if (breakablePropComponent.canDistortion)
                        {
                            breakablePropComponent.canDistortion = false;
                            _entityManager.SetComponentData(chestEntity, breakablePropComponent);

                            if (_entityManager.HasComponent<ScaleUpDownComponent>(chestEntity))
                            {
                                // The scale animation starts from the chest's current
                                // NonUniformScale and from time zero, scaling up with
                                // EaseInOutBack.
                                var realScale = _entityManager.GetComponentData<NonUniformScale>(chestEntity);
                                var scale = _entityManager.GetComponentData<ScaleUpDownComponent>(chestEntity);
                                scale.canScale = true;
                                scale.scalePattern = ScalePattern.EaseInOutBack;
                                scale.startScaleValue = realScale.Value;
                                scale.scaleValueTemp = realScale.Value;
                                scale.currentTime = 0f;
                                scale.scaleUp = true;
                                _entityManager.SetComponentData(chestEntity, scale);
                            }
                        }
                    }
                }
            }
        }

        public void SpawnDust(Entity propEntity)
        {
            var breakablePropComponent = _entityManager.GetComponentData<BreakablePropComponent>(propEntity);
                
            // A prop whose isBreakProp is false gets the chest dust, and all others get the
            // break-piece dust.
            bool isChest = !breakablePropComponent.isBreakProp;
            float3 position = _entityManager.GetComponentData<Translation>(propEntity).Value;
            quaternion rotation = _entityManager.GetComponentData<Rotation>(propEntity).Value;
            
            Entity dustEntity = _entityManager.Instantiate(isChest ? _chestDustEntity : _breakChestPieceDustEntity);
            _entityManager.SetComponentData(dustEntity, new Translation { Value = position });
            _entityManager.SetComponentData(dustEntity, new Rotation { Value = rotation });
            // Dust always uses unit scale and copies the prop's position and rotation.
            _entityManager.SetComponentData(dustEntity, new LocalToWorld { Value = float4x4.TRS(position, rotation, new float3(1)) });
            _entityManager.AddComponentData(dustEntity, new LifeTimeComponent()
            {
                lifetime = dustLifeTime,
                totalLifetime = dustLifeTime
            });

            // Clears canSpawnDust on the prop and writes it back, so the flag records that dust
            // was spawned.
            breakablePropComponent.canSpawnDust = false;
            _entityManager.SetComponentData(propEntity, breakablePropComponent);
        }

        public void AddForce(Entity chestEntity)
        {
            if (_chestSpawner.ChestData.Count > 0)
            {
                if (_chestSpawner.ChestData.ContainsKey(chestEntity))
                {
                    // The bounce lasts as long as the chest's scale animation when it has one,
                    // otherwise 0.5.
                    var duration = 0.5f;
                    if (_entityManager.HasComponent<ScaleUpDownComponent>(chestEntity))
                    {
                        var scaleComponent = _entityManager.GetComponentData<ScaleUpDownComponent>(chestEntity);
                        duration = scaleComponent.duration;
                    }

                    // Chests always bounce straight up with forceBouncing, whatever hit them.
                    Vector3 direction = Vector3.up;
                    _entityManager.SetComponentData(chestEntity, new AddForceComponent()
                    {
                        force = forceBouncing,
                        forceVector = direction,
                        duration = duration,
                    });
                }
            }
        }

        /// <summary>
        /// A new random gold amount is drawn on each read of this property.
        /// </summary>
        public int GetNumberGold => UnityEngine.Random.Range(_gameConfig.numberGoldInChest.x, _gameConfig.numberGoldInChest.y);
            
        private float GetBombDamageEnemy()
        {
            // Damage rises linearly with the level: with config (10, 5), level index 0 gives
            // 1*10+5 = 15 and level index 4 gives 55.
            return (_levelSpawner.CurrentLevelData.level + 1) * _gameConfig.itemBombDamageEnemyConfig.x + _gameConfig.itemBombDamageEnemyConfig.y;
        }
        
        private float GetBombDamageHero()
        {
            // Same form as the enemy damage, using the hero config pair.
            return (_levelSpawner.CurrentLevelData.level + 1) * _gameConfig.itemBombDamageHeroConfig.x + _gameConfig.itemBombDamageHeroConfig.y;
        }

        public void SetupItemBombPulsating(Entity bombEntity)
        {
            // A missing entity is ignored, but an existing one must have scale, gravity, velocity
            // and mass components.
            if (!_entityManager.Exists(bombEntity)) return;
            var scaleComponent = _entityManager.GetComponentData<ScaleUpDownComponent>(bombEntity);
            scaleComponent.canScale = true;
            scaleComponent.scaleUp = true;
            scaleComponent.scalePattern = ScalePattern.EaseInOutQuint;
            _entityManager.SetComponentData(bombEntity, scaleComponent);
            
            var gravityFactorComponent = _entityManager.GetComponentData<PhysicsGravityFactor>(bombEntity);
            // Zero gravity, zero linear velocity and zero inverse mass and inertia make the body
            // act as infinitely heavy. It then stays where it is while it pulses.
            gravityFactorComponent.Value = 0f;
            _entityManager.SetComponentData(bombEntity, gravityFactorComponent);
            
            var physicVelocityComponent = _entityManager.GetComponentData<PhysicsVelocity>(bombEntity);
            physicVelocityComponent.Linear = 0f;
            _entityManager.SetComponentData(bombEntity, physicVelocityComponent);

            var physicMassComponent = _entityManager.GetComponentData<PhysicsMass>(bombEntity);
            physicMassComponent.InverseMass = 0f;
            physicMassComponent.InverseInertia = 0;
            _entityManager.SetComponentData(bombEntity, physicMassComponent);
        }

        //Call when item bomb off
        public void SetupItemBombExplosion(Entity propEntity)
        {
            //update stats for hero and enemy
            var attackComponent = _entityManager.GetComponentData<AttackComponent>(propEntity);
            // Damage to enemies goes into AttackComponent, while damage to the hero goes into
            // EnemyProjectileComponent below.
            attackComponent.damage = GetBombDamageEnemy();
            // forceOrigin is the bomb's position passed through toPinnedY.
            attackComponent.forceOrigin = _entityManager.GetComponentData<Translation>(propEntity).Value.toPinnedY();
            _entityManager.SetComponentData(propEntity, attackComponent);

            var projectileComponent = _entityManager.GetComponentData<EnemyProjectileComponent>(propEntity);
            projectileComponent.damage = GetBombDamageHero();
            // radiusBombAttackHero sets the reach of the hero damage.
            projectileComponent.radius = radiusBombAttackHero;
            _entityManager.SetComponentData(propEntity, projectileComponent);

            //spawn break prop item
            Vector3 pos = _entityManager.GetComponentData<Translation>(propEntity).Value;
            Quaternion rots = _entityManager.GetComponentData<Rotation>(propEntity).Value;
            // Debris pieces are spawned at the bomb's pose.
            SpawnItemBombBreakPiece(pos, rots);
        }

        public void SpawnBombExplosionVFX(float3 position)
        {
            // Only X and Z come from the given position, and Y is fixed to offsetSpawnExploPosY.
            Vector3 p = new(position.x, offsetSpawnExploPosY, position.z);
            GameObject explode = Instantiate(bombExplosionVFXPrefab, transform);
            explode.transform.position = p;
            _itemBoomVFX.Add(explode);
            // The explosion is destroyed after 2 seconds and the burn mark after 10, unless the
            // level ends first.
            Destroy(explode, 2f);
            
            GameObject explode1 = Instantiate(bombExplosionBurnMark, transform);
            explode1.transform.position = p;
            _itemBoomVFX.Add(explode1);
            Destroy(explode1, 10f);
            _soundPlayer.PlaySFXSound(GameSoundID.ItemBombBoom);
        }

        //clear current boom vfx effect when the level ends
        private void ClearItemBoomVFX()
        {
            if (_itemBoomVFX.Count > 0)
            {
                foreach (var vfx in _itemBoomVFX)
                {
                    // Objects already destroyed by their timer compare equal to null in Unity and
                    // are skipped.
                    if (vfx != null) Destroy(vfx);
                }
                _itemBoomVFX.Clear();
            }
        }

        private void SpawnItemBombBreakPiece(Vector3 pos, Quaternion rots)
        {
            // The bomb barrel always uses the piece list for tile 0.
            List <BreakPieceData> listPiecesData = _breakPropManifest.GetListPiecesData(EntityPropID.ItemPropBombBarrel, 0);
            
            foreach (var pieceData in listPiecesData)
            {
                // create
                Vector3 position = pos + rots * pieceData.offsetPosition;
                // Each piece gets its own random direction, made by rotating forward by random
                // angles from 0 to 180 on each axis; the result is already unit length.
                Vector3 randomDir = Quaternion.Euler(UnityEngine.Random.Range(0f, 180f), UnityEngine.Random.Range(0f, 180f), UnityEngine.Random.Range(0f, 180f)) * Vector3.forward;
                var breakablePropEntity = _entityPropProvider.ConvertEntity(pieceData.piecePrefab);
                var breakEntity = _entityManager.Instantiate(breakablePropEntity);
                
                _entityManager.SetComponentData(breakEntity, new Translation() { Value = position });
                _entityManager.SetComponentData(breakEntity, new Rotation() { Value = rots });
                _entityManager.AddComponentData(breakEntity,
                    new NonUniformScale() { Value = pieceData.piecePrefab.transform.localScale });

                if (_entityManager.HasComponent<CompositeScale>(breakEntity))
                {
                    _entityManager.RemoveComponent<CompositeScale>(breakEntity);
                }

                _entityManager.SetComponentData(breakEntity, new LocalToWorld()
                {
                    Value = float4x4.TRS(position, rots, pieceData.piecePrefab.transform.localScale)
                });

                // Bomb debris is pushed with force 2, against 1 for ordinary prop debris.
                _entityManager.SetComponentData(breakEntity, new AddForceComponent()
                {
                    force = 2f,
                    forceVector = Vector3.Normalize(randomDir),
                    duration = 0.5f
                });

                float timeDestroy = UnityEngine.Random.Range(timeStartDestroyBreakProp.x, timeStartDestroyBreakProp.y);
                _entityManager.AddComponentData<LifeTimeComponent>(breakEntity, new LifeTimeComponent()
                {
                    lifetime = timeDestroy,
                    totalLifetime = timeDestroy,
                    useDifferentClean = true
                });
                
                // Bomb debris is tracked the same way as prop debris, so HandleOnClearMap removes
                // it too.
                _breakPieceData.Add(breakEntity);
            }
        }
        
        public void SpawnLootRay(Entity propEntity, float3 spawnPosition, BreakableEntityType pickUpType)
        {
            // Danger pickups get an ECS indicator entity, and all other pickups get a GameObject
            // ray. A missing prefab for the chosen kind means nothing is spawned.
            if (pickUpType == BreakableEntityType.ItemPickUpDanger)
            {
                if (dangerLootRayPrefab == null) return;
                Entity dangerLootRay = _entityPropProvider.ConvertEntity(dangerLootRayPrefab);
                Entity dangerLootRayEntity = _entityManager.Instantiate(dangerLootRay);
                _entityManager.SetComponentData(dangerLootRayEntity, new Translation() { Value = (float3)new Vector3(spawnPosition.x, dangerLootRayOffsetY, spawnPosition.z)});
                _entityManager.SetComponentData(dangerLootRayEntity, new Rotation() {Value = quaternion.identity});
                // The float scale becomes the same value on all three axes.
                _entityManager.AddComponentData(dangerLootRayEntity, new NonUniformScale() { Value = dangerLootRayScale });

                // The indicator tracks for the prop's full totalLifetime, so the prop must have a
                // LifeTimeComponent.
                float lifetime = _entityManager.GetComponentData<LifeTimeComponent>(propEntity).totalLifetime;
                
                AttackIndicatorComponent indicator = _entityManager.GetComponentData<AttackIndicatorComponent>(dangerLootRayEntity);
                indicator.radius = dangerLootRayScale;
                indicator.fadeInDuration = 0.1f;
                indicator.fadeOutDuration = 0.3f;
                indicator.targetTrackDuration = lifetime;
                indicator.indicatorType = AttackIndicatorComponent.IndicatorType.CenteredOnly;
                _entityManager.SetComponentData(dangerLootRayEntity, indicator);
            }
            else
            {
                if (lootRayPrefab == null) return;
                // The ray is a child of this manager, placed at the exact spawn position with
                // uniform scale lootRayScale.
                var instance = Instantiate(lootRayPrefab, transform);
                instance.transform.position = spawnPosition;
                instance.transform.localScale = Vector3.one * lootRayScale;
                // Each ray is a new instance, so the key is never a duplicate; the prop entity's
                // existence decides when the ray is removed.
                lootRayDict.Add(instance, propEntity);
            }
        }
        
        private void CheckClearLootRay()
        {
            if (lootRayDict.Count <= 0) return;
            // The loop goes by index from the end because entries are removed inside it, which a
            // foreach over the dictionary would not allow.
            for (int i = lootRayDict.Count - 1; i >= 0; i--)
            {
                var lootRay = lootRayDict.ElementAt(i);
                bool isEntityDestroyed = !_entityManager.Exists(lootRay.Value);
                
                // Rays above ground are pulled down to Y = 0 every frame, keeping X and Z.
                if (lootRay.Key.transform.position.y > 0)
                {
                    var vector3 = lootRay.Key.transform.position;
                    vector3 = new Vector3(vector3.x, 0, vector3.z);
                    lootRay.Key.transform.position = vector3;
                }

                if (isEntityDestroyed)
                {
                    lootRayDict.Remove(lootRay.Key);
                    // The ray leaves the dictionary at once but is destroyed half a second later.
                    Destroy(lootRay.Key, 0.5f);
                }
            }
        }
        
        public void HandleOnClearMap()
        {
            if (_breakPieceData.Count > 0)
            {
                foreach (var breakPiece in _breakPieceData)
                {
                    // Every recorded piece is destroyed, then the list is emptied.
                    _entityManager.DestroyEntity(breakPiece);
                }
            }
            
            _breakPieceData.Clear();
        }

        public void ProcessQuestBreakBarrel(int c)
        {
            // Forwards the count c as an EveryDayBarrelBreak event to the unlock status provider.
            _unlockStatusProvider.ProcessEvent(new CollectorEvent() { eventType = CollectorEventType.EveryDayBarrelBreak, value = c });
        }
    }
}
