using System;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX;
using NORDEVEX.Collector;
using NORDEVEX.FSM;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using Xunit;
using Random = UnityEngine.Random;

namespace Game.Tests
{
    public class FloorGenerationTests : EngineTest
    {
        [Fact]
        public void TheSameSeedBuildsTheSameFloorAndAnotherSeedAnother()
        {
            var level = LoadGameScene(Manifest(Map(false)), ScriptableObject.CreateInstance<DifficultyModifierData>(), null, Scores(), Rooms());

            List<string> Build(int seed)
            {
                Random.InitState(seed);
                level.LoadLevel(0);
                var layout = Layout(CoreLifetimeScope.SharedContainer.Resolve<IMapGenerator>());
                level.ClearLevel();
                return layout;
            }

            level.ClearLevel(); // before any floor was built: nothing to clear, and no throw
            var first = Build(7);
            Assert.Contains(first, line => line.Contains(" Door "));
            Assert.Equal(first, Build(7));
            Assert.NotEqual(first, Build(8));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SideRoomsLieAgainstTheMainRoomWhoseDoorsOpenOntoThemAndWhoseExitIsOnItsFloor(bool upDownSpanSides)
        {
            var level = LoadGameScene(Manifest(Map(upDownSpanSides)), ScriptableObject.CreateInstance<DifficultyModifierData>(), null, Scores(), Rooms());
            Random.InitState(7);
            level.LoadLevel(0);

            var map = CoreLifetimeScope.SharedContainer.Resolve<IMapGenerator>();
            var config = level.CurrentLevelData.mapData;
            var rooms = map.RoomsDataDict.ToDictionary(room => room.Key == map.MainMapObject ? PlacePosition.Center : Side(room.Key.name), room => Ground(room.Key, room.Value));
            var main = rooms[PlacePosition.Center];
            // The main room's floor is whole: a floor piece on each of its tiles.
            Assert.Equal(new Area(config.offsetPosition.x, config.offsetPosition.z, config.offsetPosition.x + config.roomSize.x, config.offsetPosition.z + config.roomSize.y), main);
            Assert.Equal(config.roomSize.x / 4 * (config.roomSize.y / 4), map.RoomsDataDict[map.MainMapObject].positionData.Count(c => c.Key.z == 0 && c.Value.floorPiece.placed));

            Assert.Equal(new Area(main.X0, main.Z1, main.X1, rooms[PlacePosition.Right].Z1), rooms[PlacePosition.Right]);
            Assert.Equal(new Area(main.X0, rooms[PlacePosition.Left].Z0, main.X1, main.Z0), rooms[PlacePosition.Left]);
            // Up and Down run along the main room, or along it and the Left and Right rooms.
            var (from, to) = upDownSpanSides ? (rooms[PlacePosition.Left].Z0, rooms[PlacePosition.Right].Z1) : (main.Z0, main.Z1);
            Assert.Equal(new Area(rooms[PlacePosition.Up].X0, from, main.X0, to), rooms[PlacePosition.Up]);
            Assert.Equal(new Area(main.X1, from, rooms[PlacePosition.Down].X1, to), rooms[PlacePosition.Down]);

            // Each door stands in a wall of the main room, at floor level and away from its
            // corners, and opens onto the side room of that wall.
            var doors = map.RoomsDataDict[map.MainMapObject].positionData.Where(c => c.Value.majorPiece.pieceID == PieceID.Door).ToList();
            Assert.Equal(2, doors.Count);
            foreach (var door in doors)
            {
                var side = door.Value.majorPiece.side;
                bool alongZ = side == PlacePosition.Up || side == PlacePosition.Down;
                float at = alongZ ? main.Z0 + door.Key.y * 4f : main.X0 + door.Key.x * 4f;
                Assert.Equal(0f, door.Key.z);
                Assert.InRange(at, (alongZ ? main.Z0 : main.X0) + 8f, (alongZ ? main.Z1 : main.X1) - 8f);
                Assert.InRange(at, alongZ ? rooms[side].Z0 : rooms[side].X0, (alongZ ? rooms[side].Z1 : rooms[side].X1) - 4f);
                float wall = side switch { PlacePosition.Up => main.X0, PlacePosition.Down => main.X1, PlacePosition.Left => main.Z0, _ => main.Z1 };
                Assert.Equal(wall, alongZ ? main.X0 + door.Key.x * 4f : main.Z0 + door.Key.y * 4f);
            }

            // The exit (the elevator) stands on the main room's floor, where the hero may walk.
            Assert.True(map.GetElevatorKey(out var exit));
            var exitCentre = new Vector3(main.X0 + exit.x * 4f + 2f, 0f, main.Z0 + exit.y * 4f + 2f);
            Assert.True(level.IsWithinLevelLayout(exitCentre), $"exit {exit} at {exitCentre} outside {level.MapLayout}");
            Assert.NotNull(map.GetInstancedPieceData(new PieceKey { key = exit.ToRounded(), piece = PieceID.Elevator }));
        }

        [Fact]
        public void TheGraphicQualityMayChangeInARunBeforeAFloorIsBuiltAndAfterItIsCleared()
        {
            var level = LoadGameScene(Manifest(Map(false)), ScriptableObject.CreateInstance<DifficultyModifierData>(), null, Scores(), Rooms(),
                () => Set(UnityEngine.Object.FindObjectOfType<MapGenerator>().gameObject.AddComponent<DeferredRenderMode>(), "mainLight", new GameObject("Sun").AddComponent<Light>()));
            Step();
            CoreLifetimeScope.SharedContainer.Resolve<MasterGameStateMachine>().ChangeState(MasterGameState.InGame);

            TAGameManager.Instance.SetGraphicQuality(GraphicQuality.High, false);
            Random.InitState(7);
            level.LoadLevel(0);
            level.ClearLevel();
            TAGameManager.Instance.SetGraphicQuality(GraphicQuality.Low, false);
        }

        /// <summary>The ground a room's floor tiles cover: world x from X0 to X1, z from Z0 to Z1.</summary>
        private record struct Area(float X0, float Z0, float X1, float Z1);

        /// <summary>The rooms' grids as text: each room's name and place, then each cell's pieces.</summary>
        private static List<string> Layout(IMapGenerator map)
        {
            string Name(GameObject prefab) => prefab ? prefab.name : "-";
            var lines = new List<string>();
            foreach (var room in map.RoomsDataDict)
            {
                lines.Add(room.Key.name + " at " + room.Key.transform.position);
                foreach (var cell in room.Value.positionData.OrderBy(c => c.Key.x).ThenBy(c => c.Key.y).ThenBy(c => c.Key.z))
                {
                    var piece = cell.Value;
                    lines.Add($"{cell.Key} {piece.majorPiece.pieceID} {piece.majorPiece.side} {Name(piece.majorPiece.piecePrefab)} {piece.floorPiece.pieceID} {Name(piece.floorPiece.piecePrefab)}");
                }
            }
            return lines;
        }

        private static PlacePosition Side(string roomName)
        {
            return Enum.GetValues(typeof(PlacePosition)).Cast<PlacePosition>().First(side => roomName.Contains(" " + side + ","));
        }

        private static Area Ground(GameObject room, RoomData data)
        {
            var floor = data.positionData.Where(c => c.Key.z == 0 && c.Value.floorPiece.placed).Select(c => c.Key).ToList();
            var origin = room.transform.position;
            return new Area(origin.x, origin.z, origin.x + (floor.Max(k => k.x) + 1) * 4f, origin.z + (floor.Max(k => k.y) + 1) * 4f);
        }

        /// <summary>
        /// A walled main room with two doors and an elevator, and a side room on each side (Left
        /// and Right first, as the Up and Down rooms that span them read their sizes).
        /// </summary>
        internal static MapData Map(bool upDownSpanSides)
        {
            var map = ScriptableObject.CreateInstance<MapData>();
            map.mainMapData = Pieces("Main",
                Piece(PieceID.Floor, 0, Prefab("FloorA"), Prefab("FloorB")),
                Piece(PieceID.Elevator, 0, Elevator()),
                Piece(PieceID.WallUp, 1, Prefab("Wall")),
                Piece(PieceID.WallDown, 1, Prefab("Wall")),
                Piece(PieceID.WallLeft, 1, Prefab("Wall")),
                Piece(PieceID.WallRight, 1, Prefab("Wall")),
                Door(2));
            foreach (var side in new[] { PlacePosition.Left, PlacePosition.Right, PlacePosition.Up, PlacePosition.Down })
            {
                map.extraMapDatas.Add(new EnvironmentMapData
                {
                    side = side,
                    extraMapData = Pieces("Side", Piece(PieceID.Floor, 0, Prefab("Grass"))),
                    tileSize = 4,
                    numbersHeight = 1,
                    scaleSize = upDownSpanSides && (side == PlacePosition.Up || side == PlacePosition.Down)
                });
            }
            return map;
        }

        private static MapPiecesData Pieces(string name, params PieceData[] pieces)
        {
            var data = ScriptableObject.CreateInstance<MapPiecesData>();
            data.mapName = name;
            data.mapPiecesData.AddRange(pieces);
            data.setChanceData.Add(new DataSetChance { setID = 0, chance = 1 });
            return data;
        }

        private static PieceData Piece(PieceID id, int height, params GameObject[] prefabs)
        {
            return new PieceData
            {
                pieceID = id,
                prefabsDataSet = new List<PiecePrefabDataSet>
                {
                    new PiecePrefabDataSet
                    {
                        numbersHeight = height,
                        piecesPrefabData = prefabs.Select(p => new PiecePrefabData { prefab = p, chance = 1, placePositions = new List<PlacePosition>() }).ToList()
                    }
                }
            };
        }

        private static PieceData Door(int count)
        {
            var door = Piece(PieceID.Door, 0, Prefab("Door"));
            var prefab = door.prefabsDataSet[0].piecesPrefabData[0];
            prefab.placePositions = new List<PlacePosition> { PlacePosition.Up, PlacePosition.Down, PlacePosition.Left, PlacePosition.Right };
            door.prefabsDataSet[0].piecesPrefabData[0] = prefab;
            door.numbersDoor = count;
            return door;
        }

        private static GameObject Prefab(string name) => EngineLoop.Prefab(name);

        private static GameObject Elevator()
        {
            var elevator = Prefab("Elevator");
            var controller = elevator.AddComponent<ElevatorController>();
            var door = new GameObject("CellarDoor");
            door.transform.SetParent(elevator.transform);
            Set(controller, "cellarDoorObj", door);
            Set(controller, "_material", new Material((Shader)null));
            return elevator;
        }

        internal static LevelDataManifest Manifest(MapData map)
        {
            var level = ScriptableObject.CreateInstance<LevelData>();
            level.chestData = new ChestConfig { animationCurve = new AnimationCurve() };
            level.mapData = new MapConfig { mapData = map, tileSize = 4, numbersHeight = 1, jitterClampHeroPos = Vector2.one };
            var manifest = ScriptableObject.CreateInstance<LevelDataManifest>();
            Set(manifest, "levelDatas", new List<LevelData> { level });
            manifest.useGameMaster = true;
            return manifest;
        }

        internal static LevelScores Scores()
        {
            var scores = ScriptableObject.CreateInstance<LevelScores>();
            Set(scores, "scores", new List<LevelScores.Score> { new LevelScores.Score { score = 1f, duration = 60f, dropChanceMultiplier = 1f } });
            return scores;
        }

        internal static GameMasterConfiguration Rooms()
        {
            var rooms = ScriptableObject.CreateInstance<GameMasterConfiguration>();
            Set(rooms, "roomSizeRules", new List<GameMasterConfiguration.RoomSizeRule>
            {
                new GameMasterConfiguration.RoomSizeRule { levelMin = 0, levelMax = 99, baseSize = 5, sizeVariance = 1, maxSideDifference = 1 }
            });
            return rooms;
        }

        private static UnityEngine.Rendering.Volume NewVolume()
        {
            var volume = new GameObject("Volume").AddComponent<UnityEngine.Rendering.Volume>();
            volume.profile = ScriptableObject.CreateInstance<UnityEngine.Rendering.VolumeProfile>();
            volume.profile.components.Add(ScriptableObject.CreateInstance<SCPE.Transition>());
            volume.profile.components.Add(ScriptableObject.CreateInstance<SCPE.Overlay>());
            return volume;
        }

        /// <summary>
        /// The game scene as far as floors and waves need it (WaveTests loads it too): the managers
        /// made and set first, then woken, the GameLifetimeScope registering them. With no wave
        /// profile the game master builds no waves. <paramref name="scene"/>, when given, runs last
        /// while the scene is made, to add or set more of it. Returns the level manager, which loads floors.
        /// </summary>
        internal static LevelManager LoadGameScene(LevelDataManifest levels, DifficultyModifierData difficulty, WaveGenerationProfile waves, LevelScores scores, GameMasterConfiguration rooms, Action scene = null)
        {
            var gameConfig = ScriptableObject.CreateInstance<GameConfig>();
            EngineLoop.RegisterAsset("GameConfig", gameConfig);
            var enemies = waves != null ? waves.enemyManifest : ScriptableObject.CreateInstance<EnemyManifest>();
            var conditions = ScriptableObject.CreateInstance<ConditionManifest>();
            conditions.list = new List<UnlockableEntry>();
            EngineLoop.RegisterAsset("Manifests/ConditionManifest_MAIN", conditions);
            EngineLoop.RegisterAsset("Manifests/EntityPropManifest", ScriptableObject.CreateInstance<EntityPropManifest>());
            var theme = ScriptableObject.CreateInstance<ThematicProfile>();
            theme.colorData = new List<ThematicColorData> { new ThematicColorData() };
            theme.floorChances = new List<ThematicChance>();
            theme.wallChances = new List<ThematicChance>();
            theme.railingChances = new List<ThematicChance>();
            theme.colorThemeChances = new List<ThematicChance>();
            theme.thematicEventChances = new List<ThematicEventChance>();
            LevelManager level = null;
            EngineLoop.Load(() =>
            {
                var services = new GameObject("Services");
                var effects = services.AddComponent<ScreenEffectManager>();
                Set(effects, "_targetVolume", NewVolume());
                Set(effects, "_secondTargetVolume", NewVolume());
                services.AddComponent<CollectorManager>();
                Set(new GameObject("DataManager").AddComponent<DataManager>(), "enemyManifest", enemies);
                var stateMachine = new GameObject("GameStateMachine").AddComponent<GameStateMachine>();
                var menu = new GameObject("MainMenu").AddComponent<MainMenuManager>();
                Set(menu, "globalVolume", NewVolume());
                Set(menu, "mainMenuVolume", NewVolume());
                var gameMasterObject = new GameObject("GameMaster");
                var thematic = gameMasterObject.AddComponent<ThematicController>();
                Set(thematic, "thematicProfile", theme);
                Set(thematic, "mapMaterial", new Material((Shader)null));
                var gameMaster = gameMasterObject.AddComponent<AutoGameMaster>();
                Set(gameMaster, "levelDataManifest", levels);
                Set(gameMaster, "gameMasterConfiguration", rooms);
                Set(gameMaster, "waveProfile", waves);
                Set(gameMaster, "scoreProfile", scores);
                Set(gameMaster, "generateWaves", waves != null);
                level = new GameObject("LevelManager").AddComponent<LevelManager>();
                new GameObject("MapGenerator").AddComponent<MapGenerator>();
                Set(new GameObject("Lights").AddComponent<LightEffectManager>(), "_lightEffectConfigurations",
                    new List<LightEffectManager.LightEffectConfiguration> { new LightEffectManager.LightEffectConfiguration() });
                Set(new GameObject("Props").AddComponent<SpawnPropManager>(), "_data", ScriptableObject.CreateInstance<SpawnPropData>());
                new GameObject("Chests").AddComponent<ChestSpawner>();
                new GameObject("EntityProps").AddComponent<EntityPropProvider>();
                var breakables = new GameObject("Breakables").AddComponent<BreakablePropManager>();
                Set(breakables, "chestDustPrefab", EngineLoop.Prefab("Dust"));
                Set(breakables, "breakChestPieceDustPrefab", EngineLoop.Prefab("PieceDust"));
                var spawner = new GameObject("Spawner").AddComponent<AutoSpawnManager>();
                Set(spawner, "indiPrefabs", EngineLoop.Prefab("Indicator"));
                Set(spawner, "vfxEliteEnemyPrefab", EngineLoop.Prefab("EliteVfx"));
                var characterObject = new GameObject("Character");
                Set(characterObject.AddComponent<DPSTracker>(), "itemManifest", ScriptableObject.CreateInstance<InventoryItemManifest>());
                characterObject.AddComponent<LifeStealTracker>();
                var character = characterObject.AddComponent<CharacterManager>();
                Set(character, "inventoryGrid", new GameObject("Grid").AddComponent<NORDEVEX.UI.InventoryGrid>());
                Set(character, "statScalingConfig", ScriptableObject.CreateInstance<CharacterStatScalingConfig>());
                Set(character, "_aimingMode", ScriptableObject.CreateInstance<IntVariable>());
                Set(character, "_cameraShake", ScriptableObject.CreateInstance<IntVariable>());
                var game = new GameObject("Game").AddComponent<TAGameManager>();
                Set(game, "selectedDifficulty", difficulty);
                Set(game, "gameStateMachine", stateMachine);
                Set(game, "mainMenuManager", menu);
                Set(game, "i2Loader", EngineLoop.Prefab("I2Loader"));
                Set(game, "_gameConfig", gameConfig);
                Set(game, "autoInitializationList", new List<Transform>());
                Set(game, "_damageNumberScale", ScriptableObject.CreateInstance<FloatVariable>());
                Set(game, "levelDataManifest", levels);
                Set(game, "enemyManifest", enemies);
                Set(game, "levelManager", level);
                Set(game, "characterManager", character);
                var scope = new GameObject("Scope").AddComponent<GameLifetimeScope>();
                Set(scope, "autoRegisterComponents", new List<Transform> { services.transform, gameMasterObject.transform });
                scene?.Invoke();
            });
            return level;
        }

        [Fact]
        public void ADoorWiderThanACellReservesItsOtherCellsAsDoorOnItsWallWithoutAPrefab()
        {
            var map = Map(false);
            var doors = map.mainMapData.GetPieceDataByID(PieceID.Door).prefabsDataSet[0].piecesPrefabData;
            var wide = doors[0];
            wide.size = new Vector3Int(2, 1, 1);
            doors[0] = wide;
            var level = LoadGameScene(Manifest(map), ScriptableObject.CreateInstance<DifficultyModifierData>(), null, Scores(), Rooms());
            Random.InitState(8);
            level.LoadLevel(0);

            var generator = CoreLifetimeScope.SharedContainer.Resolve<IMapGenerator>();
            var cells = generator.RoomsDataDict[generator.MainMapObject].positionData.Values
                .Where(c => c.majorPiece.pieceID == PieceID.Door).ToList();
            var anchors = cells.Where(c => c.majorPiece.piecePrefab).ToList();
            var reserved = cells.Where(c => !c.majorPiece.piecePrefab).ToList();
            Assert.NotEmpty(anchors);
            Assert.NotEmpty(reserved);
            Assert.All(reserved, c => Assert.True(c.majorPiece.placed));
            Assert.All(reserved, c => Assert.Contains(c.majorPiece.side, anchors.Select(a => a.majorPiece.side)));
        }

        [Fact]
        public void AFloorPieceThreeTilesWideRolledNearTheFarEdgeGivesWayToOneThatFits()
        {
            var map = Map(false);
            var floors = map.mainMapData.GetPieceDataByID(PieceID.Floor).prefabsDataSet[0].piecesPrefabData;
            var wide = Piece(PieceID.Floor, 0, Prefab("WideFloor")).prefabsDataSet[0].piecesPrefabData[0];
            wide.size = new Vector3Int(3, 3, 1);
            wide.chance = 1000;
            floors.Add(wide);
            var level = LoadGameScene(Manifest(map), ScriptableObject.CreateInstance<DifficultyModifierData>(), null, Scores(), Rooms());
            Random.InitState(7);
            level.LoadLevel(0);

            var generator = CoreLifetimeScope.SharedContainer.Resolve<IMapGenerator>();
            var size = level.CurrentLevelData.mapData.roomSize / 4;
            var placed = generator.RoomsDataDict[generator.MainMapObject].positionData.Where(c => c.Value.floorPiece.piecePrefab && c.Value.floorPiece.piecePrefab.name == "WideFloor").ToList();
            Assert.NotEmpty(placed);
            Assert.All(placed, c => Assert.True(c.Key.x + 3 <= size.x && c.Key.y + 3 <= size.y, $"{c.Key} in {size}"));
        }

        [Fact]
        public void AFloorPieceThatWouldCoverTheElevatorGivesWayToOneThatLeavesItStanding()
        {
            // A two-tile floor piece heads the list, so the fallback of an overlapping roll takes it first.
            var map = Map(false);
            var floors = map.mainMapData.GetPieceDataByID(PieceID.Floor).prefabsDataSet[0].piecesPrefabData;
            var wide = Piece(PieceID.Floor, 0, Prefab("WideFloor")).prefabsDataSet[0].piecesPrefabData[0];
            wide.size = new Vector3Int(2, 2, 1);
            wide.chance = 1000;
            floors.Insert(0, wide);
            var level = LoadGameScene(Manifest(map), ScriptableObject.CreateInstance<DifficultyModifierData>(), null, Scores(), Rooms());
            Random.InitState(7);
            level.LoadLevel(0);

            var generator = CoreLifetimeScope.SharedContainer.Resolve<IMapGenerator>();
            Assert.True(generator.GetElevatorKey(out var exit));
            Assert.NotNull(generator.GetInstancedPieceData(new PieceKey { key = exit.ToRounded(), piece = PieceID.Elevator }));
        }

        [Fact]
        public void MiddleDecorOfTheRandomRoomKindIsSpreadOverTheWholeRoom()
        {
            var map = Map(false);
            var rocks = new PieceDecorPrefabData
            {
                decorPlacePosition = DecorPlacePosition.Middle,
                decorGenerateType = DecorGenerateType.RandomRoom,
                prefabs = new List<DecorPrefabChance> { new DecorPrefabChance { prefab = Prefab("Rock"), chance = 1 } },
                pieceDecorData = new TransformData { size = Vector3Int.one },
                number = new Vector2Int(20, 21)
            };
            map.mainMapData.mapPiecesData.Add(new PieceData
            {
                pieceID = PieceID.Decor,
                decorPrefabsDataSet = new List<PieceDecorPrefabDataSet> { new PieceDecorPrefabDataSet { piecesDecorPrefabData = new List<PieceDecorPrefabData> { rocks } } }
            });
            var level = LoadGameScene(Manifest(map), ScriptableObject.CreateInstance<DifficultyModifierData>(), null, Scores(), Rooms());
            Random.InitState(7);
            level.LoadLevel(0);

            var room = level.CurrentLevelData.mapData.roomSize;
            var placed = CoreLifetimeScope.SharedContainer.Resolve<IMapGenerator>().MainMapObject.GetComponentsInChildren<Transform>()
                .Where(t => t.name.EndsWith(" Decor Rock")).Select(t => t.localPosition).ToList();
            Assert.Equal(20, placed.Count);
            Assert.All(placed, p => Assert.True(p.x < room.x && p.z < room.y, $"{p} in {room}"));
            Assert.Contains(placed, p => p.x > room.x / 2f);
            Assert.Contains(placed, p => p.z > room.y / 2f);
        }

        [Fact]
        public void AFloorPieceThatKeepsPropsOffItRegistersItsVolume()
        {
            var map = Map(false);
            var floors = map.mainMapData.GetPieceDataByID(PieceID.Floor).prefabsDataSet[0].piecesPrefabData;
            var kept = floors[0];
            kept.size = Vector3Int.one;
            kept.avoidInstanCorrupt = true;
            kept.avoidSpawnEnemy = true;
            floors[0] = kept;
            var level = LoadGameScene(Manifest(map), ScriptableObject.CreateInstance<DifficultyModifierData>(), null, Scores(), Rooms());
            Random.InitState(7);
            level.LoadLevel(0);

            var avoided = Get<List<PositionHadPlacedProp>>(UnityEngine.Object.FindObjectOfType<SpawnPropManager>(), "_positionHadPlacedProps");
            Assert.Contains(avoided, p => p.propName == "Floor");
            // Enemies spawn off it: a box of its tile across, one tile more than its height up.
            Assert.Contains(UnityEngine.Object.FindObjectOfType<AutoSpawnManager>().PositionAvoidSpawnEnemy, p => p.size == new Vector3(4f, 8f, 4f));
        }

        [Fact]
        public void TheFallbackFloorPieceThatDrawsFromAListOfPrefabsTakesOneOfThem()
        {
            // The first entry, taken by the fallback when a two-tile roll overlaps, draws from a list.
            var map = Map(false);
            var floors = map.mainMapData.GetPieceDataByID(PieceID.Floor).prefabsDataSet[0].piecesPrefabData;
            var listed = floors[0];
            listed.prefab = null;
            listed.haveMorePrefabs = true;
            listed.prefabs = new List<GameObject> { Prefab("ListedFloor") };
            floors[0] = listed;
            var wide = Piece(PieceID.Floor, 0, Prefab("WideFloor")).prefabsDataSet[0].piecesPrefabData[0];
            wide.size = new Vector3Int(2, 2, 1);
            wide.chance = 1000;
            floors.Add(wide);
            var level = LoadGameScene(Manifest(map), ScriptableObject.CreateInstance<DifficultyModifierData>(), null, Scores(), Rooms());
            Random.InitState(7);
            level.LoadLevel(0);

            var generator = CoreLifetimeScope.SharedContainer.Resolve<IMapGenerator>();
            var cells = generator.RoomsDataDict[generator.MainMapObject].positionData.Values.Select(c => c.floorPiece).ToList();
            Assert.Contains(cells, f => f.piecePrefab && f.piecePrefab.name == "ListedFloor");
            Assert.DoesNotContain(cells, f => f.placed && !f.piecePrefab && f.size == Vector3Int.zero);
        }

        [Fact]
        public void ARolledSetThatSomePieceLacksGivesWayToSetZeroForTheWholeRoom()
        {
            // Set 1 has a floor alone; the other pieces have set 0 only.
            var map = Map(false);
            var setOne = Piece(PieceID.Floor, 0, Prefab("FloorOfSetOne")).prefabsDataSet[0];
            setOne.setID = 1;
            map.mainMapData.GetPieceDataByID(PieceID.Floor).prefabsDataSet.Add(setOne);
            map.mainMapData.setChanceData.Insert(0, new DataSetChance { setID = 1, chance = 1 });
            var level = LoadGameScene(Manifest(map), ScriptableObject.CreateInstance<DifficultyModifierData>(), null, Scores(), Rooms());

            for (int seed = 1; seed <= 8; seed++)
            {
                Random.InitState(seed);
                level.LoadLevel(0);
                Assert.DoesNotContain(Layout(CoreLifetimeScope.SharedContainer.Resolve<IMapGenerator>()), line => line.Contains("FloorOfSetOne"));
                level.ClearLevel();
            }
        }

        [Fact]
        public void ADoorEntryThatDrawsFromAListOfPrefabsIsRolledByItsWeight()
        {
            // Beside the single-prefab door, an entry with no single prefab that draws from its
            // own list, weighted 1000 to 1.
            var map = Map(false);
            var doors = map.mainMapData.GetPieceDataByID(PieceID.Door).prefabsDataSet[0].piecesPrefabData;
            var listed = doors[0];
            listed.prefab = null;
            listed.haveMorePrefabs = true;
            listed.prefabs = new List<GameObject> { Prefab("ListedDoor") };
            listed.chance = 1000;
            doors.Add(listed);
            var level = LoadGameScene(Manifest(map), ScriptableObject.CreateInstance<DifficultyModifierData>(), null, Scores(), Rooms());
            Random.InitState(7);
            level.LoadLevel(0);

            var generator = CoreLifetimeScope.SharedContainer.Resolve<IMapGenerator>();
            var placed = generator.RoomsDataDict[generator.MainMapObject].positionData.Values
                .Where(c => c.majorPiece.pieceID == PieceID.Door && c.majorPiece.piecePrefab)
                .Select(c => c.majorPiece.piecePrefab.name).ToList();
            Assert.NotEmpty(placed);
            Assert.All(placed, name => Assert.Equal("ListedDoor", name));
        }
    }
}
