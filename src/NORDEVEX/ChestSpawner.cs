/*
 * Spawns breakable chest entities in the ECS world at random points inside a room rectangle. Each
 * chest is paired with a GameObject collider, and while the game is in HomeZone, Update copies the
 * entity's position and rotation onto that collider every frame. Initialize runs once the ECS
 * world exists, either directly from Awake or later through TAGameManager's event. It resolves
 * services and converts the chest prefab into a single template entity, and every spawn call
 * depends on that. SpawnChestInMainRoom picks a point, nudges it until it fits the room and avoids
 * other pieces, then hands it to SpawnChest. HandleOnClearMap tears down all chests and resets the
 * count and the avoid-zones.
 */
using System.Collections.Generic;
using NORDEVEX.FSM;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using VContainer;

namespace NORDEVEX
{
    public class ChestSpawner : MonoBehaviour, IChestSpawner
    {
        private IGameStateProvider _gameStateProvider;
        private IEntityPropProvider _entityPropProvider;
        private ILevelSpawner _levelSpawner;
        private EntityPropManifest _entityPropManifest;
        private IMapGenerator _mapGenerator;
        private GameConfig _gameConfig;

        private GameObject _chestPrefab;
        private GameObject _chestColliderContainer;

        /// <summary>
        /// Also used as the fall height when SpawnChestIndicator works out the indicator's time.
        /// </summary>
        [SerializeField] private float offsetYSpawnChest = 10f; // height where chest it 's instantiate
        [SerializeField] private float offsetYSpawnChestIndicator = 0.1f; // height where chest indicator it 's instantiate
        [SerializeField] private GameObject chestColliderPrefab;
        [SerializeField] private GameObject chestIndicatorPrefab;

        private EntityManager _entityManager;
        private BlobAssetStore _blobAssetStore;
        private Entity _chestEntity; // chest converted to Entity ID (use only one instance to instantiate)

        private int _chestID;
        private Dictionary<Entity, ChestData> _chestData; // <entity instance of chest gameObject, its collider, already distorted or not?>
        private float _currentChestHealth;
        private int _currentNumberChest;
        /// <summary>
        /// Avoid-zones added through AddPositionToAvoidCorrupt and tested by both CanSpawn
        /// overloads; emptied only by HandleOnClearMap.
        /// </summary>
        private List<PositionHadPlacedProp> _positionCantSpawn = new List<PositionHadPlacedProp>();

        public Dictionary<Entity, ChestData> ChestData => _chestData;

        public int CurrentNumberChest
        {
            get => _currentNumberChest;
            set => _currentNumberChest = value;
        }

        public bool Initialized { get; private set; }

        /// <summary>
        /// When the ECS world is not ready yet, Initialize is deferred until TAGameManager raises
        /// eventEcsWorldCreated.
        /// </summary>
        private void Awake()
        {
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

        /// <summary>
        /// Sets _chestData, _entityManager and the template entity, which SpawnChest, Update and
        /// HandleOnClearMap all use, so spawning before this has run would hit unset fields.
        /// </summary>
        private void Initialize()
        {
            _entityPropManifest = Resources.Load<EntityPropManifest>("Manifests/EntityPropManifest");

            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _entityPropProvider = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>();
            // The provider is initialized here, before ConvertEntity is called on it further down.
            _entityPropProvider.Initialize();
            _levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            _mapGenerator = CoreLifetimeScope.SharedContainer.Resolve<IMapGenerator>();

            _chestPrefab = _entityPropManifest.GetPrefab(EntityPropID.Chest);
            _gameConfig = _gameStateProvider.GameConfig;

            _chestData = new Dictionary<Entity, ChestData>();

            _entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            // The prefab is converted once and SpawnChest clones this template. If the manifest
            // has no chest prefab, the template is Entity.Null and both spawn methods return early
            // on their _chestPrefab check.
            _chestEntity = _chestPrefab != null ? _entityPropProvider.ConvertEntity(_chestPrefab) : Entity.Null;
            if (_chestEntity != Entity.Null)
            {
                // Added to the template so every instantiated chest carries a
                // StatusEffectComponent.
                _entityManager.AddComponent<StatusEffectComponent>(_chestEntity);
            }

            Initialized = true;
        }

        private void OnDestroy()
        {
            _chestData.Clear();
        }

        private void Update()
        {
            if (!Initialized)
            {
                return;
            }
            // Collider syncing only happens in the HomeZone state; in other states the colliders
            // stay where they were last placed.
            if (GameStateMachine.Instance.CurrentStateID != StateID.HomeZone)
            {
                return;
            }
            UpdateChestCollider();
        }

        /// <summary>
        /// Contains uses the equality of PositionHadPlacedProp, so a zone equal to one already
        /// stored is not added again.
        /// </summary>
        public void AddPositionToAvoidCorrupt(Vector3 position, float radius, string name = " ")
        {
            PositionHadPlacedProp positionCantSpawn = new PositionHadPlacedProp()
            {
                position = position,
                radius = radius,
                propName = name
            };
            if (!_positionCantSpawn.Contains(positionCantSpawn))
            {
                _positionCantSpawn.Add(positionCantSpawn);
            }
        }

        /// <summary>
        /// Treats each zone as a sphere and rejects overlap, using full 3D distance. Example:
        /// radius 2 against a zone of radius 3 that is 4.9 away gives 4.9 &lt; 5, so the result is
        /// false.
        /// </summary>
        public bool CanSpawn(Vector3 position, float radius)
        {
            foreach (var t in _positionCantSpawn)
            {
                if (Vector3.Distance(position, t.position) < radius + t.radius)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same test, but it also reports the first blocking zone's centre. corruptPosition stays
        /// Vector3.zero when the result is true.
        /// </summary>
        public bool CanSpawn(Vector3 position, float radius, out Vector3 corruptPosition)
        {
            corruptPosition = Vector3.zero;

            foreach (var t in _positionCantSpawn)
            {
                if (Vector3.Distance(position, t.position) < radius + t.radius)
                {
                    corruptPosition = t.position;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// mapLayout is read as (min x, min z, width along x, depth along z) with a 4-unit margin.
        /// Example: (0,0,20,30) draws x from 4 to 16 and z from 4 to 26.
        /// </summary>
        public void SpawnChestInMainRoom(int numbers, Vector4 mapLayout, GameObject key = null)
        {
            if (_chestPrefab == null)
            {
                return;
            }

            // key is also the lookup into _mapGenerator.RoomsDataDict, so it must have an entry
            // there.
            if (key == null)
            {
                key = _mapGenerator.MainMapObject;
            }

            // Created only on the first call and parented to that call's key; later calls reuse
            // it.
            if (_chestColliderContainer == null)
            {
                _chestColliderContainer = new GameObject("Chest Collider Container");
                _chestColliderContainer.transform.SetParent(key.transform);
            }

            for (var i = 0; i < numbers; i++)
            {
                var position = new Vector3(UnityEngine.Random.Range(mapLayout.x + 4.0f, mapLayout.x + mapLayout.z - 4.0f), 0.0f,
                    UnityEngine.Random.Range(mapLayout.y + 4.0f, mapLayout.y + mapLayout.w - 4.0f));
                var rotation = Quaternion.Euler(0.0f, UnityEngine.Random.Range(0.0f, 360.0f), 0.0f);
                // Counts nudge steps so the loop below ends even if no valid spot is found.
                var j = 0;

                // Retries while the point is outside the margin, within 2.5 of a point already
                // recorded for the room (ignoring height), or inside an avoid-zone. A fresh random
                // point always passes the margin test, so that test only fails after nudging.
                while (!IsInRangeRoom(position, mapLayout) || IsCorruptWithOtherPiece(position, 2.5f, _mapGenerator.RoomsDataDict[key].listPositionRandomInRoom) ||
                       !CanSpawn(position, 2f))
                {
                    j++;
                    // The default nudge is one unit toward the world origin.
                    var v = Vector3.Normalize(Vector3.zero - position);
                    // If an avoid-zone blocks a point within 8 units of the room centre, the nudge
                    // heads to the (max x, min z) corner instead. For (0,0,20,30) that target is
                    // (20,0,0).
                    if (!CanSpawn(position, 2f) && IsInMiddleMap(position, mapLayout))
                    {
                        v = Vector3.Normalize(new Vector3(mapLayout.x + mapLayout.z, 0, mapLayout.y) - position);
                    }

                    position += v;

                    // After 101 steps the current point is used even if it still fails the tests.
                    if (j > 100)
                    {
                        break;
                    }
                }

                position.y = offsetYSpawnChest;
                // Recording the point makes later chests, and other pieces using this list, keep
                // 2.5 units away from it.
                _mapGenerator.RoomsDataDict[key].listPositionRandomInRoom.Add(position);
                SpawnChest(position, rotation);
            }
        }
        
        /// <summary>
        /// The centre is (x + z/2, y + w/2); for (0,0,20,30) it is (10,0,15), and the test returns
        /// true within 8 units of it.
        /// </summary>
        private bool IsInMiddleMap(Vector3 position, Vector4 mapLayout)
        {
            var mapCenterPos = new Vector3((mapLayout.x + mapLayout.x + mapLayout.z) / 2, 0.0f,
                (mapLayout.y + mapLayout.y + mapLayout.w) / 2);
            if (Vector3.Distance(mapCenterPos, position) <= 8.0f)
            {
                return true;
            }

            return false;
        }

        public void SpawnChest(Vector3 position, Quaternion rotation)
        {
            if (_chestPrefab == null)
            {
                return;
            }

            // The template's gravity factor sets the indicator's timing; GetComponentData throws
            // if the template lacks PhysicsGravityFactor.
            var physicGravityFactor = _entityManager.GetComponentData<PhysicsGravityFactor>(_chestEntity);
            SpawnChestIndicator(position, physicGravityFactor.Value);

            // The given height is discarded, so the chest always starts offsetYSpawnChest above
            // the ground.
            position = new Vector3(position.x, offsetYSpawnChest, position.z);

            var id = 0; // chest prefab ID

            var chestEntity = _entityManager.Instantiate(_chestEntity);
            _entityManager.SetComponentData(chestEntity, new Translation { Value = position });
            _entityManager.SetComponentData(chestEntity, new Rotation {Value = rotation});
            _entityManager.AddComponentData(chestEntity, new NonUniformScale() { Value = _chestPrefab.transform.localScale });

            // Leaves the NonUniformScale taken from the prefab as the instance's scale component.
            if (_entityManager.HasComponent<CompositeScale>(chestEntity))
            {
                _entityManager.RemoveComponent<CompositeScale>(chestEntity);
            }

            // hp = (level + 1) * chestHealthConfig.x + chestHealthConfig.y. Example: level 2 with
            // config (50, 100) gives 3 * 50 + 100 = 250.
            _currentChestHealth = (_levelSpawner.CurrentLevelData.level + 1) * _gameConfig.chestHealthConfig.x +
                                  _gameConfig.chestHealthConfig.y;
            var breakProp = _entityManager.GetComponentData<BreakablePropComponent>(chestEntity);
            breakProp.hp = _currentChestHealth;
            breakProp.parameters.x = id;
            _entityManager.SetComponentData(chestEntity, breakProp);

            // Parented under the main map object, not under _chestColliderContainer.
            var chestColliderObj = Instantiate(chestColliderPrefab, _mapGenerator.MainMapObject.transform);
            chestColliderObj.transform.position = position;
            chestColliderObj.transform.rotation = rotation;
            // Dictionary.Add throws on a repeated key, which a freshly instantiated entity does
            // not produce.
            _chestData.Add(chestEntity, new ChestData
            {
                chestCollider = chestColliderObj,
                hadDistorted = false
            });

            // Reset to 0 by HandleOnClearMap; the public setter lets other code change it too.
            _currentNumberChest++;
        }

        /// <summary>
        /// Converts the indicator prefab on every call. LocalToWorld is written directly, so the
        /// indicator renders at ground height right away.
        /// </summary>
        private void SpawnChestIndicator(Vector3 position, float gravityFactor)
        {
            var indicatorPos = new Vector3(position.x, offsetYSpawnChestIndicator, position.z);
            var indicatorEntity = _entityPropProvider.ConvertEntity(chestIndicatorPrefab);
            var instance = _entityManager.Instantiate(indicatorEntity);
            _entityManager.SetComponentData(instance, new Translation {Value = indicatorPos});
            _entityManager.SetComponentData(instance, new Rotation {Value = Quaternion.identity});
            _entityManager.SetComponentData(instance, new LocalToWorld
            {
                Value = float4x4.TRS(
                    indicatorPos,
                    quaternion.identity,
                    chestIndicatorPrefab.transform.localScale)
            });
            var indicatorComponent = _entityManager.GetComponentData<IndicatorComponent>(instance);
            // Example: a height of 10 with gravity factor 1 gives 10 / 9.8, about 1.02.
            indicatorComponent.time = offsetYSpawnChest / (9.8f * gravityFactor);
            _entityManager.SetComponentData(instance, indicatorComponent);
            // With the collider removed, the indicator has no physics shape.
            _entityManager.RemoveComponent<PhysicsCollider>(instance);
        }

        private void UpdateChestCollider()
        {
            if (_chestData.Count > 0)
            {
                foreach (var item in _chestData)
                {
                    // Skips chests whose entity has been destroyed or whose collider GameObject is
                    // gone; Unity's == null is also true for destroyed objects.
                    if (!_entityManager.Exists(item.Key) || item.Value.chestCollider == null)
                    {
                        continue;
                    }
                    var entityPosition = (Vector3)_entityManager.GetComponentData<Translation>(item.Key).Value;
                    var entityRotation = (Quaternion)_entityManager.GetComponentData<Rotation>(item.Key).Value;
                    _chestData[item.Key].chestCollider.transform.position = entityPosition;
                    _chestData[item.Key].chestCollider.transform.rotation = entityRotation;
                }
            }
        }

        /// <summary>
        /// Bounds are inclusive and match the random range in SpawnChestInMainRoom.
        /// </summary>
        private bool IsInRangeRoom(Vector3 position, Vector4 mapLayout)
        {
            if (position.x >= mapLayout.x + 4.0f && position.z >= mapLayout.y + 4.0f && position.x <= mapLayout.x + mapLayout.z - 4.0f && position.z <= mapLayout.y + mapLayout.w - 4.0f)
            {
                return true;
            }

            return false;
        }

        private bool IsCorruptWithOtherPiece(Vector3 position, float radius, List<Vector3> listRandomPositionInRoom)
        {
            foreach (var p in listRandomPositionInRoom)
            {
                // Copies position.y onto p so only horizontal distance counts; a point exactly at
                // radius counts as a clash.
                if (Vector3.Distance(new Vector3(p.x, position.y, p.z), position) <= radius)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Destroys every collider and chest entity, then empties the count, the dictionary and the
        /// avoid-zones. The room position lists and the collider container are left as they are.
        /// </summary>
        public void HandleOnClearMap()
        {
            if (_chestData.Count > 0)
            {
                foreach (var item in _chestData)
                {
                    Destroy(item.Value.chestCollider);
                    _entityManager.DestroyEntity(item.Key);
                }
            }

            _currentNumberChest = 0;
            _chestData.Clear();
            _positionCantSpawn.Clear();
        }
    }
}
