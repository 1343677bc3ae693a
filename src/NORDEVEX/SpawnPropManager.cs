/*
 * Scatters props over a rectangular room, placing each one either as a GameObject under a per-prop
 * child of this transform or as an ECS entity. SpawnPropRandomInMap walks the serialized spawn
 * data and sends each entry to a noise-driven grid pass or a random-count physics pass. Both
 * passes reject spots that overlap earlier props or touch the room border, and they record
 * accepted spots in a shared list. Entity props meant for physics are first created without
 * PhysicsVelocity and queued; a coroutine three seconds later swaps each one for a fresh instance
 * of its converted prefab with zero velocity. Initialize must run, directly or through the
 * ECS-world event, before any spawning, because it creates the lists and fetches the entity
 * manager.
 */
using DG.Tweening;
using MoreMountains.Tools;
using Rewired;
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
    public class SpawnPropManager : MonoBehaviour, ISpawnPropManager
    {
        /// <summary>
        /// Margin in grid cells skipped on each side of the room by the noise pass; with the
        /// default (2, 2) and a 10 by 8 room, i runs 2..7 and j runs 2..5.
        /// </summary>
        [SerializeField] private Vector2Int jitterSpawn = new Vector2Int(2, 2);
        
        [SerializeField] private SpawnPropData _data;
        public bool Initialized { get; private set; }

        private EntityManager _entityManager;
        private IEntityPropProvider _entityPropProvider;
        private IMapGeneratorHandler _handler;

        /// <summary>
        /// Centres and radii of props placed so far, plus spots registered from outside through
        /// AddPositionToAvoidCorrupt; every overlap test reads it, and only ClearProp empties it.
        /// </summary>
        private List<PositionHadPlacedProp> _positionHadPlacedProps;
        /// <summary>
        /// Every entity created here, kept so that clearing can destroy them.
        /// </summary>
        private List<Entity> _propsEntity;
        /// <summary>
        /// Entity props created without PhysicsVelocity, each paired with the converted prefab
        /// entity that SpawnEntityPhysicsProp later instantiates in its place; the list is emptied
        /// once that swap has run.
        /// </summary>
        private List<PhysicsPropData> _propEntitiesPhysics;

        /// <summary>
        /// If the ECS world does not exist yet, setup waits for the game manager's world-created
        /// event; until then the lists are null, so AddPositionToAvoidCorrupt drops any position it
        /// is given.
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
        /// Fetches the default world's EntityManager and the prop converter from the shared
        /// container, then creates fresh empty lists; a second call would drop any tracked entities
        /// and positions.
        /// </summary>
        private void Initialize()
        {
            _entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            _entityPropProvider = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>();
            _positionHadPlacedProps = new List<PositionHadPlacedProp>();
            _propsEntity = new List<Entity>();
            _propEntitiesPhysics = new List<PhysicsPropData>();

            Initialized = true;
        }

        /// <summary>
        /// Registers a circle that later placements must keep clear of; an entry equal to one
        /// already stored is not added again, and nothing is stored before Initialize has run.
        /// </summary>
        public void AddPositionToAvoidCorrupt(Vector3 position, float radius, string propName = " ")
        {
            PositionHadPlacedProp propPosition = new PositionHadPlacedProp
            {
                position = position,
                radius = radius,
                propName = propName
            };
            if (_positionHadPlacedProps != null && !_positionHadPlacedProps.Contains(propPosition))
                _positionHadPlacedProps.Add(propPosition);
        }

        /// <summary>
        /// Optional; when set, GameObject props from noise passes whose entry has modColor enabled
        /// are handed to it after placement.
        /// </summary>
        public void AddHandler(IMapGeneratorHandler handler)
        {
            _handler = handler;
        }
        
        /// <summary>
        /// Destroys child GameObjects and tracked entities before a new spawn, but keeps the
        /// placed-position list, so spots registered through AddPositionToAvoidCorrupt before the
        /// spawn still block it.
        /// </summary>
        private void CheckClear()
        {
            if (transform.childCount > 0)
                transform.ClearChildren();

            if (_propsEntity != null && _propsEntity.Count > 0)
            {
                foreach (var propEntity in _propsEntity)
                {
                    _entityManager.DestroyEntity(propEntity);
                }
            }
        }
        
        /// <summary>
        /// Full reset: besides destroying children and entities it empties the position and entity
        /// lists; it needs Initialize to have run, since the position list is used without a null
        /// check.
        /// </summary>
        public void ClearProp()
        {
            if (transform.childCount > 0)
                transform.ClearChildren();

            if (_propsEntity != null && _propsEntity.Count > 0)
            {
                foreach (var propEntity in _propsEntity)
                {
                    _entityManager.DestroyEntity(propEntity);
                }
            }

            _positionHadPlacedProps.Clear();
            _propsEntity?.Clear();
        }

        /// <summary>
        /// mapLayout.x and .y give the room's world origin on the XZ plane and .z and .w its width
        /// and depth; roomSize gives the local span that the spawners iterate over.
        /// </summary>
        public void SpawnPropRandomInMap(float4 mapLayout, Vector2 roomSize)
        {
            CheckClear();
            
            foreach (var prop in _data.spawnData)
            {
                // Each entry gets a child named after it, created once and then reused; both
                // spawners look it up by name as the parent for GameObject instances, so entries
                // sharing a name share one child.
                if (transform.Find(prop.name) == null)
                {
                    GameObject withName = new GameObject(prop.name);
                    withName.transform.SetParent(transform);
                    withName.transform.localPosition = Vector3.zero;
                }
                
                // An entry with any other pattern only gets its empty child.
                if(prop.spawnPattern == SpawnPattern.Perlin)
                {
                    SpawnByPerlinNoise(prop, mapLayout, roomSize);
                }
                else if(prop.spawnPattern == SpawnPattern.Physics)
                {
                    SpawnPhysicsProp(prop, roomSize, mapLayout);
                }
            }
            
            // Spawners place GameObjects in local coordinates but test overlap in world
            // coordinates by adding mapLayout.x and .y, so moving this transform to that origin
            // makes the two agree.
            transform.localPosition = new Vector3(mapLayout.x, 0f, mapLayout.y);

            // Starts the delayed swap of queued entities into physics-enabled ones.
            StartCoroutine(SpawnEntityPhysicsProp());
        }
        
        /// <summary>
        /// Visits every grid cell inside the jitter margin and rolls a prefab for it. The prefab is
        /// placed when the spot clears earlier props and the border and the noise generator accepts
        /// the cell, until an optional cap is reached.
        /// </summary>
        private void SpawnByPerlinNoise(PropData propData, float4 mapLayout, Vector2 roomSize)
        {
            var noiseSetting = propData.noiseSetting;
            var propPrefabsData = propData.propPrefabsData;
            var chanceTable = new ChanceTable<int>();
            // Each prefab's chance weight maps to its index in the list, so a roll yields an index
            // into propPrefabsData.
            foreach (var prefab in propPrefabsData)
            {
                chanceTable.AddRange(prefab.chance, propPrefabsData.IndexOf(prefab));
            }

            var random = URandom.CreateSeeded();
            var noiseGenerator = new NoiseGenerator(noiseSetting);
            noiseGenerator.Init(random);
            int maxWidth = (int) roomSize.x, maxHeight = (int) roomSize.y;
            int spawnCount = 0;
            
            GameObject propParent = transform.Find(propData.name).gameObject;
            int limitNumber = 0;
            // The cap comes from the int overload of Random.Range, whose upper bound is exclusive:
            // (3, 6) gives 3, 4 or 5, while (4, 4) gives 4.
            if (propData.limitNumber != Vector2Int.zero)
            {
                limitNumber = Random.Range(propData.limitNumber.x, propData.limitNumber.y);   
            }
            // A cap of zero or less, including an unset (0, 0) range, means no limit.
            bool isLimit = limitNumber > 0;
            for (int i = jitterSpawn.x; i < maxWidth - jitterSpawn.x; i++)
            {
                for (int j = jitterSpawn.y; j < maxHeight - jitterSpawn.y; j++)
                {
                    // The prefab is rolled before any test, so a cell rejected for overlap still
                    // uses up a roll from the seeded generator.
                    var prop = propPrefabsData[chanceTable.Roll(random)];
                    var initialPos = new Vector2(i, j);
                    // Cell (5, 3) with offset (0.5, 0, 0) gives local (5.5, 0, 3); the world
                    // position adds (mapLayout.x, 0, mapLayout.y).
                    var spawnPos = new Vector3(initialPos.x, 0, initialPos.y) + (prop.offsetPosition);
                    var worldPosition = spawnPos + new Vector3(mapLayout.x, 0, mapLayout.y);
                    if (IsCorruptWithOtherPiece(worldPosition, prop.radius))
                        continue;
                    if (IsCorruptWithMap(worldPosition, prop.radius, mapLayout))
                        continue;

                    float val = 0;
                    // val receives the generator's output, but only the returned flag decides
                    // placement here.
                    if (noiseGenerator.Generate(initialPos, ref val))
                    {
                        // After the cap is reached the remaining cells are still visited, but
                        // nothing more is placed.
                        if (!isLimit || spawnCount < limitNumber)
                        {
                            // A random yaw of 0 to 180 degrees is applied on top of the offset
                            // rotation; the offset goes through Unity.Mathematics
                            // quaternion.Euler, which reads its angles in radians, unlike the yaw
                            // in degrees.
                            var rots = Quaternion.Euler(0, Random.Range(0f, 180f), 0) *
                                         (Quaternion) quaternion.Euler(prop.offsetRotation.x, prop.offsetRotation.y,
                                             prop.offsetRotation.z);
                            if (prop.instantiateEntity)
                            {
                                // Entities are not parented, so Translation, Rotation and
                                // LocalToWorld are all set to the world pose with unit scale.
                                var copy =_entityPropProvider.ConvertEntity(prop.propPrefab);

                                var getEntity = _entityManager.Instantiate(copy);
                                var pos = worldPosition;
                                _entityManager.SetComponentData(getEntity, new Translation {Value = pos});
                                _entityManager.SetComponentData(getEntity, new Rotation {Value = rots});
                                _entityManager.SetComponentData(getEntity, new LocalToWorld()
                                {
                                    Value = float4x4.TRS(pos,
                                        rots,
                                        new float3(1, 1, 1))
                                });
                                _propsEntity.Add(getEntity);
                            }
                            else
                            {
                                // GameObjects sit under the entry's child at the local position,
                                // and their name carries the world position.
                                var spawnObject = Instantiate(prop.propPrefab, propParent.transform);
                                spawnObject.transform.localPosition = spawnPos;
                                spawnObject.transform.rotation = rots;
                                spawnObject.transform.name = propData.name + " " + worldPosition;
                                if (propData.modColor && _handler != null)
                                {
                                    _handler.ProcessProp(spawnObject, in propData);
                                }
                            }

                            // Only props with a positive radius reserve space; zero-radius props
                            // may overlap each other, and their border test uses no margin.
                            if (prop.radius > 0)
                            {
                                AddPositionToAvoidCorrupt(worldPosition, prop.radius, propData.name);
                            }
                            spawnCount++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes a rolled number of attempts; each picks a prefab and a random spot at least 2
        /// units inside the room, or near an edge for the Edge pattern. An attempt that overlaps or
        /// touches the border is skipped, so fewer props than rolled may appear.
        /// </summary>
        private void SpawnPhysicsProp(PropData propData, Vector2 roomSize, float4 mapLayout)
        {
            GameObject propParent = transform.Find(propData.name).gameObject;
            var random = URandom.CreateSeeded();
            var propPrefabsData = propData.propPrefabsData;
            var chanceTable = new ChanceTable<int>();
            foreach (var prefab in propPrefabsData)
            {
                chanceTable.AddRange(prefab.chance, propPrefabsData.IndexOf(prefab));
            }
            
            // Unlike the noise pass, this range is always rolled, so (0, 0) yields zero attempts.
            int limitNumber = Random.Range(propData.limitNumber.x, propData.limitNumber.y);
            for (int i = 0; i < limitNumber; i++)
            {
                var withPropData = propData.propPrefabsData[chanceTable.Roll(random)];
                var comType = withPropData.propType;
                // A None type still uses up one attempt.
                if(comType ==  PropType.None)
                    continue;
                
                var withx = roomSize.x;
                var widthz = roomSize.y;
                var spawnObject = withPropData.propPrefab;
                var spawnPos = withPropData.offsetPosition + new Vector3(Random.Range(2f, roomSize.x - 2f), 0,  Random.Range(2f, roomSize.y-2f));

                // On each axis a coin flip picks either the band from 2+radius to 2+jitter+radius
                // on the low side or the matching band below the far side minus 2.
                if (propData.positionSpawnPattern == PositionSpawnPattern.Edge)
                {
                    var jitterSpawnNearedge = propData.jitterSpawnNearEdge;
                    var minWithX = Random.Range(2+ withPropData.radius, 2 + jitterSpawnNearedge.x + withPropData.radius);
                    var maxWithX = Random.Range(withx - 2 - jitterSpawnNearedge.x - withPropData.radius, withx - 2);
                    var minHeightZ = Random.Range(2 + withPropData.radius, 2 + jitterSpawnNearedge.y + withPropData.radius);
                    var maxHeightZ = Random.Range(widthz - 2 - jitterSpawnNearedge.y - withPropData.radius ,  widthz - 2);
                    
                    
                    int x = Random.Range(0, 2);
                    int z = Random.Range(0, 2);
                    spawnPos = withPropData.offsetPosition + new Vector3(x > 0 ? maxWithX : minWithX, 0,  z> 0 ? minHeightZ : maxHeightZ);
                    var count = 0;
                    // Retries while the spot lies in the inner region on either axis, drawing from
                    // a range near the low corner; after 100 retries the last spot is kept anyway.
                    while (
                        (spawnPos.x > 2+jitterSpawnNearedge.x + withPropData.radius && spawnPos.x < withx - jitterSpawnNearedge.x - 2 - withPropData.radius) ||
                        (spawnPos.z > 2 + jitterSpawnNearedge.y  + withPropData.radius && spawnPos.z < widthz - jitterSpawnNearedge.y  - withPropData.radius - 2)
                    )
                    {
                        count++;
                        spawnPos = withPropData.offsetPosition +
                                     new Vector3(Random.Range(2+withPropData.radius, 2+jitterSpawnNearedge.x - withPropData.radius),
                                         0,
                                         Random.Range(2+withPropData.radius,
                                             2 + jitterSpawnNearedge.y - withPropData.radius));
                        if (count >= 100)
                            break;
                    }
                }

                // Only a random yaw is used here; offsetRotation is not applied in this pass.
                var rots = Quaternion.Euler(0, Random.Range(0f, 180f), 0); 
                var worldPosition = spawnPos + new Vector3(mapLayout.x, 0, mapLayout.y);
                if (IsCorruptWithOtherPiece(worldPosition, withPropData.radius))
                    continue;
                
                if (IsCorruptWithMap(worldPosition, withPropData.radius, mapLayout))
                    continue;
                
                // The circle is reserved before spawning, so a whole pile is covered by the single
                // circle of its entry.
                if (withPropData.radius > 0)
                {
                    AddPositionToAvoidCorrupt(worldPosition, withPropData.radius, propData.name);
                }
                // A type other than Physics or Piles places nothing, even though its circle is
                // already reserved.
                switch (comType)
                {
                    case PropType.Physics:
                        SpawnPhysicsSingleProp(spawnObject, spawnPos, worldPosition, rots, withPropData.instantiateEntity, propParent.transform);
                        break;
                    case PropType.Piles:
                        SpawnPhysicsPilesOfProp(spawnObject, spawnPos, worldPosition, rots, mapLayout, withPropData.instantiateEntity, propParent.transform);
                        break;
                }
            }
        }

        /// <summary>
        /// The GameObject path uses the local position under the parent. The entity path uses the
        /// world position and strips PhysicsVelocity, then queues the instance with its converted
        /// prefab for SpawnEntityPhysicsProp.
        /// </summary>
        private void SpawnPhysicsSingleProp(GameObject prefab, Vector3 spawnPos, Vector3 worldPosition, Quaternion rots, bool instantiateEntity, Transform parentTransform)
        {
            if (instantiateEntity == false)
            {
                var spawnObject = Instantiate(prefab, parentTransform);
                spawnObject.transform.localPosition = spawnPos;
                spawnObject.transform.rotation = rots;
                spawnObject.transform.name = spawnObject.name + " " + worldPosition;
            }
            else
            {
                var copy = _entityPropProvider.ConvertEntity(prefab);
                var getEntity = _entityManager.Instantiate(copy);
         
                _entityManager.SetComponentData(getEntity, new Translation {Value = worldPosition});
                _entityManager.SetComponentData(getEntity, new Rotation {Value = rots});
                _entityManager.SetComponentData(getEntity, new LocalToWorld()
                {
                    Value = float4x4.TRS(worldPosition,
                        rots,
                        new float3(1, 1, 1))
                });
                // Without PhysicsVelocity, Unity Physics treats the body as static, so it stays
                // put until the swap.
                _entityManager.RemoveComponent<Unity.Physics.PhysicsVelocity>(getEntity);
                _propsEntity.Add(getEntity);
                
                _propEntitiesPhysics.Add
                (
                    new PhysicsPropData
                    {
                        entityNonPhysics = getEntity,
                        entityPhysicsConvert = copy
                    }
                );
            }
        } 

        /// <summary>
        /// Places each direct child of the prefab as its own prop, rotating the child's local
        /// offset by rots around the pile position; a prefab without children places nothing.
        /// </summary>
        private void SpawnPhysicsPilesOfProp(GameObject prefab, Vector3 spawnPos, Vector3 worldPosition, Quaternion rots, float4 mapLayout, bool instantiateEntity, Transform parentTransform)
        {
            if (prefab.transform.childCount > 0)
            {
                // The 0.2 lift affects only GameObject pieces; entity pieces are positioned from
                // worldPosition, which keeps its original height.
                spawnPos.y = 0.2f;
                int childCount = prefab.transform.childCount;
                for (int i = 0; i < childCount; i++)
                {
                    var piecesProp = prefab.transform.GetChild(i).gameObject;
                    // A child at local (1, 0, 0) under a 90 degree yaw ends up at worldPosition +
                    // (0, 0, -1).
                    var piecePropPos = worldPosition + rots * piecesProp.transform.localPosition;
                    var pieceRots = rots * piecesProp.transform.rotation;

                    if (instantiateEntity)
                    {
                        var copy =_entityPropProvider.ConvertEntity(piecesProp);
                        var getEntity = _entityManager.Instantiate(copy);
                        _entityManager.SetComponentData(getEntity,
                            new Translation
                            {
                                Value = piecePropPos
                            });
                        _entityManager.SetComponentData(getEntity, new Rotation {Value = pieceRots});
                        _entityManager.SetComponentData(getEntity, new LocalToWorld()
                        {
                            Value = float4x4.TRS(piecePropPos,
                                pieceRots,
                                new float3(1, 1, 1))
                        });
                        _entityManager.RemoveComponent<Unity.Physics.PhysicsVelocity>(getEntity);
                        _propsEntity.Add(getEntity);
                
                        _propEntitiesPhysics.Add
                        (
                            new PhysicsPropData
                            {
                                entityNonPhysics = getEntity,
                                entityPhysicsConvert = copy
                            }
                        );
                    }
                    else
                    {
                        var pieceSpawn = Instantiate(piecesProp, parentTransform);
                        pieceSpawn.transform.localPosition = spawnPos + rots * piecesProp.transform.localPosition;
                        // GameObject pieces keep the child's own rotation without the random yaw,
                        // unlike entity pieces, which use pieceRots.
                        pieceSpawn.transform.rotation = piecesProp.transform.rotation;
                        pieceSpawn.transform.name = pieceSpawn.name + " " + worldPosition;
                        
                    }
                }
            }
        }

        /// <summary>
        /// Two circles collide when the distance between centres is at most the sum of their radii;
        /// radii 1 and 1.5 collide at 2.5 or less. Each check scans every placed entry.
        /// </summary>
        private bool IsCorruptWithOtherPiece(Vector3 position, float radius)
        {
            if (_positionHadPlacedProps == null)
                return false;
            
            foreach (var other in _positionHadPlacedProps)
            {
                if(Vector3.Distance(position, other.position) <= other.radius + radius)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when the circle touches or crosses any room edge; with mapLayout (10, 20, 30, 40),
        /// a prop at x = 11 with radius 1 is rejected because 11 - 1 &lt;= 10.
        /// </summary>
        private bool IsCorruptWithMap(Vector3 position, float radius, float4 mapLayout)
        {
            if (position.x - radius <= mapLayout.x ||
                position.x + radius >= (mapLayout.x + mapLayout.z) ||
                position.z - radius <= mapLayout.y ||
                position.z + radius >= (mapLayout.y + mapLayout.w)
                )
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// After three seconds, replaces each queued entity that still exists with a new instance
        /// of its converted prefab at the same translation, rotation and matrix, then destroys the
        /// placeholder. Entities destroyed in the meantime, for example by ClearProp, are skipped.
        /// </summary>
        private System.Collections.IEnumerator SpawnEntityPhysicsProp()
        {
            yield return new WaitForSeconds(3f);
            if (_propEntitiesPhysics.Count > 0)
            {
                foreach (var physicsEntity in _propEntitiesPhysics)
                {
                    if (!_entityManager.Exists(physicsEntity.entityNonPhysics))
                        continue;

                    var pos = (Vector3) _entityManager.GetComponentData<Translation>(physicsEntity.entityNonPhysics).Value;
                    var rot = (Quaternion)_entityManager.GetComponentData<Rotation>(physicsEntity.entityNonPhysics).Value;
                    var rotMatrix = _entityManager.GetComponentData<LocalToWorld>(physicsEntity.entityNonPhysics).Value;
                    
                    var getEntity =  _entityManager.Instantiate(physicsEntity.entityPhysicsConvert);
                    _entityManager.SetComponentData(getEntity, new Translation {Value = pos});
                    _entityManager.SetComponentData(getEntity, new Rotation {Value = rot});
                    _entityManager.SetComponentData(getEntity, new LocalToWorld {Value = rotMatrix});
                    
                    _entityManager.AddComponent<Unity.Physics.Authoring.PhysicsBodyAuthoring>(physicsEntity.entityNonPhysics);
                    // Both linear and angular velocity start at zero, so the prop rests until
                    // something moves it.
                    _entityManager.SetComponentData(getEntity, new Unity.Physics.PhysicsVelocity()
                    {
                        Angular = Vector3.zero,
                        Linear = Vector3.zero
                    });
                    _entityManager.DestroyEntity(physicsEntity.entityNonPhysics);
                    // The replacement is tracked so that the next clear destroys it.
                    _propsEntity.Add(getEntity);
                }
                // Emptied so that a later spawn's coroutine does not process these pairs again.
                _propEntitiesPhysics.Clear();
            }
        }
    }
}
