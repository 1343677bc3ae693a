/*
 * Builds a level's map from a LevelData: a main room plus optional extra rooms beside it. Each
 * room is first described as a grid of cells, then turned into GameObjects, ECS entities,
 * colliders, particle effects and lights. Initialize must have resolved the ECS world and the
 * services before GenerateMap runs. GenerateMap fills one RoomData per room in _roomsDataDict,
 * keyed by the room's root object, placing doors, windows, walls, floor, deep pieces and decor in
 * that order so that later passes respect earlier claims. GenerateRoomObject then instantiates
 * every room, and ClearMap removes the objects, entities, avoid data and lists before the next
 * build.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;
using Random = UnityEngine.Random;

#endregion

namespace NORDEVEX
{
    /// <summary>
    /// IsReady, SetMove and OnReady all go through the elevator controller that is picked up when
    /// an elevator floor piece is instantiated. Until a map with an elevator has been built,
    /// IsReady is false, SetMove does nothing and OnReady is never raised. The query methods near
    /// the end read only the main room's entry in _roomsDataDict.
    /// </summary>
    public class MapGenerator : MonoBehaviour, IMapGenerator, IStageController
    {
        #region Member

        
        /// <summary>
        /// Kept from the last GenerateMap call. Object generation converts the cell keys of every
        /// room, extra rooms included, with this config's tileSize. Light setup reads its mapData
        /// to pair each room with its piece data.
        /// </summary>
        private MapConfig _mapConfig;
        /// <summary>
        /// Root passed to GenerateMap. GenerateCollider adds its world position when it places the
        /// floor collider entity.
        /// </summary>
        private Transform _mapTransform;

        /// <summary>
        /// Found by type in Initialize. Its victory event is subscribed there. Its
        /// PositionAvoidSpawnEnemy list receives boxes from AddPropToAvoid and is emptied by
        /// ClearMap.
        /// </summary>
        private AutoSpawnManager _autoSpawnManager;
        /// <summary>
        /// Optional component on the same GameObject. When it is present, each render mode change
        /// re-runs ConfigureLightAllMap with the new mode.
        /// </summary>
        private DeferredRenderMode _deferredRenderMode;
        /// <summary>
        /// Converts piece prefabs into entity prefabs for major and floor pieces flagged
        /// instanEntityAndObj.
        /// </summary>
        private IEntityPropProvider _entityPropProvider;
        /// <summary>
        /// Receives the points passed to AddPositionToAvoidCorrupt for the elevator footprint and
        /// for pieces flagged avoidInstanCorrupt.
        /// </summary>
        private ISpawnPropManager _spawnPropManager;
        /// <summary>
        /// Gets the same avoidInstanCorrupt points as the spawn prop manager, but not the elevator
        /// footprint points.
        /// </summary>
        private IChestSpawner _chestSpawner;
        /// <summary>
        /// Set up on the map root at the end of GenerateMap. ClearMap tells it to clear all lights.
        /// </summary>
        private ILightEffectManager _lightEffectManager;

        /// <summary>
        /// Optional. When unset, GenerateCollider makes no floor collider.
        /// </summary>
        [SerializeField] private GameObject floorColliderPrefab;

        /// <summary>
        /// Optional. One prefab is instanced four times around the main room, once per side. When
        /// unset, no side colliders are made.
        /// </summary>
        [SerializeField] private GameObject outSideColliderPrefab;

        /// <summary>
        /// Set when an elevator floor piece is instantiated and reset to null by ClearMap. IsReady
        /// and SetMove read it.
        /// </summary>
        private ElevatorController _elevatorController;

        /// <summary>
        /// Taken from the default injection world in Initialize. It instantiates, places and
        /// destroys every entity this class creates.
        /// </summary>
        private EntityManager _entityManager;
        /// <summary>
        /// Created in Initialize and disposed in OnDestroy. Collider conversion settings are built
        /// on it, so it must outlive every collider conversion.
        /// </summary>
        private BlobAssetStore _blobAssetStore;
        /// <summary>
        /// Gets obstacle boxes through AddPropInRoom for pieces flagged enemyAvoid. RemovePropAvoid
        /// removes them again using the same id, 0.
        /// </summary>
        private VectorFieldSystem _vectorFieldSystem;

        /// <summary>
        /// One RoomData per room, keyed by the room's root object. GenerateMap replaces it with a
        /// new dictionary whose first entry is the main room; extra rooms follow in extraMapDatas
        /// order.
        /// </summary>
        private Dictionary<GameObject, RoomData> _roomsDataDict = new Dictionary<GameObject, RoomData>();
        /// <summary>
        /// Materials copied for minor pieces that have useInstanceMaterial set. ClearMap destroys
        /// each one and empties the list.
        /// </summary>
        private readonly List<Material> _instancedMaterials = new List<Material>();
        /// <summary>
        /// Collider objects from the latest GenerateCollider call. That call replaces the list
        /// rather than appending to it, and the objects are children of the room transform passed
        /// to it.
        /// </summary>
        private List<GameObject> _colliderOutSide = new List<GameObject>();
        /// <summary>
        /// Entities converted from those colliders. ClearMap destroys them.
        /// </summary>
        private List<Entity> _colliderOutSideEntity = new List<Entity>();
        /// <summary>
        /// Entities instantiated for major and floor pieces flagged instanEntityAndObj. ClearMap
        /// destroys them.
        /// </summary>
        private readonly List<Entity> _propEntities = new List<Entity>();
        /// <summary>
        /// Root of the main room. Its entry in _roomsDataDict is the one the query methods read.
        /// ClearMap leaves this field unchanged.
        /// </summary>
        private GameObject _mainMapObj;
        /// <summary>
        /// One entry per extra room processed by the current GenerateMap, holding its side and its
        /// tile counts before any side scaling. Only ClearMap empties it, so entries from an
        /// earlier build stay until then.
        /// </summary>
        private readonly List<RoomSizeData> _roomSizeData = new List<RoomSizeData>();
        
        /// <summary>
        /// Optional. When set, it receives each instantiated major piece and floor piece. Minor
        /// pieces and free-standing decor are not passed to it.
        /// </summary>
        private IMapGeneratorHandler _handler;

        #endregion


        #region Properties

        /// <summary>
        /// Returns the live dictionary. GenerateMap assigns a new one, so a reference kept from
        /// before that call still points at the old rooms.
        /// </summary>
        public Dictionary<GameObject, RoomData> RoomsDataDict => _roomsDataDict;

        public GameObject MainMapObject => _mainMapObj;

        #endregion

        #region Cached

        #endregion

        #region Events

        /// <summary>
        /// Invoked directly rather than with ?.Invoke. At least one handler must therefore be
        /// attached before GenerateMap places a floor piece flagged instanEntityAndObj.
        /// </summary>
        public event Action<Entity, FloorPiece> OnEntityInitiated;
        /// <summary>
        /// Raised when the elevator controller raises its own OnReady. The forwarding handler is
        /// attached when the elevator floor piece is instantiated.
        /// </summary>
        public event Action                     OnReady;

        #endregion

        #region IGameInitializer

        /// <summary>
        /// Becomes true at the end of Initialize. Awake skips initialization when it is already
        /// true.
        /// </summary>
        public bool Initialized { get; private set; }

        #endregion

        #region Monobehaviour

        /// <summary>
        /// Initialize needs the default ECS world. When TAGameManager reports that the world is not
        /// yet created, the call is deferred to its eventEcsWorldCreated event.
        /// </summary>
        private void Awake()
        {
            if (Initialized == false)
            {
                if (TAGameManager.Instance.IsECSWorldInitialized)
                {
                    Initialize();
                }
                else
                {
                    // Initialize itself is attached to the event, so it runs with no arguments
                    // once the world has been created.
                    TAGameManager.Instance.eventEcsWorldCreated += Initialize;
                }
            }
        }

        #endregion

        #region IGameInitializer

        /// <summary>
        /// Caches the spawn manager, the optional render mode component, the ECS entity manager and
        /// vector field system, and four services resolved from CoreLifetimeScope.SharedContainer.
        /// It then subscribes to the victory and render mode events. Initialized is set last, after
        /// every field is filled.
        /// </summary>
        private void Initialize()
        {
            Debug.Log("Map Generator Initialize.");
            // Takes the first AutoSpawnManager found. OnDestroy and ClearMap use it without a null
            // check, so one must exist in the scene.
            _autoSpawnManager    = FindObjectOfType<AutoSpawnManager>();
            _deferredRenderMode  = GetComponent<DeferredRenderMode>();
            _entityManager       = World.DefaultGameObjectInjectionWorld.EntityManager;
            _blobAssetStore      = new BlobAssetStore();
            // GetOrCreateSystem returns the world's existing VectorFieldSystem if there is one,
            // and creates it otherwise.
            _vectorFieldSystem   = World.DefaultGameObjectInjectionWorld.GetOrCreateSystem<VectorFieldSystem>();
            // The four services come from the shared VContainer container, so they must be
            // registered there before this runs.
            _entityPropProvider  = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>();
            _spawnPropManager    = CoreLifetimeScope.SharedContainer.Resolve<ISpawnPropManager>();
            _chestSpawner        = CoreLifetimeScope.SharedContainer.Resolve<IChestSpawner>();
            _lightEffectManager  = CoreLifetimeScope.SharedContainer.Resolve<ILightEffectManager>();
            
            _autoSpawnManager.eventVictory += HandleOnVictory;
            // Unity's overloaded bool test is false when the component is missing or has been
            // destroyed.
            if (_deferredRenderMode)
            {
                // After a map exists, each render mode change turns lights on or off again in
                // every room.
                _deferredRenderMode.OnChangeDeferredRenderMode += ConfigureLightAllMap;
            }
            Initialized = true;
        }
        
        /// <summary>
        /// Reverses Initialize: both subscriptions are removed and the BlobAssetStore is disposed.
        /// </summary>
        private void OnDestroy()
        {
            if (_deferredRenderMode)
            {
                _deferredRenderMode.OnChangeDeferredRenderMode -= ConfigureLightAllMap;
            }
            _autoSpawnManager.eventVictory -= HandleOnVictory;
            // Disposing the store releases the blob data that collider conversion created through
            // it.
            _blobAssetStore.Dispose();
        }
        
        #endregion

        #region Help Ganerte Map

        /// <summary>
        /// Centre of the main room in x and z, found from its offset and half its size. roomSize.y
        /// is the z extent, and y is fixed at 0 whatever offsetPosition.y is. Example: offset (10,
        /// 2, 20) and roomSize (40, 24) give (30, 0, 32).
        /// </summary>
        public Vector3 GetMapCenter(MapConfig mapConfig)
        {
            return new Vector3(mapConfig.offsetPosition.x + mapConfig.roomSize.x / 2f,0,mapConfig.offsetPosition.z + mapConfig.roomSize.y / 2f);
        }

        private void GenerateEnvironmentFX(EnvironmentEffectConfig envFx, Transform mapTransform, MapConfig mapConfig)
        {
            // The effect is parented to the map root, not to a room, so it is cleared with the
            // root's children.
            var go = Instantiate(envFx.prefab,mapTransform);
            go.transform.position = GetMapCenter(mapConfig);
            var particle = go.GetComponent<ParticleSystem>();
            // The covered area is the main room grown by the padding on each axis. Example:
            // roomSize (40, 24) with padding 10 gives 50 by 34.
            var envX = mapConfig.roomSize.x + envFx.padding;
            var envZ = mapConfig.roomSize.y + envFx.padding;
            // ParticleSystem modules are views onto the system, so setting scale on this local
            // copy changes the particle system without assigning the module back.
            var shape = particle.shape;
            shape.scale = new Vector3(envX, envZ, 5);
            var emission = particle.emission;
            // Emission scales with the covered area so density stays the same for any room size.
            // With the 50 by 34 example and particleRate 0.1, the rate is 170.
            emission.rateOverTime = new ParticleSystem.MinMaxCurve(envFx.particleRate * envX * envZ);
        }

        /// <summary>
        /// GenerateMap clears nothing itself, and only ClearMap empties _roomSizeData, so ClearMap
        /// must run between two builds. A single URandom is created here and shared by every room,
        /// so the set, door, window, floor and decor rolls run on in one sequence. Some steps draw
        /// from UnityEngine.Random instead and do not follow that sequence.
        /// </summary>
        public void GenerateMap(LevelData levelData, Transform mapTransform)
        {
            // Setup data
            MapConfig mapConfig = levelData.mapData;
            // Stored for object generation and light setup, which run after this method has chosen
            // every size.
            _mapConfig = mapConfig;
            _mapTransform = mapTransform;

            // Init URandom
            URandom uRandom = new URandom();

            // Setup 1 : Generate Main Map data
            MapPiecesData mainMapData = mapConfig.mapData.mainMapData;

            // roomSize and tileSize are integers here, so the division truncates before
            // FloorToInt. Example: roomSize (42, 24) with tileSize 4 gives width 10 and lenght 6.
            // The grid then spans keys 0..10 by 0..6, with x 10 and y 6 as edge rows.
            int width  = Mathf.FloorToInt((float)(mapConfig.roomSize.x / mapConfig.tileSize));
            int lenght = Mathf.FloorToInt((float)(mapConfig.roomSize.y / mapConfig.tileSize));

            // Setup main map Object
            _mainMapObj                   = new GameObject("Main " + mainMapData.mapName + ", Size: (" + width + ", " + lenght + ")");
            // The main room is placed by world position at offsetPosition, under the map root.
            _mainMapObj.transform.SetParent(mapTransform);
            _mainMapObj.transform.position = mapConfig.offsetPosition;

            // RoomData holds the cell grid, the free-standing decor points, the list of cells
            // claimed by major pieces, a spare position list and the instantiated floor objects.
            // Every collection starts empty.
            _roomsDataDict = new Dictionary<GameObject, RoomData>
            {
                {
                    _mainMapObj, new RoomData
                    {
                        positionData                    = new Dictionary<Vector3, PositionData>(),
                        decorRandomInsideRoomPositionData = new Dictionary<Vector3, PositionData>(),
                        listPositionHavePlacedMajorPiece = new List<Vector3>(),
                        listPositionRandomInRoom         = new List<Vector3>(),
                        activeObjects                   = new Dictionary<PieceKey, GameObject>()
                    }
                }
            };

            // Init RoomData for Main map
            int mainSetID = GetRandomIDDataSet(uRandom, mainMapData);
            // A rolled set ID that the pieces data does not contain falls back to set 0.
            mainSetID     = mainMapData.ContainSetData(mainSetID) ? mainSetID : 0;

            Debug.Log("Main Map Data Set ID " + mainSetID);
            // The order matters: the grid must exist before pieces can claim cells, and the pieces
            // must be placed before pruning.
            InitRoomPositionData(_mainMapObj, width, lenght, mapConfig.numbersHeight, mapConfig.numbersDeep);
            GeneratePiecesPositionData(_mainMapObj, mainMapData, mainSetID, width, lenght, mapConfig.numbersDeep, mapConfig.tileSize, uRandom);
            // Pruning runs last, so that only cells with content reach object generation. Only the
            // main room gets colliders, built right after its grid; extra rooms get none.
            RemoveKeyHaveNoData(_mainMapObj);
            
            // Generate Collider
            GenerateCollider(_mainMapObj.transform,mapConfig.roomSize.x, mapConfig.roomSize.y);


            // Generate Surrounding Map
            // Setup 2: Generate RoomData for Extra pieces
            if (mapConfig.mapData.extraMapDatas.Count > 0)
            {
                // Each extra room is sized, placed beside the main room according to its side, and
                // then filled with the same three steps as the main room.
                for (int i = 0; i < mapConfig.mapData.extraMapDatas.Count;  i++)
                {
                    // Setup RoomData
                    EnvironmentMapData environmentMapData = mapConfig.mapData.extraMapDatas[i];
                    
                    // Each extra room's piece data, tile size, heights and offset come from its
                    // own entry, independent of the main room's data.
                    MapPiecesData extraPiecesData = environmentMapData.extraMapData;

                    // A random size draws each axis from UnityEngine.Random between the configured
                    // minimum and maximum, so uRandom's sequence does not reproduce it. Otherwise
                    // the main room's size is used.
                    Vector2 roomSizeExtraPiece = environmentMapData.randomSize
                        ? new Vector2(Random.Range(environmentMapData.minRoomSize.x, environmentMapData.maxRoomSize.x), Random.Range(environmentMapData.minRoomSize.y, environmentMapData.maxRoomSize.y))
                        : mapConfig.roomSize;

                    // Width copies the main room's tile count only when scaleSize is off and
                    // scaleFollowMainMapSizeX is on. Otherwise it is the chosen size divided by
                    // this room's own tileSize; for example, 20 / 4 gives 5.
                    width  = environmentMapData.scaleSize == false && environmentMapData.scaleFollowMainMapSizeX
                        ? Mathf.FloorToInt((float)(mapConfig.roomSize.x / mapConfig.tileSize))
                        : Mathf.FloorToInt(roomSizeExtraPiece.x / environmentMapData.tileSize);
                    // Lenght follows the same rule, using scaleFollowMainMapSizeZ and the size's y
                    // axis, which is world z.
                    lenght = environmentMapData.scaleSize == false && environmentMapData.scaleFollowMainMapSizeZ
                        ? Mathf.FloorToInt((float)(mapConfig.roomSize.y / mapConfig.tileSize))
                        : Mathf.FloorToInt(roomSizeExtraPiece.y / environmentMapData.tileSize);

                    // Recorded before the side-specific scaling below, so a Left or Right entry
                    // holds its unscaled tile counts.
                    _roomSizeData.Add(new RoomSizeData
                    {
                        side     = environmentMapData.side,
                        roomSize = new Vector2Int(width, lenght)
                    });

                    // Setup extra map Object
                    GameObject extraSideMapObj =
                        new GameObject("Extra " + extraPiecesData.mapName + " " + environmentMapData.side + ", Size: (" + width + ", " + lenght + ")");

                    // Parented under the map root beside the main room, not inside it. Its world
                    // position is set further down.
                    extraSideMapObj.transform.SetParent(mapTransform);

                    _roomsDataDict.Add(extraSideMapObj,
                        new RoomData
                        {
                            positionData                    = new Dictionary<Vector3, PositionData>(),
                            decorRandomInsideRoomPositionData = new Dictionary<Vector3, PositionData>(),
                            listPositionHavePlacedMajorPiece = new List<Vector3>(),
                            listPositionRandomInRoom         = new List<Vector3>(),
                            activeObjects                   = new Dictionary<PieceKey, GameObject>()
                        });
                    
                    // Setup Position
                    Vector3 position = mapConfig.offsetPosition;

                    // Grid x runs along world x and grid y along world z. Up rooms therefore sit
                    // before the main room in x, Down rooms after it, Left rooms before it in z,
                    // and Right rooms after it.
                    switch (environmentMapData.side)
                    {
                        case PlacePosition.Up:
                            // The Up room ends where the main room starts in x and is centred on
                            // it in z. Example: roomSize.y 24, lenght 4 and tileSize 4 give a z
                            // offset of 12 - 8 = 4, so the room spans z 4..20.
                            position = mapConfig.offsetPosition
                                       + new Vector3(-(width * environmentMapData.tileSize),
                                           0,
                                           mapConfig.roomSize.y / 2f
                                           - (lenght * environmentMapData.tileSize) / 2f);

                            // With scaleSize set, the room is stretched along z over the main room
                            // and the Left and Right rooms.
                            if (environmentMapData.scaleSize)
                            {
                                // Only Left and Right entries already added to _roomSizeData can
                                // be found here, so those sides must come earlier than Up in
                                // extraMapDatas.
                                RoomSizeData leftMapSizeData  = _roomSizeData.Find(x => x.side == PlacePosition.Left);
                                RoomSizeData rightMapSizeData = _roomSizeData.Find(x => x.side == PlacePosition.Right);

                                int newRoomSizeLeftX  = leftMapSizeData.roomSize.y;
                                int newRoomSizeRightX = rightMapSizeData.roomSize.y;
                                // Example: main roomSize.y 24 and tileSize 4, with Left and Right
                                // rooms 3 tiles long, give 6 + 3 + 3 = 12 tiles. The unscaled
                                // start is z 0; moving back 3 tiles puts it at z -12. The room
                                // then spans -12..36, covering Left (-12..0), main (0..24) and
                                // Right (24..36).
                                lenght = mapConfig.roomSize.y / environmentMapData.tileSize + newRoomSizeLeftX + newRoomSizeRightX;

                                // The name is rebuilt because lenght changed after the object was
                                // created.
                                extraSideMapObj.name = "Extra " + extraPiecesData.mapName + " " + environmentMapData.side + ", Size: (" + width + ", " + lenght + ")";
                                
                                position.z -= newRoomSizeLeftX * environmentMapData.tileSize;
                            }

                            break;

                        case PlacePosition.Down:

                            // The Down room starts at x = roomSize.x, after the main room, and is
                            // centred on it along z.
                            position = mapConfig.offsetPosition
                                       + new Vector3(mapConfig.roomSize.x, 0, mapConfig.roomSize.y / 2f - (lenght * environmentMapData.tileSize) / 2f);
                            
                            // Lenght grows to cover the main room plus the Left and Right rooms,
                            // computed as in the Up case.
                            if (environmentMapData.scaleSize)
                            {
                                RoomSizeData leftMapSizeData  = _roomSizeData.Find(x => x.side == PlacePosition.Left);
                                RoomSizeData rightMapSizeData = _roomSizeData.Find(x => x.side == PlacePosition.Right);

                                int newRoomSizeLeftX  = leftMapSizeData.roomSize.y;
                                int newRoomSizeRightX = rightMapSizeData.roomSize.y;
                                
                                lenght = mapConfig.roomSize.y / environmentMapData.tileSize + newRoomSizeLeftX + newRoomSizeRightX;
                                
                                extraSideMapObj.name = "Extra " + extraPiecesData.mapName + " " + environmentMapData.side + ", Size: (" + width + ", " + lenght + ")";

                                position.z = -(newRoomSizeLeftX * 4) - mapConfig.roomSize.y / 2f;
                            }

                            break;
                        case PlacePosition.Right:

                            // The Right room starts where the main room ends in z and is centred
                            // on it in x. Example: roomSize.x 40, width 10 and tileSize 4 give an
                            // x offset of 20 - 20 = 0.
                            position = mapConfig.offsetPosition + new Vector3(mapConfig.roomSize.x / 2f - (width * environmentMapData.tileSize) / 2f, 0, mapConfig.roomSize.y);

                            // Here scaling stretches the room along x over the Up, main and Down
                            // rooms. The Up and Down configs are read from mapData rather than
                            // _roomSizeData, so their order in extraMapDatas does not matter.
                            if (environmentMapData.scaleSize)
                            {
                                EnvironmentMapData mapUpScaleData   = mapConfig.mapData.GetExtraMapDataBySide(PlacePosition.Up);
                                EnvironmentMapData mapDownScaleData = mapConfig.mapData.GetExtraMapDataBySide(PlacePosition.Down);

                                // A random-size Up or Down room counts at its configured maximum
                                // x, not at the size actually rolled. A fixed-size one counts as
                                // the main room's x.
                                int newRoomSizeUpX   = mapUpScaleData.randomSize ? mapUpScaleData.maxRoomSize.x : mapConfig.roomSize.x;
                                int newRoomSizeDownX = mapDownScaleData.randomSize ? mapDownScaleData.maxRoomSize.x : mapConfig.roomSize.x;

                                // Example: roomSize.x 40 with fixed Up and Down rooms gives (40 +
                                // 40 + 40) / 4 = 30 tiles. The x start moves from 0 back by 40, so
                                // the 30 tiles run from x -40 to 80, covering Up, main and Down.
                                width = (mapConfig.roomSize.x + newRoomSizeUpX + newRoomSizeDownX) / environmentMapData.tileSize;

                                position.x -= newRoomSizeUpX;
                            }

                            break;
                        case PlacePosition.Left:
                            // The Left room ends where the main room starts in z, at minus its own
                            // length, and is centred in x like the Right room.
                            position = mapConfig.offsetPosition + new Vector3(mapConfig.roomSize.x / 2f - (width * environmentMapData.tileSize) / 2f, 0, -lenght * environmentMapData.tileSize);

                            // Scaling works exactly as for the Right room, widening the room and
                            // shifting it back by the Up room's x size.
                            if (environmentMapData.scaleSize)
                            {
                                EnvironmentMapData mapUpScaleData   = mapConfig.mapData.GetExtraMapDataBySide(PlacePosition.Up);
                                EnvironmentMapData mapDownScaleData = mapConfig.mapData.GetExtraMapDataBySide(PlacePosition.Down);

                                int newRoomSizeUpX   = mapUpScaleData.randomSize ? mapUpScaleData.maxRoomSize.x : mapConfig.roomSize.x;
                                int newRoomSizeDownX = mapDownScaleData.randomSize ? mapDownScaleData.maxRoomSize.x : mapConfig.roomSize.x;

                                width = (mapConfig.roomSize.x + newRoomSizeUpX + newRoomSizeDownX) / environmentMapData.tileSize;

                                position.x -= newRoomSizeUpX;
                            }

                            break;
                    }

                    // Setup RoomData
                    position              += environmentMapData.offsetPosition;
                    // The per-room offset from the config has been added after side placement,
                    // whichever side it is. Like the main room's position, the result is a world
                    // position.
                    extraSideMapObj.transform.position = position;

                    // Each extra room rolls its own piece set from the shared uRandom, with the
                    // same fallback to set 0.
                    int extraSetID = GetRandomIDDataSet(uRandom, extraPiecesData);
                    extraSetID     = extraPiecesData.ContainSetData(extraSetID) ? extraSetID : 0;
                    InitRoomPositionData(extraSideMapObj, width, lenght, environmentMapData.numbersHeight, environmentMapData.numbersDeep);
                    // The grid uses this room's own tileSize, numbersHeight and numbersDeep.
                    // Object generation later uses the main config's tileSize.
                    GeneratePiecesPositionData(extraSideMapObj, extraPiecesData, extraSetID, width, lenght, environmentMapData.numbersDeep, environmentMapData.tileSize, uRandom);
                    RemoveKeyHaveNoData(extraSideMapObj);
                }
                
            }


            // Generate Object
            foreach (GameObject map in _roomsDataDict.Keys)
            {
                // Objects are built only after every room's grid is complete, walking the rooms in
                // dictionary order.
                GenerateRoomObject(map.transform);
            }


            // Each effect is sized and centred on the main room, whatever extra rooms exist.
            foreach (var envFx in _mapConfig.mapData.environmentEffects)
            {
                GenerateEnvironmentFX(envFx, mapTransform, mapConfig);
            }
            
            // Passes true, so lights are switched on and thinned by chance whatever the current
            // render mode is. A later render mode change applies the actual mode.
            ConfigureLightAllMap(true);

            // Runs after the room objects exist and covers the whole map root.
            _lightEffectManager.InitializeLightEffects(mapTransform);
        }

        /// <summary>
        /// mapTransform is a room's root (the main room, in GenerateMap), and the sizes are that
        /// room's world extents. Each collider is instanced as a GameObject and also converted into
        /// an entity in the default world through the shared BlobAssetStore.
        /// </summary>
        private void GenerateCollider(Transform mapTransform, float roomSizeX, float roomSizeZ)
        {
            // The lists are replaced, so ClearMap later destroys only the entities from the latest
            // set of colliders.
            _colliderOutSide       = new List<GameObject>();
            _colliderOutSideEntity = new List<Entity>();
            // Settings come from the default injection world, so converted entities land in the
            // same world the entity manager controls.
            GameObjectConversionSettings settings = GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, _blobAssetStore);

            if (floorColliderPrefab != null)
            {
                var floorColliderObj = Instantiate(floorColliderPrefab, mapTransform);
                // Centred on the room in x and z and scaled to its size. Height and thickness are
                // taken from the prefab.
                floorColliderObj.transform.localPosition = new Vector3(roomSizeX / 2, floorColliderPrefab.transform.position.y, roomSizeZ / 2);
                floorColliderObj.transform.localScale    = new Vector3(roomSizeX, floorColliderPrefab.transform.localScale.y, roomSizeZ);
                floorColliderObj.transform.name          = "Floor Collider";
                
                // Conversion creates an entity copy; the GameObject stays in the scene as well.
                Entity floorColliderEntity = GameObjectConversionUtility.ConvertGameObjectHierarchy(floorColliderObj, settings);
                
                // The entity's Translation is the map root position, the room position and the
                // collider's local offset added together.
                var tempPosition = _mapTransform.position + mapTransform.position + floorColliderObj.transform.localPosition;
                
                _entityManager.SetComponentData(floorColliderEntity, new Translation() { Value = tempPosition });
                // NonUniformScale carries the room-sized scale over to the entity.
                _entityManager.AddComponentData(floorColliderEntity, new NonUniformScale() { Value = floorColliderObj.transform.localScale });

                _colliderOutSide.Add(floorColliderObj);
                _colliderOutSideEntity.Add(floorColliderEntity);
            }

            // The same prefab is placed one room-length beyond each side, scaled to the room's
            // size and 10 units tall. Example for a 40 by 24 room: Up is centred at local (-20, 0,
            // 12), Down at (60, 0, 12), Left at (20, 0, -12) and Right at (20, 0, 36).
            if (outSideColliderPrefab != null)
            {
                var upSideColliderObj = Instantiate(outSideColliderPrefab, mapTransform);
                upSideColliderObj.transform.localPosition = new Vector3(-roomSizeX / 2, 0, roomSizeZ / 2);
                upSideColliderObj.transform.localScale    = new Vector3(roomSizeX, 10f, roomSizeZ);
                upSideColliderObj.transform.name          = "Up Side Collider";
                
                // The side entities keep the transform produced by conversion. No Translation is
                // written for them.
                Entity upSideColliderEntity = GameObjectConversionUtility.ConvertGameObjectHierarchy(upSideColliderObj, settings);

                var downSideColliderObj = Instantiate(outSideColliderPrefab, mapTransform);
                downSideColliderObj.transform.localPosition = new Vector3(roomSizeX + roomSizeX / 2, 0, roomSizeZ / 2);
                downSideColliderObj.transform.localScale    = new Vector3(roomSizeX, 10, roomSizeZ);
                downSideColliderObj.transform.name          = "Down Side Collider";
                
                Entity downSideColliderEntity = GameObjectConversionUtility.ConvertGameObjectHierarchy(downSideColliderObj, settings);

                var leftSideColliderObj = Instantiate(outSideColliderPrefab, mapTransform);
                leftSideColliderObj.transform.localPosition = new Vector3(roomSizeX / 2, 0, -roomSizeZ / 2);
                leftSideColliderObj.transform.localScale    = new Vector3(roomSizeX, 10, roomSizeZ);
                leftSideColliderObj.transform.name          = "Left Side Collider";
                
                Entity leftSideColliderEntity = GameObjectConversionUtility.ConvertGameObjectHierarchy(leftSideColliderObj, settings);

                var rightSideColliderObj = Instantiate(outSideColliderPrefab, mapTransform);
                rightSideColliderObj.transform.localPosition = new Vector3(roomSizeX / 2, 0, roomSizeZ + roomSizeZ / 2);
                rightSideColliderObj.transform.localScale    = new Vector3(roomSizeX, 10, roomSizeZ);
                rightSideColliderObj.transform.name          = "Right Side Collider";
                
                Entity rightSideColliderEntity = GameObjectConversionUtility.ConvertGameObjectHierarchy(rightSideColliderObj, settings);
                
                // Objects and entities are added in the same order: Up, Down, Left, Right.
                _colliderOutSide.Add(upSideColliderObj);
                _colliderOutSide.Add(downSideColliderObj);
                _colliderOutSide.Add(leftSideColliderObj);
                _colliderOutSide.Add(rightSideColliderObj);

                _colliderOutSideEntity.Add(upSideColliderEntity);
                _colliderOutSideEntity.Add(downSideColliderEntity);
                _colliderOutSideEntity.Add(leftSideColliderEntity);
                _colliderOutSideEntity.Add(rightSideColliderEntity);
            }
        }
        
        

        /// <summary>
        /// Weights each set entry by its chance, rolls an index with uRandom and returns that
        /// entry's setID. IndexOf supplies the stored index, so when two entries compare equal, the
        /// first one's index is used for both.
        /// </summary>
        private int GetRandomIDDataSet(URandom uRandom, MapPiecesData mapPiecesData)
        {
            ChanceTable<int>         chanceTable = new ChanceTable<int>();
            List<DataSetChance> dataSetChance = mapPiecesData.setChanceData;

            foreach (DataSetChance dataChance in dataSetChance)
            {
                chanceTable.AddRange(dataChance.chance, dataSetChance.IndexOf(dataChance));
            }

            return mapPiecesData.setChanceData[chanceTable.Roll(uRandom)].setID;
        }

        /// <summary>
        /// Creates every cell the room can use: x 0..width and y 0..lenght inclusive, heights
        /// 0..height inclusive, and deep layers -1..-deep. Example: width 10, lenght 6, height 3
        /// and deep 3 give 11 × 7 × 7 = 539 cells. A room missing from _roomsDataDict is left
        /// alone. Add throws on a repeated key, so this runs once per room.
        /// </summary>
        private void InitRoomPositionData(GameObject key, int width, int lenght, int height, int deep)
        {
            if (_roomsDataDict.ContainsKey(key))
            {
                RoomData roomData = _roomsDataDict[key];
                for (int x = 0; x <= width; x++)
                {
                    for (int y = 0; y <= lenght; y++)
                    {
                        for (int z = 0; z <= height; z++)
                        {
                            // Each cell starts with an unplaced Corrupt major piece that has no
                            // prefab, a Center side and a default transform, plus an empty minor
                            // piece list. Its floor piece is left at the default value.
                            roomData.positionData.Add(new Vector3(x, y, z),
                                new PositionData
                                {
                                    majorPiece = new MajorPiece
                                    {
                                        pieceID = PieceID.Corrupt,
                                        piecePrefab = null,
                                        placed = false,
                                        side = PlacePosition.Center,
                                        transformData = new TransformData
                                        {
                                            offsetPosition = Vector3.zero,
                                            offsetRotate = Vector3.zero,
                                            randomRotate = Vector3.zero,
                                            scale = Vector3.one,
                                            enemyAvoid = false,
                                            avoidSpawnEnemy = false,
                                            blockShape = BlockShape.Square
                                        },
                                        placeOption = PlaceOption.ApplyPlacePosition,
                                        decorPlaceOptionType = new List<DecorPlaceOptionType>()
                                    },
                                    minorPieces = new List<MinorPiece>()
                                });

                        }

                        // Deep layers use negative heights, so they never share keys with wall
                        // heights.
                        for (int z = -1; z >= -deep; z--)
                        {
                            roomData.positionData.Add(new Vector3(x, y, z),
                                new PositionData
                                {
                                    majorPiece = new MajorPiece
                                    {
                                        pieceID = PieceID.Corrupt,
                                        piecePrefab = null,
                                        placed = false,
                                        side = PlacePosition.Center,
                                        transformData = new TransformData
                                        {
                                            offsetPosition = Vector3.zero,
                                            offsetRotate = Vector3.zero,
                                            randomRotate = Vector3.zero,
                                            scale = Vector3.one,
                                            enemyAvoid = false,
                                            avoidSpawnEnemy = false,
                                            blockShape = BlockShape.Square
                                        },
                                        placeOption = PlaceOption.ApplyPlacePosition,
                                        decorPlaceOptionType = new List<DecorPlaceOptionType>()
                                    },
                                    minorPieces = new List<MinorPiece>()
                                });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the chosen set's wall heights, then fills the grid in a fixed order: doors,
        /// windows, walls, floor, deep pieces, decor. Doors and windows record their cells in
        /// listPositionHavePlacedMajorPiece, and the wall pass skips those cells. Running the walls
        /// first would cover every door and window spot.
        /// </summary>
        private void GeneratePiecesPositionData(GameObject key, MapPiecesData mapPiecesData, int dataSetID, int width, int lenght, int deep, int tileSize, URandom uRandom)
        {
            if (_roomsDataDict.ContainsKey(key))
            {
                RoomData roomData = _roomsDataDict[key];

                // Get number Height of Wall
                bool   haveWallUp                  = mapPiecesData.ContainID(PieceID.WallUp);
                // Wall presence is tested per side, and each side is later filled on its own.
                bool   haveWallDown                = mapPiecesData.ContainID(PieceID.WallDown);
                bool   haveWallLeft                = mapPiecesData.ContainID(PieceID.WallLeft);
                bool   haveWallRight               = mapPiecesData.ContainID(PieceID.WallRight);
                // A side without a wall piece gets height 0. That later means no doors, windows or
                // edge decor on that side.
                int numberHeightWallUp             = haveWallUp ? mapPiecesData.GetPieceDataByID(PieceID.WallUp).GetPiecePrefabDataSet(dataSetID).numbersHeight : 0;
                int numberHeightWallDown           = haveWallDown ? mapPiecesData.GetPieceDataByID(PieceID.WallDown).GetPiecePrefabDataSet(dataSetID).numbersHeight : 0;
                int numberHeightWallLeft           = haveWallLeft ? mapPiecesData.GetPieceDataByID(PieceID.WallLeft).GetPiecePrefabDataSet(dataSetID).numbersHeight : 0;
                int numberHeightWallRight          = haveWallRight ? mapPiecesData.GetPieceDataByID(PieceID.WallRight).GetPiecePrefabDataSet(dataSetID).numbersHeight : 0;

                // Get all Deep Id piece
                bool haveDeepUp    = mapPiecesData.ContainID(PieceID.DeepUp);
                // Deep sides are tested on their own. A DeepUp entry fills below the Up edge even
                // when there is no WallUp.
                bool haveDeepDown  = mapPiecesData.ContainID(PieceID.DeepDown);
                bool haveDeepLeft  = mapPiecesData.ContainID(PieceID.DeepLeft);
                bool haveDeepRight = mapPiecesData.ContainID(PieceID.DeepRight);

                // Get all Door,Window and Decor id piece
                bool haveDoor   = mapPiecesData.ContainID(PieceID.Door) && mapPiecesData.GetPieceDataByID(PieceID.Door).GetPiecePrefabDataSet(dataSetID).piecesPrefabData.Count > 0;
                bool haveWindow = mapPiecesData.ContainID(PieceID.Window) && mapPiecesData.GetPieceDataByID(PieceID.Window).GetPiecePrefabDataSet(dataSetID).piecesPrefabData.Count > 0;
                // numbersDoor and numberWindow are shared by all sets of the piece entry. A count
                // of 0 skips that pass.
                int numbersDoor = haveDoor ? mapPiecesData.GetPieceDataByID(PieceID.Door).numbersDoor : 0;
                int numbersWindow = haveWindow ? mapPiecesData.GetPieceDataByID(PieceID.Window).numberWindow : 0;

                // Setup prefab for pieces

                if (haveDoor && numbersDoor > 0)
                {
                    // The wall heights are passed so that candidate cells lie only on sides that
                    // have a wall.
                    GenerateDoorPositionData(key, mapPiecesData, dataSetID, numbersDoor, width, lenght, roomData, uRandom, numberHeightWallUp, numberHeightWallDown, numberHeightWallLeft,
                        numberHeightWallRight);
                }

                if (haveWindow && numbersWindow > 0)
                {
                    GenerateWindowPositionData(key, mapPiecesData, dataSetID,  numbersWindow, width, lenght, roomData, uRandom, numberHeightWallUp, numberHeightWallDown, numberHeightWallLeft,
                        numberHeightWallRight);
                }

                // Each side with a wall piece is filled separately, in the order Up, Down, Left,
                // Right.
                if (haveWallUp)
                {
                    GenerateWallPositionData(key, mapPiecesData, dataSetID, PieceID.WallUp, width, lenght, roomData, uRandom);
                }

                if (haveWallDown)
                {
                    GenerateWallPositionData(key, mapPiecesData, dataSetID, PieceID.WallDown, width, lenght, roomData, uRandom);
                }

                if (haveWallLeft)
                {
                    GenerateWallPositionData(key, mapPiecesData, dataSetID, PieceID.WallLeft, width, lenght, roomData, uRandom);
                }

                if (haveWallRight)
                {
                    GenerateWallPositionData(key, mapPiecesData, dataSetID, PieceID.WallRight, width, lenght, roomData, uRandom);
                }

                // Unlike the other passes, the floor pass has no presence check. It runs for every
                // room and reads the Floor piece entry directly.
                GenerateFloorPositionData(mapPiecesData, dataSetID, width, lenght, roomData, uRandom);

                // Deep pieces are added as minor pieces on the negative layers, so they do not
                // compete with the major pieces above.
                if (haveDeepUp)
                {
                    GenerateDeepPositionData(mapPiecesData, dataSetID, PieceID.DeepUp, width, lenght, deep, roomData, uRandom);
                }

                if (haveDeepDown)
                {
                    GenerateDeepPositionData(mapPiecesData, dataSetID, PieceID.DeepDown, width, lenght, deep, roomData, uRandom);
                }

                if (haveDeepLeft)
                {
                    GenerateDeepPositionData(mapPiecesData, dataSetID, PieceID.DeepLeft, width, lenght, deep, roomData, uRandom);
                }

                if (haveDeepRight)
                {
                    GenerateDeepPositionData(mapPiecesData, dataSetID, PieceID.DeepRight, width, lenght, deep, roomData, uRandom);
                }

                // Decor runs last, so it sees which major piece occupies each cell and which minor
                // pieces are already there.
                GenerateDecorPositionData(key, mapPiecesData, dataSetID, width, lenght, roomData, uRandom, tileSize, numberHeightWallUp, numberHeightWallDown, numberHeightWallLeft, numberHeightWallRight);
            }
        }

        /// <summary>
        /// Candidates lie at height 0 on each side that has a wall, leaving out the two end cells
        /// of every side. Example: with lenght 6, an Up side offers y 2, 3 and 4. Sides are tested
        /// in the order Up, Down, Left, Right, so the first matching side names the cell.
        /// </summary>
        private void GenerateDoorPositionData(GameObject key, MapPiecesData mapPiecesData, int dataSetID, int numbersDoor, int width, int lenght, RoomData roomData, URandom uRandom,
            int numberHeightWallUp = 0, int numberHeightWallDown = 0, int numberHeightWallLeft = 0, int numberHeightWallRight = 0)
        {
            Dictionary<Vector3, PlacePosition> positionEdgePick = new Dictionary<Vector3, PlacePosition>();

            int height = Mathf.Max(numberHeightWallUp, numberHeightWallDown, numberHeightWallLeft, numberHeightWallRight);

            for (int x = 0; x <= width; x++)
            {
                for (int y = 0; y <= lenght; y++)
                {
                    // The outer test keeps only edge cells on walled sides. The side tests below
                    // then drop the two end cells of each side, which removes the corners too.
                    if ((x == 0 && numberHeightWallUp > 0) || (x == width && numberHeightWallDown > 0) || (y == 0 && numberHeightWallLeft > 0) ||
                        (y == lenght && numberHeightWallRight > 0))
                    {
                        Vector3       positionKey = new Vector3(x, y, 0);
                        bool          haveKey     = true;
                        PlacePosition side        = PlacePosition.Center;
                        if (x == 0 && y < lenght - 1 && y > 1 && numberHeightWallUp > 0)
                        {
                            side = PlacePosition.Up;
                        }
                        else if (x == width && y > 1 && y < lenght - 1 && numberHeightWallDown > 0)
                        {
                            side = PlacePosition.Down;
                        }
                        else if (y == 0 && x > 1 && x < width - 1 && numberHeightWallLeft > 0)
                        {
                            side = PlacePosition.Left;
                        }
                        else if (y == lenght && x > 1 && x < width - 1 && numberHeightWallRight > 0)
                        {
                            side = PlacePosition.Right;
                        }
                        else
                        {
                            haveKey = false;
                        }

                        if (haveKey)
                        {
                            positionEdgePick.Add(positionKey, side);
                        }
                    }
                }
            }

            // RGUtility.Pick chooses which candidate cells get doors, drawing from uRandom.
            List<Vector3> listPositionPickReady = RGUtility.Pick(positionEdgePick.Keys.ToList(), numbersDoor, uRandom);

            // Each usable prefab entry is weighted by its chance and stored under its list index.
            ChanceTable<int>       chanceTable    = new ChanceTable<int>();
            List<PiecePrefabData> piecesPrefabData = mapPiecesData.GetPieceDataByID(PieceID.Door).GetPiecePrefabDataSet(dataSetID).piecesPrefabData;

            // A prefab entry with neither a single prefab nor a prefab list is left out of the
            // table, so the roll never returns its index.
            foreach (PiecePrefabData pieceData in piecesPrefabData)
            {
                if (pieceData.prefab == null && !pieceData.haveMorePrefabs)
                {
                    continue;
                }

                chanceTable.AddRange(pieceData.chance, piecesPrefabData.IndexOf(pieceData));
            }

            foreach (Vector3 pickPosition in listPositionPickReady)
            {
                int        index      = chanceTable.Roll(uRandom);
                PiecePrefabData pieceData = piecesPrefabData[index];

                // Every pick comes from positionEdgePick, so the prefab's placePositions decides.
                // A roll that does not allow this side skips the cell with no re-roll, so the room
                // can end up with fewer doors than numbersDoor.
                if (!positionEdgePick.ContainsKey(pickPosition) || pieceData.placePositions.Contains(positionEdgePick[pickPosition]))
                {
                    // With haveMorePrefabs set, one prefab from the list is drawn with
                    // UnityEngine.Random.
                    GameObject prefab = pieceData.haveMorePrefabs ? pieceData.prefabs[Random.Range(0, pieceData.prefabs.Count)] : pieceData.prefab;

                    if (roomData.positionData.ContainsKey(pickPosition))
                    {
                        // A pick outside the grid places nothing.
                        PositionData tempPosition = roomData.positionData[pickPosition];

                        // A cell that is already claimed, for example by part of an earlier door's
                        // footprint, gets no door.
                        if (!tempPosition.majorPiece.placed)
                        {
                            bool checkCanPick = true;

                            // A zero size means a single-cell door, with no footprint check and no
                            // reservation.
                            if (pieceData.size != Vector3Int.zero)
                            {
                                for (int i = 0; i < pieceData.size.x; i++)
                                {
                                    // The breaks stop the check as soon as one footprint cell
                                    // fails.
                                    if (!checkCanPick)
                                    {
                                        break;
                                    }

                                    for (int j = 0; j < pieceData.size.y; j++)
                                    {
                                        if (!checkCanPick)
                                        {
                                            break;
                                        }

                                        for (int k = 0; k < pieceData.size.z; k++)
                                        {
                                            Vector3 keyCheck;
                                            // The footprint's orientation depends on the side, and
                                            // size.y maps to height on all four sides. Example: a
                                            // Left door at (4, 0, 0) with size (2, 2, 1) checks
                                            // (4,0,0), (4,0,1), (5,0,0) and (5,0,1).
                                            switch (positionEdgePick[pickPosition])
                                            {
                                                case PlacePosition.Left:
                                                    keyCheck = new Vector3(pickPosition.x + i, pickPosition.y + k, pickPosition.z + j);
                                                    break;
                                                case PlacePosition.Up:
                                                    keyCheck = new Vector3(pickPosition.x, pickPosition.y - k, pickPosition.z + j);
                                                    break;
                                                case PlacePosition.Right:
                                                    keyCheck = new Vector3(pickPosition.x - i, pickPosition.y, pickPosition.z + j);
                                                    break;
                                                case PlacePosition.Down:
                                                    keyCheck = new Vector3(pickPosition.x + i, pickPosition.y + k, pickPosition.z + j);
                                                    break;
                                                default:
                                                    keyCheck = pickPosition;
                                                    break;
                                            }

                                            // Any footprint cell that is outside the grid or
                                            // already claimed rejects the whole door.
                                            if (!roomData.positionData.ContainsKey(keyCheck) || roomData.positionData[keyCheck].majorPiece.placed)
                                            {
                                                checkCanPick = false;
                                                break;
                                            }
                                        }
                                    }
                                }

                                // Reserved cells are claimed with a null prefab. They produce no
                                // object, but they stop windows, walls and other doors from using
                                // those cells.
                                if (checkCanPick)
                                {
                                    for (int i = 0; i < pieceData.size.x; i++)
                                    {
                                        for (int j = 0; j < pieceData.size.y; j++)
                                        {
                                            for (int k = 0; k < pieceData.size.z; k++)
                                            {
                                                Vector3 keyReserve;
                                                // The reserve walk repeats the side mapping used by
                                                // the check above, so the two must be changed
                                                // together.
                                                switch (positionEdgePick[pickPosition])
                                                {
                                                    case PlacePosition.Left:
                                                        keyReserve = new Vector3(pickPosition.x + i, pickPosition.y + k, pickPosition.z + j);
                                                        break;
                                                    case PlacePosition.Up:
                                                        keyReserve = new Vector3(pickPosition.x, pickPosition.y - k, pickPosition.z + j);
                                                        break;
                                                    case PlacePosition.Right:
                                                        keyReserve = new Vector3(pickPosition.x - i, pickPosition.y, pickPosition.z + j);
                                                        break;
                                                    case PlacePosition.Down:
                                                        keyReserve = new Vector3(pickPosition.x + i, pickPosition.y + k, pickPosition.z + j);
                                                        break;
                                                    default:
                                                        keyReserve = pickPosition;
                                                        break;
                                                }

                                                if (roomData.positionData.ContainsKey(keyReserve))
                                                {
                                                    PositionData tempReserveData = roomData.positionData[keyReserve];
                                                    tempReserveData.majorPiece.placed       = true;
                                                    tempReserveData.majorPiece.piecePrefab            = null;
                                                    tempReserveData.majorPiece.transformData = new TransformData
                                                    {
                                                        offsetPosition = pieceData.offsetPosition,
                                                        offsetRotate = pieceData.offsetRotate,
                                                        randomRotate = Vector3.zero,
                                                        scale = Vector3.one,
                                                        enemyAvoid = pieceData.enemyAvoid,
                                                        avoidSpawnEnemy = pieceData.avoidSpawnEnemy,
                                                        blockShape = pieceData.blockShape
                                                    };
                                                    tempReserveData.majorPiece.side = positionEdgePick[pickPosition];
                                                    tempReserveData.majorPiece.pieceID = PieceID.Door;
                                                    tempReserveData.majorPiece.placeOption       = pieceData.placeOption;
                                                    tempReserveData.majorPiece.decorPlaceOptionType = pieceData.decorPlaceOptionType;
                                                    tempReserveData.majorPiece.transformData.instanEntityAndObj   = pieceData.instanEntityAndObj;
                                                    tempReserveData.majorPiece.transformData.avoidInstanCorrupt = pieceData.avoidInstanCorrupt;
                                                    // Entries are edited on a local copy and written
                                                    // back through the indexer.
                                                    roomData.positionData[keyReserve] = tempReserveData;

                                                    // Reserved cells are listed so that the window and
                                                    // wall passes leave them alone.
                                                    roomData.listPositionHavePlacedMajorPiece.Add(keyReserve);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // The anchor was reserved above as part of its own footprint. It is
                            // overwritten here with the chosen prefab and the door's side.
                            if (checkCanPick)
                            {
                                tempPosition.majorPiece.placed               = true;
                                tempPosition.majorPiece.piecePrefab                 = prefab;
                                tempPosition.majorPiece.transformData = new TransformData
                                {
                                    offsetPosition = pieceData.offsetPosition,
                                    offsetRotate = pieceData.offsetRotate,
                                    randomRotate = Vector3.zero,
                                    scale = Vector3.one,
                                    enemyAvoid = pieceData.enemyAvoid,
                                    avoidSpawnEnemy = pieceData.avoidSpawnEnemy,
                                    blockShape = pieceData.blockShape
                                };
                                tempPosition.majorPiece.side = positionEdgePick[pickPosition];
                                tempPosition.majorPiece.pieceID = PieceID.Door;
                                tempPosition.majorPiece.placeOption       = pieceData.placeOption;                              
                                tempPosition.majorPiece.decorPlaceOptionType = pieceData.decorPlaceOptionType;                               
                                tempPosition.majorPiece.transformData.instanEntityAndObj   = pieceData.instanEntityAndObj;
                                tempPosition.majorPiece.transformData.avoidInstanCorrupt = pieceData.avoidInstanCorrupt;
                                roomData.positionData[pickPosition] = tempPosition;

                                // The anchor is listed as well, so the window and wall passes skip
                                // it.
                                roomData.listPositionHavePlacedMajorPiece.Add(pickPosition);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Windows can sit at any height below the wall height of their side, and end cells are
        /// allowed. Each corner goes to one side: (0,0) Up, (0,lenght) Right, (width,0) Left,
        /// (width,lenght) Down. When that side has no wall, the next side in order that has one
        /// takes the corner. Cells already listed by the door pass are left out.
        /// </summary>
        private void GenerateWindowPositionData(GameObject key, MapPiecesData mapPiecesData, int dataSetID, int numbersWindow, int width, int lenght, RoomData roomData,
            URandom uRandom, int numberHeightWallUp = 0, int numberHeightWallDown = 0, int numberHeightWallLeft = 0, int numberHeightWallRight = 0)
        {
            Dictionary<Vector3, PlacePosition> positionEdgePick = new Dictionary<Vector3, PlacePosition>();

            // The scan covers heights below the tallest wall. The per-side test then limits each
            // side to its own wall height.
            int height = Mathf.Max(numberHeightWallUp, numberHeightWallDown, numberHeightWallLeft, numberHeightWallRight);

            for (int x = 0; x <= width; x++)
            {
                for (int y = 0; y <= lenght; y++)
                {
                    for (int z = 0; z < height; z++)
                    {
                        if ((x == 0 && numberHeightWallUp > 0 && z < numberHeightWallUp) || (x == width && numberHeightWallDown > 0 && z < numberHeightWallDown) ||
                            (y == 0 && numberHeightWallLeft > 0 && z < numberHeightWallLeft) || (y == lenght && numberHeightWallRight > 0 && z < numberHeightWallRight))
                        {
                            Vector3       positionKey = new Vector3(x, y, z);
                            bool          haveKey     = true;
                            PlacePosition side        = PlacePosition.Center;
                            if (x == 0 && y != lenght && numberHeightWallUp > 0)
                            {
                                side = PlacePosition.Up;
                            }
                            else if (x == width && y != 0 && numberHeightWallDown > 0)
                            {
                                side = PlacePosition.Down;
                            }
                            else if (y == 0 && numberHeightWallLeft > 0)
                            {
                                side = PlacePosition.Left;
                            }
                            else if (y == lenght && numberHeightWallRight > 0)
                            {
                                side = PlacePosition.Right;
                            }
                            else
                            {
                                haveKey = false;
                            }

                            // Cells listed by the door pass are dropped from the candidates.
                            if (!roomData.listPositionHavePlacedMajorPiece.Contains(positionKey) && haveKey)
                            {
                                positionEdgePick.Add(positionKey, side);
                            }
                        }
                    }
                }
            }

            // Picks are made before the height and side filters below, so a filtered pick is lost
            // rather than replaced.
            List<Vector3> listPositionPickReady = RGUtility.Pick(positionEdgePick.Keys.ToList(), numbersWindow, uRandom);

            ChanceTable<int>       chanceTable    = new ChanceTable<int>();
            List<PiecePrefabData> piecesPrefabData = mapPiecesData.GetPieceDataByID(PieceID.Window).GetPiecePrefabDataSet(dataSetID).piecesPrefabData;

            foreach (PiecePrefabData pieceData in piecesPrefabData)
            {
                if (pieceData.prefab == null && !pieceData.haveMorePrefabs && piecesPrefabData.Count == 0)
                {
                    continue;
                }

                chanceTable.AddRange(pieceData.chance, piecesPrefabData.IndexOf(pieceData));
            }

            Vector2Int heightRangeCondition = mapPiecesData.GetPieceDataByID(PieceID.Window).heightRangeCondition;

            // The window height range is clamped to 0 at the bottom and to the tallest wall at the
            // top. Example: a range of (1, 5) with height 3 becomes (1, 3), and a pick at height 0
            // is skipped.
            Vector2Int heightRange = new Vector2Int(heightRangeCondition.x < 0 ? 0 : heightRangeCondition.x, heightRangeCondition.y > height ? height : heightRangeCondition.y);

            foreach (Vector3 pickPosition in listPositionPickReady)
            {
                // A prefab is rolled before the height check, so a pick that gets filtered still
                // consumes a uRandom value.
                int        index      = chanceTable.Roll(uRandom);
                PiecePrefabData pieceData = piecesPrefabData[index];
                GameObject prefab     = pieceData.haveMorePrefabs ? pieceData.prefabs[Random.Range(0, pieceData.prefabs.Count)] : pieceData.prefab;

                if (!roomData.positionData.ContainsKey(pickPosition) || pickPosition.z < heightRange.x || pickPosition.z > heightRange.y)
                {
                    continue;
                }

                // As with doors, a prefab whose placePositions lacks the cell's side skips the
                // cell.
                if (!positionEdgePick.ContainsKey(pickPosition) || pieceData.placePositions.Contains(positionEdgePick[pickPosition]))
                {
                    PositionData tempPosition = roomData.positionData[pickPosition];
                    // A cell that is already claimed keeps its piece.
                    if (tempPosition.majorPiece.placed)
                    {
                        continue;
                    }

                    tempPosition.majorPiece.placed               = true;
                    tempPosition.majorPiece.piecePrefab                 = prefab;
                    tempPosition.majorPiece.transformData = new TransformData
                    {
                        offsetPosition = pieceData.offsetPosition,
                        offsetRotate = pieceData.offsetRotate,
                        randomRotate = Vector3.zero,
                        scale = Vector3.one,
                        enemyAvoid = pieceData.enemyAvoid,
                        avoidSpawnEnemy = pieceData.avoidSpawnEnemy,
                        blockShape = pieceData.blockShape
                    };
                    tempPosition.majorPiece.side = positionEdgePick.ContainsKey(pickPosition) ? positionEdgePick[pickPosition] : PlacePosition.Center;
                    tempPosition.majorPiece.pieceID = PieceID.Window;
                    tempPosition.majorPiece.placeOption       = pieceData.placeOption;                 
                    tempPosition.majorPiece.decorPlaceOptionType = pieceData.decorPlaceOptionType;                           
                    tempPosition.majorPiece.transformData.instanEntityAndObj   = pieceData.instanEntityAndObj;
                    tempPosition.majorPiece.transformData.avoidInstanCorrupt = pieceData.avoidInstanCorrupt;
                    roomData.positionData[pickPosition] = tempPosition;

                    // Listing the window cell keeps the wall pass from filling it.
                    roomData.listPositionHavePlacedMajorPiece.Add(pickPosition);
                }
            }
        }

        /// <summary>
        /// Fills every candidate cell of one wall side at heights below that wall's own set height,
        /// with no pick and no placePositions check. The corner split is the same as for windows,
        /// but a missing wall leaves its corner empty instead of passing it on. Cells claimed by
        /// doors or windows keep their pieces.
        /// </summary>
        private void GenerateWallPositionData(GameObject key, MapPiecesData mapPiecesData, int dataSetID, PieceID wallID, int width, int lenght, RoomData roomData, URandom uRandom)
        {
            Dictionary<Vector3, PlacePosition> positionEdgePick = new Dictionary<Vector3, PlacePosition>();

            // The wall's own height from the set bounds this side, independent of the other sides'
            // heights.
            int height = mapPiecesData.GetPieceDataByID(wallID).GetPiecePrefabDataSet(dataSetID).numbersHeight;

            for (int x = 0; x <= width; x++)
            {
                for (int y = 0; y <= lenght; y++)
                {
                    for (int z = 0; z < height; z++)
                    {
                        if ((x == 0 && wallID == PieceID.WallUp) || (x == width && wallID == PieceID.WallDown) ||
                            (y == 0 && wallID == PieceID.WallLeft) || (y == lenght && wallID == PieceID.WallRight))
                        {
                            Vector3       positionKey = new Vector3(x, y, z);
                            bool          haveKey     = true;
                            PlacePosition side        = PlacePosition.Center;
                            if (x == 0 && y != lenght && wallID == PieceID.WallUp)
                            {
                                side = PlacePosition.Up;
                            }
                            else if (x == width && y != 0 && wallID == PieceID.WallDown)
                            {
                                side = PlacePosition.Down;
                            }
                            else if (y == 0 && x != 0 && wallID == PieceID.WallLeft)
                            {
                                side = PlacePosition.Left;
                            }
                            else if (y == lenght && x != width && wallID == PieceID.WallRight)
                            {
                                side = PlacePosition.Right;
                            }
                            else
                            {
                                haveKey = false;
                            }

                            if (!roomData.listPositionHavePlacedMajorPiece.Contains(positionKey) && haveKey)
                            {
                                positionEdgePick.Add(positionKey, side);
                            }
                        }
                    }
                }
            }

            ChanceTable<int>       chanceTable    = new ChanceTable<int>();
            List<PiecePrefabData> piecesPrefabData = mapPiecesData.GetPieceDataByID(wallID).GetPiecePrefabDataSet(dataSetID).piecesPrefabData;

            foreach (PiecePrefabData pieceData in piecesPrefabData)
            {
                if (pieceData.prefab == null && !pieceData.haveMorePrefabs && piecesPrefabData.Count == 0)
                {
                    continue;
                }

                chanceTable.AddRange(pieceData.chance, piecesPrefabData.IndexOf(pieceData));
            }

            foreach (Vector3 pickPosition in positionEdgePick.Keys)
            {
                // Each candidate rolls a prefab, even one that is then skipped because it is
                // already placed.
                int        index      = chanceTable.Roll(uRandom);
                PiecePrefabData pieceData = piecesPrefabData[index];
                GameObject prefab     = pieceData.haveMorePrefabs ? pieceData.prefabs[Random.Range(0, pieceData.prefabs.Count)] : pieceData.prefab;

                if (roomData.positionData.ContainsKey(pickPosition))
                {
                    PositionData tempPosition = roomData.positionData[pickPosition];
                    if (tempPosition.majorPiece.placed)
                    {
                        continue;
                    }

                    tempPosition.majorPiece.placed               = true;
                    tempPosition.majorPiece.piecePrefab                 = prefab;
                    tempPosition.majorPiece.transformData = new TransformData
                    {
                        offsetPosition = pieceData.offsetPosition,
                        offsetRotate = pieceData.offsetRotate,
                        randomRotate = Vector3.zero,
                        scale = Vector3.one,
                        enemyAvoid = pieceData.enemyAvoid,
                        avoidSpawnEnemy = pieceData.avoidSpawnEnemy,
                        blockShape = pieceData.blockShape
                    };
                    tempPosition.majorPiece.side = positionEdgePick[pickPosition];
                    tempPosition.majorPiece.pieceID = wallID;
                    tempPosition.majorPiece.placeOption       = pieceData.placeOption;
                    tempPosition.majorPiece.decorPlaceOptionType = pieceData.decorPlaceOptionType;
                    tempPosition.majorPiece.transformData.instanEntityAndObj   = pieceData.instanEntityAndObj;
                    tempPosition.majorPiece.transformData.avoidInstanCorrupt = pieceData.avoidInstanCorrupt;
                    roomData.positionData[pickPosition] = tempPosition;

                    roomData.listPositionHavePlacedMajorPiece.Add(pickPosition);
                }
            }
        }

        /// <summary>
        /// Floor cells are x 0..width-1 by y 0..lenght-1 at height 0. The grid's x = width and y =
        /// lenght rows are wall edges and get no floor. The elevator and the fixed CenterRoom,
        /// Corner and Border entries are placed first. Every other entry goes into the chance
        /// table, which fills the remaining cells, walking y within each x.
        /// </summary>
        private void GenerateFloorPositionData(MapPiecesData mapPiecesData, int dataSetID, int width, int lenght, RoomData roomData, URandom uRandom)
        {
            List<Vector3> listPositionFloor = new List<Vector3>();

            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < lenght; j++)
                {
                    Vector3 key = new Vector3(i, j, 0);
                    listPositionFloor.Add(key);
                }
            }

            //spawn elevator
            if (mapPiecesData.ContainID(PieceID.Elevator))
            {
                // Elevator placement runs only when the data has an Elevator piece, and it comes
                // before every other floor entry so they must fit around it.
                PieceData elevatorPieceData = mapPiecesData.GetPieceDataByID(PieceID.Elevator);

                List<PiecePrefabData> elevatorPiecesPrefabData        = elevatorPieceData.GetPiecePrefabDataSet(dataSetID).piecesPrefabData;
                // The elevator sits on row 2, or on row 1 when the room is shorter than 8. In x it
                // lies between one and a half thirds and two thirds of the width. Example: width
                // 12 gives xThird 4 and Random.Range(6, 8), so x is 6 or 7.
                int         yIndex                  = lenght >= 8 ? 2 : 1;
                int         xThird                  = Mathf.FloorToInt(width / 3f);
                int         xIndex                  = Random.Range(xThird + xThird / 2, xThird * 2);
                // The clamps keep the anchor at least one cell from each x end where the width
                // allows. Example: width 3 gives Random.Range(1, 2), which is 1.
                if (xIndex >= width - 1)
                {
                    xIndex = width - 2;
                }

                if (xIndex == 0)
                {
                    xIndex = 1;
                }

                // Every prefab entry of the set writes the same anchor cell, so the last entry's
                // prefab is the one kept there. Each entry also registers its own avoid points.
                foreach (PiecePrefabData pieceData in elevatorPiecesPrefabData)
                {
                    Vector3 pickPosition = new Vector3(xIndex, yIndex, 0);

                    if (roomData.positionData.ContainsKey(pickPosition))
                    {
                        PositionData tempPosition = roomData.positionData[pickPosition];

                        tempPosition.floorPiece = new FloorPiece
                        {
                            pieceID = PieceID.Elevator,
                            piecePrefab = pieceData.haveMorePrefabs ? pieceData.prefabs[Random.Range(0, pieceData.prefabs.Count)] : pieceData.prefab,
                            entityPrefab = pieceData.entityPrefab,
                            placed = true,
                            size = pieceData.size,
                            transformData = new TransformData
                            {
                                offsetPosition = pieceData.offsetPosition,
                                offsetRotate = pieceData.offsetRotate,
                                randomRotate = Vector3.zero,
                                scale = Vector3.one,
                                enemyAvoid = pieceData.enemyAvoid,
                                avoidSpawnEnemy = pieceData.avoidSpawnEnemy,
                                blockShape = pieceData.blockShape,
                                instanEntityAndObj = pieceData.instanEntityAndObj,
                                avoidInstanCorrupt = pieceData.avoidInstanCorrupt
                            }
                        };

                        roomData.positionData[pickPosition] = tempPosition;

                        // The rest of the footprint is marked as Elevator with no prefab. The
                        // anchor is skipped by the placed check because it was just set above.
                        for (int i = 0; i < pieceData.size.x; i++)
                        {
                            for (int j = 0; j < pieceData.size.y; j++)
                            {
                                Vector3 positionReserve = new Vector3(pickPosition.x + i, pickPosition.y + j, 0);

                                if (roomData.positionData.ContainsKey(positionReserve))
                                {
                                    if (!roomData.positionData[positionReserve].floorPiece.placed)
                                    {
                                        tempPosition = roomData.positionData[positionReserve];

                                        tempPosition.floorPiece = new FloorPiece
                                        {
                                            pieceID = PieceID.Elevator,
                                            piecePrefab = null,
                                            entityPrefab = pieceData.entityPrefab,
                                            placed = true,
                                            size = pieceData.size,
                                            transformData = new TransformData
                                            {
                                                offsetPosition = pieceData.offsetPosition,
                                                offsetRotate   = pieceData.offsetRotate,
                                                randomRotate = Vector3.zero,
                                                scale = Vector3.one,
                                                enemyAvoid = pieceData.enemyAvoid,
                                                avoidSpawnEnemy = pieceData.avoidSpawnEnemy,
                                                blockShape = pieceData.blockShape,
                                                instanEntityAndObj = pieceData.instanEntityAndObj,
                                                avoidInstanCorrupt = pieceData.avoidInstanCorrupt
                                            }
                                        };

                                        roomData.positionData[positionReserve] = tempPosition;
                                    }
                                }
                            }
                        }

                        // The registered points start from the main room object, even when an
                        // extra room's floor is being filled, and they are one unit apart.
                        Vector3 keyConvertToWorld = new Vector3(pickPosition.x * 4, 0, pickPosition.y * 4) + transform.root.TransformPoint(_mainMapObj.transform.position);

                        for (int i = 0; i < pieceData.size.x * 4; i++)
                        {
                            for (int j = 0; j < pieceData.size.y * 4; j++)
                            {
                                var point = new Vector3(keyConvertToWorld.x + i, 0, keyConvertToWorld.z + j);

                                Vector3 localPoint = transform.root.TransformPoint(point);

                                // Each point goes to the spawn prop manager with the value 1 and
                                // the Elevator tag. The chest spawner does not receive these
                                // points.
                                _spawnPropManager.AddPositionToAvoidCorrupt(localPoint,1,PieceID.Elevator.ToString());
                            }
                        }
                    }
                }
            }

            ChanceTable<int> chanceTable    = new ChanceTable<int>();
            // The set's Floor entries drive both the fixed placements and the chance table for the
            // fill.
            PieceData       floorPieceData = mapPiecesData.GetPieceDataByID(PieceID.Floor);

            List<PiecePrefabData> piecesPrefabData = floorPieceData.GetPiecePrefabDataSet(dataSetID).piecesPrefabData;

            foreach (PiecePrefabData piecePrefabData in piecesPrefabData)
            {
                if (piecePrefabData.prefab == null && !piecePrefabData.haveMorePrefabs && piecesPrefabData.Count == 0)
                {
                    continue;
                }

                // A CenterRoom entry is placed once, near the middle, and is kept out of the
                // chance table.
                if (piecePrefabData.placePositions.Contains(PlacePosition.CenterRoom))
                {
                    // The centre index steps back by one when half the size is even. Example:
                    // width 10 gives 5, width 12 gives 6 - 1 = 5, and width 8 gives 3.
                    int indexOfPositionCenterX = width / 2 % 2 == 0 ? width / 2 - 1 : width / 2;
                    int indexOfPositionCenterY = lenght / 2 % 2 == 0 ? lenght / 2 - 1 : lenght / 2;

                    // The piece must fit its own size in both directions around the centre.
                    // Otherwise it is not placed at all.
                    if (indexOfPositionCenterX - piecePrefabData.size.x >= 0       && indexOfPositionCenterX + piecePrefabData.size.x <= width &&
                        indexOfPositionCenterY - piecePrefabData.size.y >= 0 && indexOfPositionCenterY + piecePrefabData.size.y <= lenght)
                    {
                        Vector3[] positionsCenter =
                        {
                            new Vector3(indexOfPositionCenterX, indexOfPositionCenterY, 0)
                        };

                        foreach (var keyCenter in positionsCenter)
                        {
                            bool checkCanPlace = true;
                            for (int i = 0; i < piecePrefabData.size.x; i++)
                            {
                                for (int j = 0; j < piecePrefabData.size.y; j++)
                                {
                                    Vector3 keyCheck = new Vector3(keyCenter.x + i, keyCenter.y + j, 0);
                                    // Cells outside the grid do not block placement; any placed
                                    // floor cell in the footprint does.
                                    if (roomData.positionData.ContainsKey(keyCheck) && roomData.positionData[keyCheck].floorPiece.placed)
                                    {
                                        checkCanPlace = false;
                                    }
                                }
                            }

                            if (checkCanPlace)
                            {
                                if (roomData.positionData.ContainsKey(keyCenter))
                                {
                                    PositionData tempPosition = roomData.positionData[keyCenter];
                                    tempPosition.floorPiece = new FloorPiece
                                    {
                                        pieceID = PieceID.Floor,
                                        piecePrefab = piecePrefabData.haveMorePrefabs ? piecePrefabData.prefabs[Random.Range(0, piecePrefabData.prefabs.Count)] : piecePrefabData.prefab,
                                        entityPrefab = piecePrefabData.entityPrefab,
                                        placed = true,
                                        size = piecePrefabData.size,
                                        transformData = new TransformData
                                        {
                                            offsetPosition = piecePrefabData.offsetPosition,
                                            offsetRotate = piecePrefabData.offsetRotate,
                                            randomRotate = Vector3.zero,
                                            scale = Vector3.one,
                                            enemyAvoid = piecePrefabData.enemyAvoid,
                                            avoidSpawnEnemy = piecePrefabData.avoidSpawnEnemy,
                                            blockShape = piecePrefabData.blockShape,
                                            instanEntityAndObj = piecePrefabData.instanEntityAndObj,
                                            avoidInstanCorrupt = piecePrefabData.avoidInstanCorrupt
                                        }
                                    };
                                    roomData.positionData[keyCenter] = tempPosition;
                                }

                                // The anchor keeps its prefab because the reserve loop writes only
                                // cells that are not yet placed.
                                for (int i = 0; i < piecePrefabData.size.x; i++)
                                {
                                    for (int j = 0; j < piecePrefabData.size.y; j++)
                                    {
                                        Vector3 keyReserve = new Vector3(keyCenter.x + i, keyCenter.y + j, 0);

                                        if (roomData.positionData.ContainsKey(keyReserve))
                                        {
                                            if (!roomData.positionData[keyReserve].floorPiece.placed)
                                            {
                                                PositionData tempPosition = roomData.positionData[keyReserve];

                                                tempPosition.floorPiece = new FloorPiece
                                                {
                                                    pieceID = PieceID.Floor,
                                                    piecePrefab = null,
                                                    placed = true,
                                                    size = piecePrefabData.size,
                                                    transformData = new TransformData
                                                    {
                                                        offsetPosition = piecePrefabData.offsetPosition,
                                                        offsetRotate = piecePrefabData.offsetRotate,
                                                        randomRotate = Vector3.zero,
                                                        scale = Vector3.one,
                                                        enemyAvoid = piecePrefabData.enemyAvoid,
                                                        avoidSpawnEnemy = piecePrefabData.avoidSpawnEnemy,
                                                        blockShape = piecePrefabData.blockShape,
                                                        instanEntityAndObj = piecePrefabData.instanEntityAndObj,
                                                        avoidInstanCorrupt = piecePrefabData.avoidInstanCorrupt
                                                    }
                                                };
                                                roomData.positionData[keyReserve] = tempPosition;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (piecePrefabData.placePositions.Contains(PlacePosition.Corner))
                {
                    // One copy per corner, each anchored so its footprint ends at the room edge.
                    // Example: width 10, lenght 6 and size (2, 2) give anchors (0,0), (0,4), (8,4)
                    // and (8,0). A corner whose footprint is partly placed is skipped.
                    Vector3[] positionsCorner =
                    {
                        new Vector3(0, 0),
                        new Vector3(0, lenght - piecePrefabData.size.y),
                        new Vector3(width - piecePrefabData.size.x, lenght - piecePrefabData.size.y),
                        new Vector3(width - piecePrefabData.size.x, 0)
                    };

                    foreach (Vector3 keyCorner in positionsCorner)
                    {
                        bool checkCanPlace = true;
                        for (int i = 0; i < piecePrefabData.size.x; i++)
                        {
                            for (int j = 0; j < piecePrefabData.size.y; j++)
                            {
                                Vector3 keyCheck = new Vector3(keyCorner.x + i, keyCorner.y + j, 0);
                                if (roomData.positionData.ContainsKey(keyCheck) && roomData.positionData[keyCheck].floorPiece.placed)
                                {
                                    checkCanPlace = false;
                                }
                            }
                        }

                        if (checkCanPlace)
                        {
                            if (roomData.positionData.ContainsKey(keyCorner))
                            {
                                PositionData tempPosition = roomData.positionData[keyCorner];
                                tempPosition.floorPiece = new FloorPiece
                                {
                                    pieceID = PieceID.Floor,
                                    piecePrefab = piecePrefabData.haveMorePrefabs ? piecePrefabData.prefabs[Random.Range(0, piecePrefabData.prefabs.Count)] : piecePrefabData.prefab,
                                    entityPrefab = piecePrefabData.entityPrefab,
                                    placed = true,
                                    size = piecePrefabData.size,
                                    transformData = new TransformData
                                    {
                                        offsetPosition = piecePrefabData.offsetPosition,
                                        offsetRotate = piecePrefabData.offsetRotate,
                                        randomRotate = Vector3.zero,
                                        scale = Vector3.one,
                                        enemyAvoid = piecePrefabData.enemyAvoid,
                                        avoidSpawnEnemy = piecePrefabData.avoidSpawnEnemy,
                                        blockShape = piecePrefabData.blockShape,
                                        instanEntityAndObj = piecePrefabData.instanEntityAndObj,
                                        avoidInstanCorrupt = piecePrefabData.avoidInstanCorrupt
                                    }
                                };
                                roomData.positionData[keyCorner] = tempPosition;
                            }


                            for (int i = 0; i < piecePrefabData.size.x; i++)
                            {
                                for (int j = 0; j < piecePrefabData.size.y; j++)
                                {
                                    Vector3 keyReserve = new Vector3(keyCorner.x + i, keyCorner.y + j, 0);

                                    if (roomData.positionData.ContainsKey(keyReserve))
                                    {
                                        if (!roomData.positionData[keyReserve].floorPiece.placed)
                                        {
                                            PositionData tempPosition = roomData.positionData[keyReserve];

                                            tempPosition.floorPiece = new FloorPiece
                                            {
                                                pieceID = PieceID.Floor,
                                                piecePrefab = null,
                                                placed = true,
                                                size = piecePrefabData.size,
                                                transformData = new TransformData
                                                {
                                                    offsetPosition = piecePrefabData.offsetPosition,
                                                    offsetRotate = piecePrefabData.offsetRotate,
                                                    randomRotate = Vector3.zero,
                                                    scale = Vector3.one,
                                                    enemyAvoid = piecePrefabData.enemyAvoid,
                                                    avoidSpawnEnemy = piecePrefabData.avoidSpawnEnemy,
                                                    blockShape = piecePrefabData.blockShape,
                                                    instanEntityAndObj = piecePrefabData.instanEntityAndObj,
                                                    avoidInstanCorrupt = piecePrefabData.avoidInstanCorrupt
                                                }
                                            };
                                            roomData.positionData[keyReserve] = tempPosition;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (piecePrefabData.placePositions.Contains(PlacePosition.Border))
                {
                    // Border places up to target single cells at random, allowing target + 3 draws
                    // in total. Example: target 2 allows 5 draws and stops early once 2 have
                    // landed. A target of 0 or less counts as 1.
                    int target = piecePrefabData.target > 0 ? piecePrefabData.target : 1;

                    int counterCad   = target + 3;
                    int counterPoint = 0;

                    while (counterCad > 0)
                    {
                        counterCad--;

                        if (counterPoint >= target)
                        {
                            break;
                        }

                        // Next includes its upper bound, width - 1, so every floor column and row
                        // can receive a Border piece.
                        Vector3 randomPosition = new Vector3(uRandom.Next(0, width - 1), uRandom.Next(0, lenght - 1), 0);

                        // A draw that hits a placed cell is used up without placing anything. Only
                        // the drawn cell is marked, and no footprint is reserved around it.
                        if (roomData.positionData.ContainsKey(randomPosition) && !roomData.positionData[randomPosition].floorPiece.placed)
                        {
                            PositionData tempPosition = roomData.positionData[randomPosition];

                            counterPoint++;

                            tempPosition.floorPiece = new FloorPiece
                            {
                                pieceID = PieceID.Floor,
                                piecePrefab = piecePrefabData.haveMorePrefabs ? piecePrefabData.prefabs[Random.Range(0, piecePrefabData.prefabs.Count)] : piecePrefabData.prefab,
                                entityPrefab = piecePrefabData.entityPrefab,
                                placed = true,
                                size = piecePrefabData.size,
                                transformData = new TransformData
                                {
                                    offsetPosition = piecePrefabData.offsetPosition,
                                    offsetRotate = piecePrefabData.offsetRotate,
                                    randomRotate = Vector3.zero,
                                    scale = Vector3.one,
                                    enemyAvoid = piecePrefabData.enemyAvoid,
                                    avoidSpawnEnemy = piecePrefabData.avoidSpawnEnemy,
                                    blockShape = piecePrefabData.blockShape,
                                    instanEntityAndObj = piecePrefabData.instanEntityAndObj,
                                    avoidInstanCorrupt = piecePrefabData.avoidInstanCorrupt
                                }
                            };
                            roomData.positionData[randomPosition] = tempPosition;
                        }
                    }
                }
                else
                {
                    // Entries without a fixed placement share the fill, each weighted by its
                    // chance and stored under its list index.
                    chanceTable.AddRange(piecePrefabData.chance, piecesPrefabData.IndexOf(piecePrefabData));
                }
            }

            foreach (Vector3 key in listPositionFloor)
            {
                // The roll happens before the placed check, so cells filled earlier still consume
                // a uRandom value.
                int        index      = chanceTable.Roll(uRandom);
                PiecePrefabData pieceData = piecesPrefabData[index];
                GameObject prefab     = pieceData.haveMorePrefabs ? pieceData.prefabs[Random.Range(0, pieceData.prefabs.Count)] : pieceData.prefab;

                if (roomData.positionData.ContainsKey(key))
                {
                    if (roomData.positionData[key].floorPiece.placed)
                    {
                        continue;
                    }

                    if (roomData.positionData[key].floorPiece.placed)
                    {
                        continue;
                    }

                    bool checkCanPick = true;
                    // A zero size skips the footprint check, the re-roll and the reserve, so only
                    // the anchor is filled.
                    if (pieceData.size != Vector3Int.zero)
                    {
                        for (int i = 0; i < pieceData.size.x; i++)
                        {
                            if (!checkCanPick)
                            {
                                break;
                            }

                            for (int j = 0; j < pieceData.size.y; j++)
                            {
                                Vector3 keyCheck = new Vector3(key.x + i, key.y + j, key.z);
                                // Cells outside the grid do not block the pick; the bounds
                                // re-roll below replaces a piece that runs past the edge.
                                if (roomData.positionData.ContainsKey(keyCheck) && roomData.positionData[keyCheck].floorPiece.placed)
                                {
                                    checkCanPick = false;
                                    break;
                                }
                            }
                        }

                        int check = 0;
                        // Re-rolls while the piece runs past the floor edge or overlaps. After 100
                        // tries, or at once when the footprint overlaps, it takes the first entry
                        // in list order that fits the bounds and covers no placed floor.
                        while (key.x + pieceData.size.x > width || key.y + pieceData.size.y > lenght || !checkCanPick)
                        {
                            index = chanceTable.Roll(uRandom);

                            pieceData = piecesPrefabData[index];
                            prefab     = pieceData.haveMorePrefabs ? pieceData.prefabs[Random.Range(0, pieceData.prefabs.Count)] : pieceData.prefab;

                            check++;
                            if (check > 100 || !checkCanPick)
                            {
                                for (int i = 0; i < piecesPrefabData.Count; i++)
                                {
                                    if (key.x + piecesPrefabData[i].size.x <=width && key.y + piecesPrefabData[i].size.y <= lenght)
                                    {
                                        pieceData = piecesPrefabData[i];
                                        prefab     = pieceData.haveMorePrefabs ? pieceData.prefabs[Random.Range(0, pieceData.prefabs.Count)] : pieceData.prefab;
                                        checkCanPick = true;
                                        for (int j = 0; j < pieceData.size.x; j++)
                                        {
                                            for (int k = 0; k < pieceData.size.y; k++)
                                            {
                                                // Indexing without ContainsKey stays inside the
                                                // grid, because the bounds test keeps key plus size
                                                // within 0..width and 0..lenght.
                                                checkCanPick &= !roomData.positionData[new Vector3(key.x + j, key.y + k, key.z)].floorPiece.placed;
                                            }
                                        }

                                        if (checkCanPick)
                                        {
                                            break;
                                        }
                                    }
                                }
                                
                                // The while loop ends here whether or not an entry was found. If
                                // the last entry tried covers placed floor, checkCanPick stays
                                // false and the cell gets no floor piece.
                                break;
                            }
                        }

                        // The reserve marks every footprint cell, including the anchor, of a piece
                        // that can be picked. The anchor is overwritten just below with the real
                        // prefab.
                        for (int i = 0; checkCanPick && i < pieceData.size.x; i++)
                        {
                            for (int j = 0; j < pieceData.size.y; j++)
                            {
                                Vector3 keyReserve   = new Vector3(key.x + i, key.y + j, key.z);
                                PositionData  tempReserveData = roomData.positionData[keyReserve];

                                // Reserve Position
                                tempReserveData.floorPiece = new FloorPiece
                                {
                                    pieceID = PieceID.Floor,
                                    piecePrefab = null,
                                    placed = true,
                                    size = pieceData.size,
                                    transformData = new TransformData
                                    {
                                        offsetPosition = pieceData.offsetPosition,
                                        offsetRotate = pieceData.offsetRotate,
                                        randomRotate = Vector3.zero,
                                        scale = Vector3.one,
                                        enemyAvoid = pieceData.enemyAvoid,
                                        avoidSpawnEnemy = pieceData.avoidSpawnEnemy,
                                        blockShape = pieceData.blockShape,
                                        instanEntityAndObj = pieceData.instanEntityAndObj,
                                        avoidInstanCorrupt = pieceData.avoidInstanCorrupt
                                    }
                                };
                                roomData.positionData[keyReserve] = tempReserveData;
                            }
                        }
                    }

                    if (checkCanPick)
                    {
                        PositionData tempPosition = roomData.positionData[key];
                        // The anchor gets the chosen prefab and its entityPrefab. The reserve
                        // cells written above carry neither.
                        tempPosition.floorPiece = new FloorPiece
                        {
                            pieceID = PieceID.Floor,
                            piecePrefab = prefab,
                            entityPrefab = pieceData.entityPrefab,
                            placed = true,
                            size = pieceData.size,
                            transformData = new TransformData
                            {
                                offsetPosition = pieceData.offsetPosition,
                                offsetRotate = pieceData.offsetRotate,
                                randomRotate = Vector3.zero,
                                scale = Vector3.one,
                                enemyAvoid = pieceData.enemyAvoid,
                                avoidSpawnEnemy = pieceData.avoidSpawnEnemy,
                                blockShape = pieceData.blockShape,
                                instanEntityAndObj = pieceData.instanEntityAndObj,
                                avoidInstanCorrupt = pieceData.avoidInstanCorrupt
                            }
                        };
                        roomData.positionData[key] = tempPosition;
                    }
                }
            }
        }

        /// <summary>
        /// Deep pieces go on the negative layers below one edge. z runs from 0 down to -(deep - 1)
        /// and the key uses z - 1, so with deep 3 the keys sit at -1, -2 and -3, matching the
        /// layers InitRoomPositionData made. The corner split is the same as for walls.
        /// </summary>
        private void GenerateDeepPositionData(MapPiecesData mapPiecesData, int dataSetID, PieceID deepID, int width, int lenght, int deep, RoomData roomData, URandom uRandom)
        {
            Dictionary<Vector3, PlacePosition> positionEdgePick = new Dictionary<Vector3, PlacePosition>();

            for (int x = 0; x <= width; x++)
            {
                for (int y = 0; y <= lenght; y++)
                {
                    for (int z = 0; z > -deep; z--)
                    {
                        if ((x == 0 && deepID == PieceID.DeepUp) || (x == width && deepID == PieceID.DeepDown) || (y == 0 && deepID == PieceID.DeepLeft) ||
                            (y == lenght && deepID == PieceID.DeepRight))
                        {
                            Vector3       positionKey = new Vector3(x, y, z - 1);
                            PlacePosition side        = PlacePosition.Center;

                            bool haveKey = true;
                            if (x == 0 && y != lenght && deepID == PieceID.DeepUp)
                            {
                                side = PlacePosition.Up;
                            }
                            else if (x == width && y != 0 && deepID == PieceID.DeepDown)
                            {
                                side = PlacePosition.Down;
                            }
                            else if (y == 0 && x != 0 && deepID == PieceID.DeepLeft)
                            {
                                side = PlacePosition.Left;
                            }
                            else if (y == lenght && x != width && deepID == PieceID.DeepRight)
                            {
                                side = PlacePosition.Right;
                            }
                            else
                            {
                                haveKey = false;
                            }

                            if (haveKey)
                            {
                                positionEdgePick.Add(positionKey, side);
                            }
                        }
                    }
                }
            }

            ChanceTable<int>       chanceTable    = new ChanceTable<int>();
            // The chance table is built from the set's entries for this deep side, each stored
            // under its list index.
            List<PiecePrefabData> piecesPrefabData = mapPiecesData.GetPieceDataByID(deepID).GetPiecePrefabDataSet(dataSetID).piecesPrefabData;

            foreach (PiecePrefabData pieceData in piecesPrefabData)
            {
                if (pieceData.prefab == null && !pieceData.haveMorePrefabs && piecesPrefabData.Count == 0)
                {
                    continue;
                }

                chanceTable.AddRange(pieceData.chance, piecesPrefabData.IndexOf(pieceData));
            }

            foreach (Vector3 pickPosition in positionEdgePick.Keys)
            {
                int        index      = chanceTable.Roll(uRandom);
                PiecePrefabData pieceData = piecesPrefabData[index];
                // Deep pieces use only the single prefab field. The prefabs list is not read here,
                // even when haveMorePrefabs is set.
                GameObject prefab     = pieceData.prefab;

                if (roomData.positionData.ContainsKey(pickPosition))
                {
                    PositionData tempPosition = roomData.positionData[pickPosition];

                    // Added as a minor piece rather than a major one, so it stacks with whatever
                    // else is on the cell and needs no placed check.
                    tempPosition.minorPieces.Add(new MinorPiece
                    {
                        piecePrefab = prefab,
                        transformData = new TransformData
                        {
                            offsetPosition = pieceData.offsetPosition,
                            offsetRotate = pieceData.offsetRotate,
                            randomRotate = Vector3.zero,
                            scale = Vector3.one,
                            enemyAvoid = pieceData.enemyAvoid,
                            avoidSpawnEnemy = pieceData.avoidSpawnEnemy,
                            blockShape = pieceData.blockShape
                        },
                        side = positionEdgePick[pickPosition],
                        pieceID = deepID,
                        useInstanceMaterial = false
                    });
                    roomData.positionData[pickPosition] = tempPosition;
                }
            }
        }

        /// <summary>
        /// Builds three candidate lists and places each decor entry of the chosen set from one of
        /// them. positionEdgePick holds the walled edge cells at each height, split by side as for
        /// windows. positionMiddle holds every other cell at height 0, and pathPositionCenter holds
        /// finer local points inside those middle cells. With no walls, height is 0, the height
        /// loop never runs, and all three lists stay empty.
        /// </summary>
        private void GenerateDecorPositionData(GameObject key, MapPiecesData mapPiecesData, int dataSetID, int width, int lenght, RoomData roomData, URandom uRandom, int tileSize,
            int numberHeightWallUp = 0, int numberHeightWallDown = 0, int numberHeightWallLeft = 0, int numberHeightWallRight = 0)
        {
            Dictionary<Vector3, PlacePosition> positionEdgePick = new Dictionary<Vector3, PlacePosition>();
            List<Vector3>                      positionMiddle   = new List<Vector3>();
            List<Vector3>                      pathPositionCenter   = new List<Vector3>();

            // The tallest wall bounds both the edge scan and the decor height checks.
            int height = Mathf.Max(numberHeightWallUp, numberHeightWallDown, numberHeightWallLeft, numberHeightWallRight);

            // Decor bigger than one cell must fit inside the grid: x + i below width, y + j at
            // most lenght, and z + k below height. Example: size (2, 1, 1) at x = width - 1 fails,
            // because width is not below width. Size one is accepted without checks.
            bool CanAddPositionData(PieceDecorPrefabData prefabData, Vector3 position)
            {
                if (prefabData.pieceDecorData.size != Vector3Int.one)
                {
                    Vector3Int size = prefabData.pieceDecorData.size;

                    for (int i = 0; i < size.x; i++)
                    {
                        for (int j = 0; j < size.y; j++)
                        {
                            for (int k = 0; k < size.z; k++)
                            {
                                if (position.x + i >= width || position.y + j > lenght || position.z + k >= height)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }

                return true;
            }

            // Places one decor entry over a list of cells according to its generate type.
            // Permanent fills every cell that passes, Random picks a count from the passing cells,
            // and RandomRoom picks points from the list into the room's free-standing decor
            // dictionary.
            void AddPositionData(List<Vector3> list, ChanceTable<int> chanceTable, PieceDecorPrefabData pieceDecorPrefabData)
            {
                // The height range is clamped to 0 and to the tallest wall, as for windows.
                Vector2Int heightRangeCondition = new Vector2Int(pieceDecorPrefabData.heightRangeCondition.x < 0 ? 0 : pieceDecorPrefabData.heightRangeCondition.x,
                    pieceDecorPrefabData.heightRangeCondition.y > height ? height : pieceDecorPrefabData.heightRangeCondition.y);
                
                // Permanent places on every passing cell and does not look at the minor pieces
                // already there.
                if (pieceDecorPrefabData.decorGenerateType is DecorGenerateType.Permanent)
                {
                    foreach (Vector3 pickPosition in list)
                    {
                        if (!roomData.positionData.ContainsKey(pickPosition) || pickPosition.z < heightRangeCondition.x || pickPosition.z > heightRangeCondition.y ||
                            !CanAddPositionData(pieceDecorPrefabData, pickPosition))
                        {
                            continue;
                        }

                        // Each of the four corner cells, taken with the side that owns it, is
                        // skipped unless generateLastIndexPosition is set.
                        if ((pickPosition.x == width && pickPosition.y == lenght && positionEdgePick[pickPosition] == PlacePosition.Down) ||
                            (pickPosition.x == 0 && pickPosition.y == lenght && positionEdgePick[pickPosition] == PlacePosition.Right)      ||
                            (pickPosition.x == 0 && pickPosition.y == 0 && positionEdgePick[pickPosition] == PlacePosition.Up)             ||
                            (pickPosition.x == width && pickPosition.y == 0 && positionEdgePick[pickPosition] == PlacePosition.Left))
                        {
                            if (!pieceDecorPrefabData.generateLastIndexPosition)
                            {
                                continue;
                            }
                        }

                        // The decor's placePositions must include the cell's side.
                        if (!positionEdgePick.ContainsKey(pickPosition) || pieceDecorPrefabData.placePositions.Contains(positionEdgePick[pickPosition]))
                        {
                            // A major piece whose placeOption is OnlyPlacePosition accepts only
                            // decor whose type it lists. Any other placeOption accepts every type.
                            if (roomData.positionData[pickPosition].majorPiece.decorPlaceOptionType.Contains(pieceDecorPrefabData.decorPlaceOptionType) ||
                                roomData.positionData[pickPosition].majorPiece.placeOption != PlaceOption.OnlyPlacePosition)
                            {
                                // The prefab is rolled for each placed cell, so one Permanent
                                // entry can mix its prefabs along an edge.
                                int        index      = chanceTable.Roll(uRandom);
                                GameObject prefab     = pieceDecorPrefabData.prefabs[index].prefab;
                                
                                PositionData tempPosition = roomData.positionData[pickPosition];

                                // Cells whose major piece has placeOption OnlyPlaceDecor receive
                                // no decor from this branch.
                                if (tempPosition.majorPiece.placeOption != PlaceOption.OnlyPlaceDecor)
                                {
                                    if ((pickPosition.x == 0     && pickPosition.y == 0      && positionEdgePick[pickPosition] == PlacePosition.Up    && pickPosition.z >= numberHeightWallUp)   ||
                                        (pickPosition.x == width && pickPosition.y == lenght && positionEdgePick[pickPosition] == PlacePosition.Down  && pickPosition.z >= numberHeightWallDown) ||
                                        (pickPosition.x == width && pickPosition.y == 0      && positionEdgePick[pickPosition] == PlacePosition.Left  && pickPosition.z >= numberHeightWallLeft) ||
                                        (pickPosition.x == 0     && pickPosition.y == lenght && positionEdgePick[pickPosition] == PlacePosition.Right && pickPosition.z >= numberHeightWallRight))
                                    {
                                        if (!pieceDecorPrefabData.generateLastIndexPosition)
                                        {
                                            continue;
                                        }
                                    }
                                    
                                    tempPosition.minorPieces.Add(new MinorPiece
                                    {
                                        transformData = new TransformData
                                        {
                                            offsetPosition = pieceDecorPrefabData.pieceDecorData.offsetPosition,
                                            offsetRotate = pieceDecorPrefabData.pieceDecorData.offsetRotate,
                                            randomRotate = pieceDecorPrefabData.pieceDecorData.randomRotate,
                                            scale = pieceDecorPrefabData.pieceDecorData.scale,
                                            size = pieceDecorPrefabData.pieceDecorData.size,
                                            enemyAvoid = pieceDecorPrefabData.pieceDecorData.enemyAvoid,
                                            avoidSpawnEnemy = pieceDecorPrefabData.pieceDecorData.avoidSpawnEnemy,
                                            blockShape = pieceDecorPrefabData.pieceDecorData.blockShape
                                        },
                                        pieceID = PieceID.Decor,
                                        piecePrefab = prefab,
                                        side = positionEdgePick[pickPosition],
                                        decorPlaceOption = pieceDecorPrefabData.decorPlaceOption,
                                        useInstanceMaterial = pieceDecorPrefabData.prefabs[index].useInstanceMaterial
                                    });
                                    roomData.positionData[pickPosition] = tempPosition;
                                }
                            }
                        }
                    }
                }
                else if (pieceDecorPrefabData.decorGenerateType is DecorGenerateType.Random)
                {
                    // Random filters first and picks afterwards, so the count applies only to
                    // cells that passed every test.
                    List<Vector3> listPositionCanSpawn = new List<Vector3>();
                    foreach (Vector3 pickPosition in list)
                    {
                        if (!roomData.positionData.ContainsKey(pickPosition))
                        {
                            continue;
                        }

                        bool checkCanSpawn = true;

                        // Uses the same height, size and corner tests as Permanent.
                        if (pickPosition.z < heightRangeCondition.x || pickPosition.z > heightRangeCondition.y || !CanAddPositionData(pieceDecorPrefabData, pickPosition))
                        {
                            continue;
                        }

                        if ((pickPosition.x == width && pickPosition.y == lenght && positionEdgePick[pickPosition] == PlacePosition.Down) ||
                            (pickPosition.x == 0 && pickPosition.y == lenght && positionEdgePick[pickPosition] == PlacePosition.Right)      ||
                            (pickPosition.x == 0 && pickPosition.y == 0 && positionEdgePick[pickPosition] == PlacePosition.Up)             ||
                            (pickPosition.x == width && pickPosition.y == 0 && positionEdgePick[pickPosition] == PlacePosition.Left))
                        {
                            if (!pieceDecorPrefabData.generateLastIndexPosition)
                            {
                                continue;
                            }
                        }

                        if (!positionEdgePick.ContainsKey(pickPosition) || pieceDecorPrefabData.placePositions.Contains(positionEdgePick[pickPosition]))
                        {
                            if (roomData.positionData[pickPosition].majorPiece.decorPlaceOptionType.Contains(pieceDecorPrefabData.decorPlaceOptionType) ||
                                roomData.positionData[pickPosition].majorPiece.placeOption != PlaceOption.OnlyPlacePosition)
                            {
                                // A cell that already carries a minor piece with decorPlaceOption
                                // Distance is left out.
                                foreach (MinorPiece piece in roomData.positionData[pickPosition].minorPieces)
                                {
                                    if (piece.decorPlaceOption != DecorPlaceOption.Distance)
                                    {
                                        continue;
                                    }

                                    checkCanSpawn = false;
                                    break;
                                }

                                if (checkCanSpawn)
                                {
                                    listPositionCanSpawn.Add(pickPosition);
                                }
                            }
                        }
                    }

                    // The count is drawn from UnityEngine.Random between number.x and number.y.
                    // RGUtility.Pick then chooses that many cells using uRandom.
                    int numberCanSpawn = Random.Range(pieceDecorPrefabData.number.x, pieceDecorPrefabData.number.y);
                    foreach (Vector3 pickPosition in RGUtility.Pick(listPositionCanSpawn, numberCanSpawn, uRandom))
                    {
                        int        index      = chanceTable.Roll(uRandom);
                        GameObject prefab     = pieceDecorPrefabData.prefabs[index].prefab;
                        PositionData  tempPosition = roomData.positionData[pickPosition];

                        // The OnlyPlaceDecor check happens after picking, so a picked cell with
                        // such a major piece uses up part of the count without receiving decor.
                        if (tempPosition.majorPiece.placeOption != PlaceOption.OnlyPlaceDecor)
                        {
                            tempPosition.minorPieces.Add(new MinorPiece
                            {
                                transformData = new TransformData
                                {
                                    offsetPosition = pieceDecorPrefabData.pieceDecorData.offsetPosition,
                                    offsetRotate = pieceDecorPrefabData.pieceDecorData.offsetRotate,
                                    randomRotate = pieceDecorPrefabData.pieceDecorData.randomRotate,
                                    scale = pieceDecorPrefabData.pieceDecorData.scale,
                                    size = pieceDecorPrefabData.pieceDecorData.size,
                                    enemyAvoid = pieceDecorPrefabData.pieceDecorData.enemyAvoid,
                                    avoidSpawnEnemy = pieceDecorPrefabData.pieceDecorData.avoidSpawnEnemy,
                                    blockShape = pieceDecorPrefabData.pieceDecorData.blockShape
                                },
                                pieceID = PieceID.Decor,
                                piecePrefab = prefab,
                                side = positionEdgePick.ContainsKey(pickPosition) ? positionEdgePick[pickPosition] : PlacePosition.Center,
                                decorPlaceOption = pieceDecorPrefabData.decorPlaceOption,
                                useInstanceMaterial = pieceDecorPrefabData.prefabs[index].useInstanceMaterial
                            });
                            roomData.positionData[pickPosition] = tempPosition;
                        }


                    }
                }
                else if (pieceDecorPrefabData.decorGenerateType is DecorGenerateType.RandomRoom)
                {
                    // RandomRoom picks straight from the list, with no height, side or occupancy
                    // test. The size check runs only when a point already has decor.
                    int numberCanSpawn = Random.Range(pieceDecorPrefabData.number.x, pieceDecorPrefabData.number.y);
                    foreach (Vector3 pickPosition in RGUtility.Pick(list, numberCanSpawn, uRandom))
                    {
                        int        index      = chanceTable.Roll(uRandom);
                        GameObject prefab     = pieceDecorPrefabData.prefabs[index].prefab;

                        // Points are keyed in local units rather than cell indices, and several
                        // decor entries can stack on one point.
                        if (roomData.decorRandomInsideRoomPositionData.ContainsKey(pickPosition))
                        {
                            if (CanAddPositionData(pieceDecorPrefabData, pickPosition))
                            {
                                PositionData tempPosition = roomData.decorRandomInsideRoomPositionData[pickPosition];

                                tempPosition.minorPieces.Add(new MinorPiece
                                {
                                    transformData = new TransformData
                                    {
                                        offsetPosition = pieceDecorPrefabData.pieceDecorData.offsetPosition,
                                        offsetRotate = pieceDecorPrefabData.pieceDecorData.offsetRotate,
                                        randomRotate = pieceDecorPrefabData.pieceDecorData.randomRotate,
                                        scale = pieceDecorPrefabData.pieceDecorData.scale,
                                        size = pieceDecorPrefabData.pieceDecorData.size,
                                        enemyAvoid = pieceDecorPrefabData.pieceDecorData.enemyAvoid,
                                        avoidSpawnEnemy = pieceDecorPrefabData.pieceDecorData.avoidSpawnEnemy,
                                        blockShape = pieceDecorPrefabData.pieceDecorData.blockShape
                                    },
                                    pieceID = PieceID.Decor,
                                    piecePrefab = prefab,
                                    side = PlacePosition.Center,
                                    decorPlaceOption = pieceDecorPrefabData.decorPlaceOption,
                                    useInstanceMaterial = pieceDecorPrefabData.prefabs[index].useInstanceMaterial
                                });

                                roomData.decorRandomInsideRoomPositionData[pickPosition] = tempPosition;
                            }
                        }
                        else
                        {
                            // A new point gets its entry and its first piece without the
                            // CanAddPositionData test.
                            roomData.decorRandomInsideRoomPositionData.Add(pickPosition, new PositionData { minorPieces = new List<MinorPiece>() });
                            roomData.decorRandomInsideRoomPositionData[pickPosition].minorPieces.Add(new MinorPiece
                            {
                                transformData = new TransformData
                                {
                                    offsetPosition = pieceDecorPrefabData.pieceDecorData.offsetPosition,
                                    offsetRotate = pieceDecorPrefabData.pieceDecorData.offsetRotate,
                                    randomRotate = pieceDecorPrefabData.pieceDecorData.randomRotate,
                                    scale = pieceDecorPrefabData.pieceDecorData.scale,
                                    size = pieceDecorPrefabData.pieceDecorData.size,
                                    enemyAvoid = pieceDecorPrefabData.pieceDecorData.enemyAvoid,
                                    avoidSpawnEnemy = pieceDecorPrefabData.pieceDecorData.avoidSpawnEnemy,
                                    blockShape = pieceDecorPrefabData.pieceDecorData.blockShape
                                },
                                pieceID = PieceID.Decor,
                                piecePrefab = prefab,
                                side = PlacePosition.Center,
                                decorPlaceOption = pieceDecorPrefabData.decorPlaceOption,
                                useInstanceMaterial = pieceDecorPrefabData.prefabs[index].useInstanceMaterial
                            });
                        }
                    }
                }
            }

            // Scans heights below the tallest wall. A cell on a walled side, below that side's
            // height, becomes an edge candidate; any other cell joins positionMiddle, but only at
            // height 0.
            for (int i = 0; i <= width; i++)
            {
                for (int j = 0; j <= lenght; j++)
                {
                    for (int k = 0; k < height; k++)
                    {
                        Vector3 positionKey = new Vector3(i, j, k);

                        if ((i == 0     && numberHeightWallUp    > 0 && k < numberHeightWallUp)         ||
                            (i == width && numberHeightWallDown  > 0 && k < numberHeightWallDown)       ||
                            (j == 0     && numberHeightWallLeft  > 0 && k < numberHeightWallLeft)       ||
                            (j == lenght && numberHeightWallRight > 0 && k < numberHeightWallRight))
                        {
                            bool          haveKey = true;
                            PlacePosition side    = PlacePosition.Center;

                            // The side and corner rules match the window pass, so a corner goes to
                            // the next walled side when its owner has no wall.
                            if (i == 0 && j != lenght && numberHeightWallUp > 0)
                            {
                                side = PlacePosition.Up;
                            }
                            else if (i == width && j != 0 && numberHeightWallDown > 0)
                            {
                                side = PlacePosition.Down;
                            }
                            else if (j == 0 && numberHeightWallLeft > 0)
                            {
                                side = PlacePosition.Left;
                            }
                            else if (j == lenght && numberHeightWallRight > 0)
                            {
                                side = PlacePosition.Right;
                            }
                            else
                            {
                                haveKey = false;
                            }

                            if (haveKey)
                            {
                                positionEdgePick.Add(positionKey, side);
                            }
                        }
                        else if (k == 0)
                        {
                            positionMiddle.Add(positionKey);

                            // Each middle cell also adds a 4 by 4 block of points, a unit apart,
                            // from its corner in local units (the key times tile size) to
                            // pathPositionCenter. With tile size 4 the blocks meet without
                            // overlapping.
                            for (int x = 0; x < 4; x++)
                            {
                                for (int y = 0; y < 4; y++)
                                {
                                    Vector3 tempKey = new Vector3(positionKey.x * tileSize + x, positionKey.y * tileSize + y);
                                    pathPositionCenter.Add(tempKey);
                                }
                            }
                        }
                    }
                }
            }

            // The decor entries come from the chosen set; an entry whose placement is None is
            // skipped.
            PieceData decorPieceData = mapPiecesData.GetPieceDataByID(PieceID.Decor);

            foreach (PieceDecorPrefabData decorPrefabData in decorPieceData.GetPieceDecorPrefabDataSet(dataSetID).piecesDecorPrefabData)
            {
                if (decorPrefabData.decorPlacePosition == DecorPlacePosition.None)
                {
                    continue;
                }

                // Each entry gets its own table over its prefabs and leaves out those without a
                // prefab, so rolls return only indices of prefabs that exist.
                var chanceTable = new ChanceTable<int>();
                foreach (DecorPrefabChance decorData in decorPrefabData.prefabs)
                {
                    if (decorData.prefab == null)
                    {
                        continue;
                    }

                    chanceTable.AddRange(decorData.chance, decorPrefabData.prefabs.IndexOf(decorData));
                }


                // Edge entries use the edge cells for every generate type. Middle entries choose a
                // list or a fixed layout by type, and a Middle entry with Permanent generation
                // matches no branch and places nothing.
                if (decorPrefabData.decorPlacePosition is DecorPlacePosition.Edge)
                {
                    AddPositionData(positionEdgePick.Keys.ToList(), chanceTable, decorPrefabData);
                }
                else if (decorPrefabData.decorPlacePosition is DecorPlacePosition.Middle)
                {
                    // Random middle decor chooses among whole cells at height 0.
                    if (decorPrefabData.decorGenerateType is DecorGenerateType.Random)
                    {
                        AddPositionData(positionMiddle, chanceTable, decorPrefabData);
                    }
                    else if (decorPrefabData.decorGenerateType is DecorGenerateType.RandomRoom)
                    {
                        // RandomRoom middle decor chooses among the fine points, which later
                        // become free-standing objects.
                        AddPositionData(pathPositionCenter, chanceTable, decorPrefabData);
                    }
                    else if (decorPrefabData.decorGenerateType is DecorGenerateType.Central)
                    {
                        // Central places a single piece at the room centre, shifted by the
                        // configured offset, when CenterRoom is among its inside-room positions.
                        if(decorPrefabData.placePositionsInsideRoom.Contains(PlacePosition.CenterRoom))
                        {
                            
                            PieceDecorPermanentTypeData decorPermanentTypeData = decorPrefabData.pieceDecorPermanentTypeData;

                            // An offset that would pass the far edge falls back to the plain
                            // centre. Example: width 10 with offset 2 gives 7; with offset 7 the
                            // result would be 12, which is above 10, so it becomes 5.
                            int indexOfPositionCenterX = width  / 2 + decorPermanentTypeData.offsetWidthLenghtIndex.x > width  ? width  / 2 : width  / 2 + decorPermanentTypeData.offsetWidthLenghtIndex.x;
                            int indexOfPositionCenterY = lenght / 2 + decorPermanentTypeData.offsetWidthLenghtIndex.y > lenght ? lenght / 2 : lenght / 2 + decorPermanentTypeData.offsetWidthLenghtIndex.y;

                            Vector3 keyCenter = new Vector3(indexOfPositionCenterX, indexOfPositionCenterY, decorPermanentTypeData.heightIndexPosition);

                            // A key outside the grid, such as one produced by a negative offset or
                            // a height out of range, places nothing.
                            if (roomData.positionData.ContainsKey(keyCenter))
                            {
                                bool checkCanAdd = true;
                                
                                // Applies the same acceptance and Distance rules as the Random
                                // type.
                                if (roomData.positionData[keyCenter].majorPiece.decorPlaceOptionType.Contains(decorPrefabData.decorPlaceOptionType) ||
                                    roomData.positionData[keyCenter].majorPiece.placeOption != PlaceOption.OnlyPlacePosition)
                                {
                                    foreach (MinorPiece minorPiece in roomData.positionData[keyCenter].minorPieces)
                                    {
                                        if (minorPiece.decorPlaceOption != DecorPlaceOption.Distance)
                                        {
                                            continue;
                                        }

                                        checkCanAdd = false;
                                        break;
                                    }

                                    if (checkCanAdd)
                                    {
                                        PositionData tempPosition = roomData.positionData[keyCenter];
                                        if (tempPosition.majorPiece.placeOption != PlaceOption.OnlyPlaceDecor)
                                        {
                                            int        index      = chanceTable.Roll(uRandom);
                                            GameObject prefab     = decorPrefabData.prefabs[index].prefab;
                                            tempPosition.minorPieces.Add(new MinorPiece
                                            {
                                                transformData = new TransformData
                                                {
                                                    offsetPosition = decorPrefabData.pieceDecorData.offsetPosition,
                                                    offsetRotate = decorPrefabData.pieceDecorData.offsetRotate,
                                                    randomRotate = decorPrefabData.pieceDecorData.randomRotate,
                                                    scale = decorPrefabData.pieceDecorData.scale,
                                                    size = decorPrefabData.pieceDecorData.size,
                                                    enemyAvoid = decorPrefabData.pieceDecorData.enemyAvoid,
                                                    avoidSpawnEnemy = decorPrefabData.pieceDecorData.avoidSpawnEnemy,
                                                    blockShape = decorPrefabData.pieceDecorData.blockShape
                                                },
                                                pieceID = PieceID.Decor,
                                                piecePrefab = prefab,
                                                side = PlacePosition.Center,
                                                decorPlaceOption = decorPrefabData.decorPlaceOption,
                                                useInstanceMaterial = decorPrefabData.prefabs[index].useInstanceMaterial
                                            });
                                            roomData.positionData[keyCenter] = tempPosition;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (decorPrefabData.decorGenerateType is DecorGenerateType.Interval)
                    {
                        var pieceDecorIntervalWithConditionTypeData = decorPrefabData.pieceDecorIntervalWithConditionTypeData;

                        // heightIndexNumbers lists the heights to try at each column. An empty
                        // list places nothing.
                        List<int> heightIndexNumbers = pieceDecorIntervalWithConditionTypeData.heightIndexNumbers;

                        // A zero step becomes 1 so that the loops advance.
                        Vector2Int step = new Vector2Int(pieceDecorIntervalWithConditionTypeData.step.x == 0 ? 1 : pieceDecorIntervalWithConditionTypeData.step.x,
                            pieceDecorIntervalWithConditionTypeData.step.y == 0 ? 1 : pieceDecorIntervalWithConditionTypeData.step.y);

                        // The start is clamped into 0..width and 0..lenght.
                        Vector2Int startIndex = new Vector2Int();
                        if (pieceDecorIntervalWithConditionTypeData.startIndexPosition.x < 0)
                        {
                            startIndex.x = 0;
                        }
                        else if (pieceDecorIntervalWithConditionTypeData.startIndexPosition.x > width)
                        {
                            startIndex.x = width;
                        }
                        else
                        {
                            startIndex.x = pieceDecorIntervalWithConditionTypeData.startIndexPosition.x;
                        }

                        if (pieceDecorIntervalWithConditionTypeData.startIndexPosition.y < 0)
                        {
                            startIndex.y = 0;
                        }
                        else if (pieceDecorIntervalWithConditionTypeData.startIndexPosition.y > lenght)
                        {
                            startIndex.y = lenght;
                        }
                        else
                        {
                            startIndex.y = pieceDecorIntervalWithConditionTypeData.startIndexPosition.y;
                        }

                        // Once a cell with a Distance minor piece is met, checkCanAdd stays false.
                        // The remaining heights are skipped and both outer loops stop, so no later
                        // cell gets this entry.
                        bool checkCanAdd = true;
                        // The loops run from 0 in steps, so only multiples of the step inside the
                        // window from start to start + size are used. Example: step (2, 2), start
                        // (1, 1) and size (4, 4) keep i and j at 2 and 4, giving four columns at
                        // each listed height.
                        for (int i = 0; i <= width; i += step.x)
                        {
                            if (!checkCanAdd)
                            {
                                break;
                            }

                            for (int j = 0; j <= lenght; j += step.y)
                            {
                                if (!checkCanAdd)
                                {
                                    break;
                                }

                                for (int k = 0; k < heightIndexNumbers.Count; k++)
                                {
                                    int z = heightIndexNumbers[k];

                                    if (i < startIndex.x                                                        ||
                                        i >= startIndex.x + pieceDecorIntervalWithConditionTypeData.size.x ||
                                        j < startIndex.y                                                        ||
                                        j >= startIndex.y + pieceDecorIntervalWithConditionTypeData.size.y)
                                    {
                                        continue;
                                    }

                                    Vector3 convertedKey = new Vector3(i, j, z);

                                    if (!roomData.positionData.ContainsKey(convertedKey))
                                    {
                                        continue;
                                    }

                                    // A cell holding a major piece with a prefab accepts the decor
                                    // only when that piece lists the decor type. Cells without a
                                    // prefab, such as door reserves, accept it.
                                    if (roomData.positionData[convertedKey].majorPiece.piecePrefab != null &&
                                        !roomData.positionData[convertedKey].majorPiece.decorPlaceOptionType.Contains(decorPrefabData.decorPlaceOptionType))
                                    {
                                        continue;
                                    }

                                    if (roomData.positionData[convertedKey].majorPiece.placeOption != PlaceOption.OnlyPlaceDecor)
                                    {
                                        foreach (MinorPiece minorPiece in roomData.positionData[convertedKey].minorPieces)
                                        {
                                            if (minorPiece.decorPlaceOption != DecorPlaceOption.Distance)
                                            {
                                                continue;
                                            }

                                            checkCanAdd = false;
                                            break;
                                        }

                                        if (!checkCanAdd)
                                        {
                                            continue;
                                        }

                                        PositionData tempPosition = roomData.positionData[convertedKey];
                                        if (tempPosition.majorPiece.placeOption != PlaceOption.OnlyPlaceDecor)
                                        {
                                            int        index      = chanceTable.Roll(uRandom);
                                            GameObject prefab     = decorPrefabData.prefabs[index].prefab;
                                            tempPosition.minorPieces.Add(new MinorPiece
                                            {
                                                transformData = new TransformData
                                                {
                                                    offsetPosition = decorPrefabData.pieceDecorData.offsetPosition,
                                                    offsetRotate = decorPrefabData.pieceDecorData.offsetRotate,
                                                    randomRotate = decorPrefabData.pieceDecorData.randomRotate,
                                                    scale = decorPrefabData.pieceDecorData.scale,
                                                    size = decorPrefabData.pieceDecorData.size,
                                                    enemyAvoid = decorPrefabData.pieceDecorData.enemyAvoid,
                                                    avoidSpawnEnemy = decorPrefabData.pieceDecorData.avoidSpawnEnemy,
                                                    blockShape = decorPrefabData.pieceDecorData.blockShape
                                                },
                                                pieceID = PieceID.Decor,
                                                piecePrefab = prefab,
                                                side = PlacePosition.Center,
                                                decorPlaceOption = decorPrefabData.decorPlaceOption,
                                                useInstanceMaterial = decorPrefabData.prefabs[index].useInstanceMaterial
                                            });
                                            roomData.positionData[convertedKey] = tempPosition;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The room's RoomData is looked up by its root object, so the transform must belong to one
        /// of the rooms built by GenerateMap.
        /// </summary>
        private void GenerateRoomObject(Transform mapTransform)
        {
            RoomData roomData = _roomsDataDict[mapTransform.gameObject];

            // A room whose every cell was pruned skips the grid pass.
            if (roomData.positionData.Count > 0)
            {
                GenerateObjectPositionData(mapTransform, roomData);
            }

            if (roomData.decorRandomInsideRoomPositionData.Count > 0)
            {
                GenerateObjectDecorRandomPositionData(mapTransform, roomData);
            }
        }

        /// <summary>
        /// Walks the cells from last to first. Each key becomes a local position, with grid y on
        /// world z and height on world y. Example: tileSize 4 and key (2, 3, 1) give (8, 4, 12).
        /// Major, floor and minor pieces are handled in turn, each under its own group objects.
        /// </summary>
        private void GenerateObjectPositionData(Transform mapTransform, RoomData roomData)
        {
            for (int index = roomData.positionData.Count - 1; index >= 0; index--)
            {
                Vector3 position       = roomData.positionData.ElementAt(index).Key;
                PositionData  positionData = roomData.positionData.ElementAt(index).Value;
                Vector3 convertedKey   = new Vector3((position.x) * _mapConfig.tileSize, position.z * _mapConfig.tileSize, position.y * _mapConfig.tileSize);
                
                // Reserved cells have no prefab and produce nothing.
                if (positionData.majorPiece.placed && positionData.majorPiece.piecePrefab != null)
                {
                    string        side = positionData.majorPiece.side.ToString();
                    Transform parent;

                    string pieceID = positionData.majorPiece.pieceID.ToString();

                    // Group objects are found by name among direct children and created on first
                    // use, giving the hierarchy room, then side, then piece ID.
                    if (mapTransform.Find(side) != null)
                    {
                        parent = mapTransform.Find(side);
                    }
                    else
                    {
                        parent = new GameObject(side).transform;
                    }

                    // The group is re-parented and zeroed every time, which also places a newly
                    // made group under the room.
                    parent.transform.SetParent(mapTransform);
                    parent.transform.localPosition = Vector3.zero;


                    Transform parentPieceId;
                    if (parent.Find(pieceID) != null)
                    {
                        parentPieceId = parent.Find(pieceID);
                    }
                    else
                    {
                        parentPieceId = new GameObject(pieceID).transform;
                    }

                    parentPieceId.transform.SetParent(parent);
                    parentPieceId.transform.localPosition = Vector3.zero;

                    Quaternion startRotation;
                    // Base yaw by side: Up -90, Down 90, Left 180, Right and Center 0.
                    switch (positionData.majorPiece.side)
                    {
                        case PlacePosition.Up:
                            startRotation = Quaternion.Euler(0, -90, 0);
                            break;
                        case PlacePosition.Down:
                            startRotation = Quaternion.Euler(0, 90, 0);
                            break;
                        case PlacePosition.Left:
                            startRotation = Quaternion.Euler(0, 180, 0);
                            break;
                        case PlacePosition.Right:
                            startRotation = Quaternion.Euler(0, 0, 0);
                            break;
                        default:
                            startRotation = Quaternion.Euler(0, 0, 0);
                            break;
                    }

                    var instanceMajorPiece = Instantiate(positionData.majorPiece.piecePrefab, parentPieceId);
                    
                    // The group's local position is zero, so the piece sits at its cell position
                    // within the room plus its offset.
                    instanceMajorPiece.transform.localPosition = convertedKey + positionData.majorPiece.transformData.offsetPosition;
                    var randomRotate = positionData.majorPiece.transformData.randomRotate;
                    // Random rotation draws each axis from 0 up to its limit with
                    // UnityEngine.Random and is applied after the side yaw. The fixed offset
                    // rotation is applied after that.
                    startRotation = randomRotate != Vector3.zero ? startRotation * Quaternion.Euler(Random.Range(0, randomRotate.x), Random.Range(0, randomRotate.y), Random.Range(0, randomRotate.z)) : startRotation;
                    var offsetRotate = positionData.majorPiece.transformData.offsetRotate;
                    startRotation = offsetRotate != Vector3.zero ? startRotation * Quaternion.Euler(offsetRotate.x, offsetRotate.y, offsetRotate.z) : startRotation;
                    
                    // transform.rotation is a world rotation, so the room's own rotation does not
                    // add to it.
                    instanceMajorPiece.transform.rotation         = startRotation;
                    // tempPosition is the piece's local position plus the room's local position.
                    // It is used for the name and the avoid box.
                    var tempPosition = instanceMajorPiece.transform.localPosition + mapTransform.localPosition;
                    
                    instanceMajorPiece.transform.name = "(" + position.x + "," + position.y + "," + position.z + ") " + positionData.majorPiece.pieceID + " " + positionData.majorPiece.piecePrefab.name + " " + tempPosition;

                    // The avoid box is tileSize per cell in x and z, and one tile taller than the
                    // piece's height count. Example: size (2, 1, 1) with tileSize 4 gives a box 8
                    // wide, 8 tall and 4 deep, centred half its width and depth from the piece
                    // position.
                    if (positionData.majorPiece.transformData.enemyAvoid || positionData.majorPiece.transformData.avoidSpawnEnemy)
                    {
                        Vector3 size = new Vector3(positionData.majorPiece.transformData.size.x * _mapConfig.tileSize, positionData.majorPiece.transformData.size.z * _mapConfig.tileSize + _mapConfig.tileSize,
                            positionData.majorPiece.transformData.size.y * _mapConfig.tileSize);
                        Vector3 position2 = new Vector3(tempPosition.x + size.x / 2, tempPosition.y, tempPosition.z + size.z / 2);
                        AddPropToAvoid(position2, size, Vector3.zero, positionData.majorPiece.transformData.blockShape, positionData.majorPiece.transformData.enemyAvoid, positionData.majorPiece.transformData.avoidSpawnEnemy);
                    }

                    if (positionData.majorPiece.transformData.instanEntityAndObj)
                    {
                        if (positionData.majorPiece.piecePrefab == null)
                            continue;

                        // The entity copy gets Translation, Rotation and LocalToWorld written with
                        // the same position and rotation as the GameObject.
                        Entity majorPieceEntityData = _entityPropProvider.ConvertEntity(positionData.majorPiece.piecePrefab);
                        Entity instanceEntity       = _entityManager.Instantiate(majorPieceEntityData);

                        // The entity uses the room's world position, while the GameObject is
                        // positioned locally under its groups.
                        Vector3 pos = convertedKey + positionData.majorPiece.transformData.offsetPosition + mapTransform.position;
                        
                        _entityManager.SetComponentData(instanceEntity, new Translation
                        {
                            Value = pos
                        });
                        _entityManager.SetComponentData(instanceEntity, new Rotation
                        {
                            Value = startRotation
                        });
                        _entityManager.SetComponentData(instanceEntity, new LocalToWorld
                        {
                            Value = new float4x4(new float3x3(startRotation), pos)
                        });

                        _propEntities.Add(instanceEntity);
                    }

                    if (positionData.majorPiece.transformData.avoidInstanCorrupt)
                    {
                        // Every unit point inside the piece's tile-scaled volume is registered
                        // with both services under the piece ID. Example: size (1, 1, 1) with
                        // tileSize 4 gives 4 × 4 × 4 = 64 points.
                        Vector3 pos  = convertedKey + positionData.majorPiece.transformData.offsetPosition + mapTransform.position;
                        Vector3 size = positionData.majorPiece.transformData.size;
                        
                        for (int x = 0; x < size.x * _mapConfig.tileSize; x++)
                        {
                            for (int y = 0; y < size.y * _mapConfig.tileSize; y++)
                            {
                                for (int z = 0; z < size.z * _mapConfig.tileSize; z++)
                                {
                                    Vector3 newPosition = new Vector3(pos.x + x, pos.y + y , pos.z + z);
                                    _spawnPropManager.AddPositionToAvoidCorrupt(newPosition,1,positionData.majorPiece.pieceID.ToString());
                                    _chestSpawner.AddPositionToAvoidCorrupt(newPosition,1,positionData.majorPiece.pieceID.ToString());
                                }
                            }
                        }
                    }
                    
                    

                    // The handler, if set, receives the GameObject after placement and
                    // registration.
                    PostProcessMapObject(instanceMajorPiece, in positionData.majorPiece);
                }

                // Floor pieces are grouped as room, then piece ID, with no side level.
                if (positionData.floorPiece.placed && positionData.floorPiece.piecePrefab != null)
                {
                    string        pieceID = positionData.floorPiece.pieceID.ToString();
                    Transform parent;

                    if (mapTransform.Find(pieceID) != null)
                    {
                        parent = mapTransform.Find(pieceID);
                    }
                    else
                    {
                        parent = new GameObject(pieceID).transform;
                    }

                    parent.transform.SetParent(mapTransform);
                    parent.transform.localPosition = Vector3.zero;

                    var instanceFloorPiece = Instantiate(positionData.floorPiece.piecePrefab, parent);
                    
                    instanceFloorPiece.transform.localPosition              = convertedKey + positionData.floorPiece.transformData.offsetPosition;
                    var startRotation = Quaternion.identity;
                    // Floor pieces are set to identity rotation; offsetRotate and randomRotate are
                    // not read.
                    instanceFloorPiece.transform.rotation         = startRotation;
                    var tempPosition = instanceFloorPiece.transform.localPosition + mapTransform.localPosition;
                    instanceFloorPiece.transform.name         = "(" + position.x + "," + position.y + "," + position.z + ") " + positionData.floorPiece.pieceID + " " + positionData.floorPiece.piecePrefab.name+ " " + tempPosition;


                    if (positionData.floorPiece.transformData.enemyAvoid || positionData.floorPiece.transformData.avoidSpawnEnemy)
                    {
                        Vector3 size = new Vector3(positionData.floorPiece.size.x * _mapConfig.tileSize, positionData.floorPiece.size.z * _mapConfig.tileSize + _mapConfig.tileSize,
                            positionData.floorPiece.size.y * _mapConfig.tileSize);
                        Vector3 position2 = new Vector3(tempPosition.x + size.x / 2, tempPosition.y, tempPosition.z + size.z / 2);
                        AddPropToAvoid(position2, size, Vector3.zero, positionData.floorPiece.transformData.blockShape, positionData.floorPiece.transformData.enemyAvoid, positionData.floorPiece.transformData.avoidSpawnEnemy);
                    }

                    // GetComponentInChildren must find an ElevatorController on the elevator
                    // prefab. Its OnReady is forwarded to this class's OnReady.
                    if (positionData.floorPiece.pieceID == PieceID.Elevator)
                    {
                        _elevatorController = instanceFloorPiece.GetComponentInChildren<ElevatorController>();
                        _elevatorController.OnReady += () =>
                        {
                            OnReady?.Invoke();
                        };
                    }

                    if (positionData.floorPiece.transformData.instanEntityAndObj)
                    {
                        if (positionData.floorPiece.piecePrefab == null)
                            continue;

                        // When an entityPrefab is set, it is converted instead of the visual
                        // prefab.
                        Entity floorPieceEntityData = _entityPropProvider.ConvertEntity(positionData.floorPiece.entityPrefab != null ? positionData.floorPiece.entityPrefab : positionData.floorPiece.piecePrefab);
                        Entity instanceEntity       = _entityManager.Instantiate(floorPieceEntityData);

                        Vector3 pos = convertedKey + positionData.floorPiece.transformData.offsetPosition + mapTransform.position;
                        
                        _entityManager.SetComponentData(instanceEntity, new Translation
                        {
                            Value = pos
                        });
                        _entityManager.SetComponentData(instanceEntity, new Rotation
                        {
                            Value = startRotation
                        });
                        _entityManager.SetComponentData(instanceEntity, new LocalToWorld
                        {
                            Value = new float4x4(new float3x3(startRotation), pos)
                        });
                        
                        // Subscribers receive each floor entity together with the floor piece it
                        // came from.
                        OnEntityInitiated(instanceEntity, positionData.floorPiece);
                        _propEntities.Add(instanceEntity);
                    }
                    
                    if (positionData.floorPiece.transformData.avoidInstanCorrupt)
                    {
                        Vector3 pos  = convertedKey + positionData.floorPiece.transformData.offsetPosition + mapTransform.position;
                        Vector3 size = positionData.floorPiece.size;
                        
                        for (int x = 0; x < size.x * _mapConfig.tileSize; x++)
                        {
                            for (int y = 0; y < size.y * _mapConfig.tileSize; y++)
                            {
                                for (int z = 0; z < size.z * _mapConfig.tileSize; z++)
                                {
                                    Vector3 newPosition = new Vector3(pos.x + x, pos.y + y , pos.z + z);
                                    _spawnPropManager.AddPositionToAvoidCorrupt(newPosition,1,positionData.floorPiece.pieceID.ToString());
                                    _chestSpawner.AddPositionToAvoidCorrupt(newPosition,1,positionData.floorPiece.pieceID.ToString());
                                }
                            }
                        }
                    }
                    
                    
                    PostProcessMapObject(instanceFloorPiece,in positionData.floorPiece);
                    
                    // Only anchors with a prefab are stored, keyed by the rounded cell key and the
                    // piece ID. GetInstancedPieceData and GetMainFloorObjects look them up here.
                    var pieceKey = new PieceKey() { key = position.ToRounded(), piece = positionData.floorPiece.pieceID };
                    roomData.activeObjects[pieceKey] = instanceFloorPiece;
                }

                if (positionData.minorPieces.Count <= 0) continue;
                
                for (int i = 0; i < positionData.minorPieces.Count; i++)
                {
                    
                    // Minor pieces use the same room, side, piece ID grouping as major pieces,
                    // creating any missing group before looking it up.
                    if (mapTransform.Find(positionData.minorPieces[i].side.ToString()) == null)
                    {
                        new GameObject(positionData.minorPieces[i].side.ToString()).transform.SetParent(mapTransform);
                    }

                    var parentSide = mapTransform.Find(positionData.minorPieces[i].side.ToString());

                    parentSide.transform.SetParent(mapTransform);
                    parentSide.transform.localPosition = Vector3.zero;

                    if (parentSide.Find(positionData.minorPieces[i].pieceID.ToString()) == null)
                    {
                        new GameObject(positionData.minorPieces[i].pieceID.ToString()).transform.SetParent(parentSide);
                    }

                    var parentPieceId = parentSide.Find(positionData.minorPieces[i].pieceID.ToString());

                    parentPieceId.transform.SetParent(parentSide);
                    parentPieceId.transform.localPosition = Vector3.zero;

                    // A minor piece without a prefab still creates its group objects, but no
                    // instance.
                    if (positionData.minorPieces[i].piecePrefab != null)
                    {
                        Quaternion startRotation;
                        switch (positionData.minorPieces[i].side)
                        {
                            case PlacePosition.Up:
                                startRotation = Quaternion.Euler(0, -90, 0);
                                break;
                            case PlacePosition.Down:
                                startRotation = Quaternion.Euler(0, 90, 0);
                                break;
                            case PlacePosition.Left:
                                startRotation = Quaternion.Euler(0, 180, 0);
                                break;
                            case PlacePosition.Right:
                                startRotation = Quaternion.Euler(0, 0, 0);
                                break;
                            default:
                                startRotation = Quaternion.Euler(0, 0, 0);
                                break;
                        }

                        var instanceMinorPiece = Instantiate(positionData.minorPieces[i].piecePrefab, parentPieceId);
                        
                        // The material copy is taken from the first MeshRenderer among the
                        // prefab's children and assigned to the instance's first MeshRenderer. It
                        // is kept so ClearMap can destroy it.
                        if (positionData.minorPieces[i].useInstanceMaterial)
                        {
                            Material instanceMaterial = Instantiate(positionData.minorPieces[i].piecePrefab.GetComponentInChildren<MeshRenderer>().sharedMaterial);
                            _instancedMaterials.Add(instanceMaterial);
                            instanceMinorPiece.GetComponentInChildren<MeshRenderer>().material = instanceMaterial;
                        }
                        
                        instanceMinorPiece.transform.localPosition              = convertedKey + positionData.minorPieces[i].transformData.offsetPosition;
                        var randomRotate = positionData.minorPieces[i].transformData.randomRotate;
                        startRotation = randomRotate != Vector3.zero ? startRotation * Quaternion.Euler(Random.Range(0, randomRotate.x), Random.Range(0, randomRotate.y), Random.Range(0, randomRotate.z)) : startRotation;
                        var offsetRotate = positionData.minorPieces[i].transformData.offsetRotate;
                        // Unlike for major pieces, a non-zero offsetRotate here replaces the side
                        // and random rotation entirely.
                        startRotation = offsetRotate != Vector3.zero ? Quaternion.Euler(offsetRotate.x, offsetRotate.y, offsetRotate.z) : startRotation;
                        instanceMinorPiece.transform.rotation = startRotation;
                        var tempPosition = instanceMinorPiece.transform.localPosition + mapTransform.localPosition;
                        
                        instanceMinorPiece.transform.name = "(" + position.x + "," + position.y + "," + position.z + ") " + positionData.minorPieces[i].pieceID + " " + positionData.minorPieces[i].piecePrefab.name
                                                      + " " + tempPosition;
                        
                        // Builds the same kind of avoid box as for major pieces, sized from the
                        // decor's transformData.size.
                        if (positionData.minorPieces[i].transformData.enemyAvoid || positionData.minorPieces[i].transformData.avoidSpawnEnemy)
                        {
                            Vector3 size = new Vector3(positionData.minorPieces[i].transformData.size.x * _mapConfig.tileSize, positionData.minorPieces[i].transformData.size.z * _mapConfig.tileSize + _mapConfig.tileSize,
                                positionData.minorPieces[i].transformData.size.y * _mapConfig.tileSize);
                            Vector3 position2 = new Vector3(tempPosition.x + size.x / 2, tempPosition.y, tempPosition.z + size.z / 2);
                            AddPropToAvoid(position2, size, Vector3.zero, positionData.minorPieces[i].transformData.blockShape, positionData.minorPieces[i].transformData.enemyAvoid, positionData.minorPieces[i].transformData.avoidSpawnEnemy);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Free-standing decor keys are local points already scaled by tileSize, so y and z are
        /// only swapped, not scaled. Grouping here is room, then piece ID, then side, the reverse
        /// of grid pieces. No avoid data, entity or instanced material is made.
        /// </summary>
        private void GenerateObjectDecorRandomPositionData(Transform mapTransform, RoomData roomData)
        {
            for (int i = roomData.decorRandomInsideRoomPositionData.Count - 1; i >= 0; i--)
            {
                Vector3      position     = roomData.decorRandomInsideRoomPositionData.ElementAt(i).Key;
                PositionData positionData = roomData.decorRandomInsideRoomPositionData.ElementAt(i).Value;
                Vector3      newPos       = new Vector3(position.x, position.z, position.y);
                
                if (positionData.minorPieces.Count <= 0) continue;
                
                for (int j = 0; j < positionData.minorPieces.Count; j++)
                {
                    Transform parent;
                    if (mapTransform.Find(positionData.minorPieces[j].pieceID.ToString()) != null)
                    {
                        parent = mapTransform.Find(positionData.minorPieces[j].pieceID.ToString());
                    }
                    else
                    {
                        parent = new GameObject(positionData.minorPieces[j].pieceID.ToString()).transform;
                    }

                    parent.transform.SetParent(mapTransform);
                    parent.transform.localPosition = Vector3.zero;

                    Transform parentSide;
                    if (parent.Find(positionData.minorPieces[j].side.ToString()) != null)
                    {
                        parentSide = parent.Find(positionData.minorPieces[j].side.ToString());
                    }
                    else
                    {
                        parentSide = new GameObject(positionData.minorPieces[j].side.ToString()).transform;
                    }

                    parentSide.transform.SetParent(parent);
                    parentSide.transform.localPosition = Vector3.zero;

                    if (positionData.minorPieces[j].piecePrefab != null)
                    {
                        Quaternion startRotation;
                        switch (positionData.minorPieces[j].side)
                        {
                            case PlacePosition.Up:
                                startRotation = Quaternion.Euler(0, -90, 0);
                                break;
                            case PlacePosition.Down:
                                startRotation = Quaternion.Euler(0, 90, 0);
                                break;
                            case PlacePosition.Left:
                                startRotation = Quaternion.Euler(0, 180, 0);
                                break;
                            case PlacePosition.Right:
                                startRotation = Quaternion.Euler(0, 0, 0);
                                break;
                            default:
                                startRotation = Quaternion.Euler(0, 0, 0);
                                break;
                        }

                        var instanceMinorPiece = Instantiate(positionData.minorPieces[j].piecePrefab, parentSide);
                        instanceMinorPiece.transform.localPosition              = newPos + positionData.minorPieces[j].transformData.offsetPosition;
                        var randomRotate = positionData.minorPieces[j].transformData.randomRotate;
                        startRotation = randomRotate != Vector3.zero ? startRotation * Quaternion.Euler(Random.Range(0, randomRotate.x), Random.Range(0, randomRotate.y), Random.Range(0, randomRotate.z)) : startRotation;
                        var offsetRotate = positionData.minorPieces[j].transformData.offsetRotate;
                        startRotation = offsetRotate != Vector3.zero ? Quaternion.Euler(offsetRotate.x, offsetRotate.y, offsetRotate.z) : startRotation;
                        instanceMinorPiece.transform.rotation = startRotation;
                        instanceMinorPiece.transform.name             = "(" + position.x + "," + position.y + "," + position.z + ") " + positionData.minorPieces[j].pieceID + " " + positionData.minorPieces[j].piecePrefab.name;
                    }
                }
            }
        }

        /// <summary>
        /// False until an elevator has been instantiated, and false again after ClearMap.
        /// </summary>
        public bool IsReady => _elevatorController != null && _elevatorController.IsReady;
        
        /// <summary>
        /// Does nothing when no elevator exists.
        /// </summary>
        public void SetMove()
        {
            if (_elevatorController != null)
            {
                _elevatorController.StartMove();
            }
        }

        /// <summary>
        /// Relies on the room dictionary keeping insertion order. Entry 0 is the main room, and
        /// entry i matches extraMapDatas[i - 1]. Removing and re-adding entries would break that
        /// pairing. With no rooms, before a map is generated or after ClearMap, there is nothing
        /// to set.
        /// </summary>
        private void ConfigureLightAllMap(bool isDeferredRenderMode)
        {
            if (_roomsDataDict.Count == 0)
            {
                return;
            }

            var mainMapData = _mapConfig.mapData.mainMapData;
            ConfigureLightsForRoom(_roomsDataDict.ElementAt(0).Key, mainMapData, isDeferredRenderMode);
            
            for (int i = 1; i < _roomsDataDict.Count; i++)
            {
                var extraPiecesData = _mapConfig.mapData.extraMapDatas[i - 1].extraMapData;
                ConfigureLightsForRoom(_roomsDataDict.ElementAt(i).Key, extraPiecesData, isDeferredRenderMode);
            }
        }
        
        /// <summary>
        /// A new URandom is made for each room to decide which lights stay on.
        /// </summary>
        private void ConfigureLightsForRoom(GameObject map, MapPiecesData mapPiecesData, bool isDeferredRenderMode = false)
        {
            URandom uRandom = new URandom();
            var lightFXControllers = map.GetComponentsInChildren<LightFXController>();
            
            // When not in deferred mode, every light in the room is turned off and no chances are
            // rolled.
            if (isDeferredRenderMode == false)
            {
                foreach (var light in lightFXControllers)
                {
                    light.TurnOffLight();
                }

                return;
            }
            
            // Every light is switched on first, so the chance pass below can only turn lights off.
            foreach (var light in lightFXControllers)
            {
                light.TurnOnLight();
            }
            
            foreach (var light in lightFXControllers)
            {
                // The chance comes from the first lightImportanceInfos entry with the light's
                // importance, or is 1 when none matches. A false result from Chancef turns the
                // light off again.
                float chance = mapPiecesData.lightImportanceInfos.Find(x => x.lightImportance == light.LightImportance)?.chance ?? 1f;
                if (uRandom.Chancef(chance) == false)
                {
                    light.TurnOffLight();
                }
            }
        }
        
        /// <summary>
        /// The vector parameter goes straight to AddPropInRoom. Depending on the two flags, a box
        /// goes to the vector field, to the spawn-avoid list, to both or to neither.
        /// </summary>
        private void AddPropToAvoid(Vector3 centerPosition, Vector3 size, Vector3 vector, BlockShape shapeID = BlockShape.Circle, bool enemyAvoid = false, bool avoidSpawnEnemy = false)
        {
            if (enemyAvoid)
            {
                // Every prop is added under id 0, the id that RemovePropAvoid clears.
                _vectorFieldSystem.AddPropInRoom(centerPosition, 0, size, vector, shapeID);
            }

            if (avoidSpawnEnemy)
            {
                // Entries get an empty name and the same centre and size as the vector field box.
                _autoSpawnManager.PositionAvoidSpawnEnemy.Add(new PositionAvoidSpawnEnemy
                {
                    name     = String.Empty,
                    position = centerPosition,
                    size     = size
                });
            }
        }

        /// <summary>
        /// Removes every vector field prop under id 0 in one call.
        /// </summary>
        private void RemovePropAvoid()
        {
            _vectorFieldSystem.RemoveProps(0);
        }

        /// <summary>
        /// Drops the cells that nothing claimed: no major or floor prefab, neither one flagged as
        /// placed, and no minor piece with a prefab. Reserved footprint cells stay, because they
        /// are flagged as placed.
        /// </summary>
        private void RemoveKeyHaveNoData(GameObject map)
        {
            if (_roomsDataDict.ContainsKey(map))
            {
                for (int index = _roomsDataDict[map].positionData.Count - 1; index >= 0; index--)
                {
                    PositionData  positionData = _roomsDataDict[map].positionData.ElementAt(index).Value;
                    Vector3 position     = _roomsDataDict[map].positionData.ElementAt(index).Key;

                    // Any one of the four fields marks the cell as used.
                    bool checkCanRemove = positionData.majorPiece.piecePrefab != null || positionData.majorPiece.placed || positionData.floorPiece.piecePrefab != null ||
                                          positionData.floorPiece.placed;

                    for (int i = 0; i < positionData.minorPieces.Count; i++)
                    {
                        if (positionData.minorPieces[i].piecePrefab == null)
                        {
                            continue;
                        }

                        checkCanRemove = true;
                        break;
                    }

                    if (checkCanRemove == false)
                    {
                        _roomsDataDict[map].positionData.Remove(position);
                    }
                }
            }
        }

        private void HandleOnVictory()
        {
        }

        /// <summary>
        /// A null transform means this component's own transform. Children of the root are removed,
        /// entities made for props and colliders are destroyed, avoid data and lists are emptied,
        /// and copied materials are destroyed, so the next GenerateMap starts from empty state.
        /// </summary>
        public void ClearMap(Transform mapTransform)
        {
            if (mapTransform == null)
            {
                mapTransform   = transform;
            }

            if (mapTransform.childCount > 0)
            {
                mapTransform.ClearChildren(true);
            }

            if (_propEntities.Count > 0)
            {
                foreach (var entity in _propEntities)
                {
                    _entityManager.DestroyEntity(entity);
                }
            }

            // _colliderOutSideEntity is not emptied here; GenerateCollider replaces the list on
            // the next build.
            if (_colliderOutSideEntity.Count > 0)
            {
                foreach (var entity in _colliderOutSideEntity)
                {
                    _entityManager.DestroyEntity(entity);
                }
            }

            // Removes the vector field props added through AddPropToAvoid.
            RemovePropAvoid();

            _autoSpawnManager.PositionAvoidSpawnEnemy.Clear();
            _colliderOutSide.Clear();
            // With the dictionary empty, a later render mode change makes ConfigureLightAllMap
            // return at once, and the query methods find no main room.
            _roomsDataDict.Clear();
            _propEntities.Clear();
            _roomSizeData.Clear();

            _elevatorController = null;
            _lightEffectManager.ClearAllLights();
            
            _instancedMaterials.ForEach(Destroy);
            _instancedMaterials.Clear();
        }

        /// <summary>
        /// Builds a LevelData from the arguments with a fixed duration, level and chest timing,
        /// clears the map and generates it. The chest arguments only fill in the LevelData;
        /// GenerateMap does not read chestData.
        /// </summary>
        private void TestGenerateMap(MapData mapData, Transform mapTransform, GameObject chestPrefab, Vector2Int numbersChest, Vector2Int roomSize, Vector3 offsetPosition, int tileSize = 4,
            int numbersHeight = 3, int numbersDeep = 3)
        {
            if (mapTransform == null)
            {
                mapTransform = transform;
            }

            ClearMap(mapTransform);

            LevelData levelData = new LevelData
            {
                levelDuration = 60,
                level         = 0,
                chestData     = new ChestConfig
                {
                    durationSpawnChest = 10,
                    numbersChest       = numbersChest,
                    timeStartSpawnChest = 0
                },
                mapData = new MapConfig
                {
                    mapData       = mapData,
                    roomSize      = roomSize,
                    offsetPosition = offsetPosition,
                    tileSize      = tileSize,
                    numbersHeight = numbersHeight,
                    numbersDeep   = numbersDeep
                }
            };

            GenerateMap(levelData, mapTransform);
        }
        
        private void OnDrawGizmos()
        {
        }

        #endregion
        
        #region Handler

        /// <summary>
        /// The handler can be set or replaced at any time. Pieces instantiated before it is set are
        /// not passed to it later.
        /// </summary>
        public void SetHandler(IMapGeneratorHandler handler)
        {
            _handler = handler;
        }
        
        /// <summary>
        /// The in modifier passes the piece by read-only reference, and the two overloads let the
        /// handler tell floor pieces from major pieces.
        /// </summary>
        private void PostProcessMapObject(GameObject piece,in FloorPiece floorPiece)
        {
            _handler?.ProcessMapObject(piece,floorPiece);
        }
        
        private void PostProcessMapObject(GameObject piece,in MajorPiece majorPiece)
        {
            _handler?.ProcessMapObject(piece,majorPiece);
        }
        #endregion

        #region Query Methods

        /// <summary>
        /// Scans the main room only. Footprint cells reserved for the elevator carry the same piece
        /// ID as the anchor, so the key found may be any cell of the footprint. The main room must
        /// be in the dictionary, so this needs a generated map.
        /// </summary>
        public bool GetElevatorKey(out Vector3 elevatorKey)
        {
            var roomData = _roomsDataDict[_mainMapObj];
            foreach (var kv in roomData.positionData)
            {
                if (kv.Value.floorPiece.pieceID == PieceID.Elevator)
                {
                    elevatorKey = kv.Key;
                    return true;
                }
            }
            elevatorKey = Vector3.zero;
            return false;
        }
        
        /// <summary>
        /// Looks only in the main room. It returns null before generation, after ClearMap, or for a
        /// key with no instantiated object.
        /// </summary>
        public GameObject GetInstancedPieceData(PieceKey pieceKey)
        {
            if (_roomsDataDict.ContainsKey(_mainMapObj))
            {
                var roomData = _roomsDataDict[_mainMapObj];
                if (roomData.activeObjects.ContainsKey(pieceKey))
                {
                    return roomData.activeObjects[pieceKey].gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Lists the main room's floor keys that have an instantiated object, leaving out the
        /// elevator and any piece wider than one cell in x or y, and returns their transforms
        /// through transformMap. Like GetElevatorKey, it needs a generated map.
        /// </summary>
        public List<PieceKey> GetMainFloorObjects(out Dictionary<PieceKey, Transform> transformMap)
        {
            var roomData = _roomsDataDict[_mainMapObj];
            List<PieceKey> floorKeys = new List<PieceKey>();
            transformMap = new Dictionary<PieceKey, Transform>();

            foreach (var kv in roomData.positionData)
            {
                if (kv.Value.floorPiece.pieceID == PieceID.Elevator)
                {
                    continue;
                }

                // Multi-cell pieces are left out, and so are their reserve cells, which carry the
                // same size.
                if (kv.Value.floorPiece.size.x > 1 || kv.Value.floorPiece.size.y > 1)
                {
                    continue;
                }

                Vector3Int pos      = kv.Key.ToRounded();
                // The key uses PieceID.Floor, matching how floor objects were stored.
                PieceKey   pieceKey = new PieceKey { key = pos, piece = PieceID.Floor };

                if (roomData.activeObjects.ContainsKey(pieceKey))
                {
                    transformMap[pieceKey] = roomData.activeObjects[pieceKey].transform;
                    floorKeys.Add(pieceKey);
                }
            }

            return floorKeys;
        }


        #endregion
    }
}
