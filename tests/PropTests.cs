/*
 * Tests the props placed on a generated floor: falling chests, seeded scatter, physics props,
 * floor lights, breakable props with their pieces and drops, and spike traps. Each test first
 * edits the shared manifests and floor data. Load then builds the floor-generation game scene with
 * those manifests registered, and StartFloor or LoadLevel generates floor 0 from a fixed seed.
 * Results are read back after a counted number of Steps, both from ECS entities through the
 * default world's EntityManager and from GameObjects found in the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX;
using NORDEVEX.FSM;
using Unity.Collections;
using Unity.Entities;
using Unity.Physics.Authoring;
using Unity.Transforms;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Game.Tests
{
    public class PropTests : EngineTest
    {
        /// <summary>
        /// Looked up on each use, so it reaches the world of the scene that is loaded at that
        /// moment.
        /// </summary>
        private static EntityManager Entities => World.DefaultGameObjectInjectionWorld.EntityManager;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from fresh, empty
        /// manifests. Tests add their entries to them before calling Load, which registers the prop
        /// manifest.
        /// </summary>
        private readonly EntityPropManifest _props = ScriptableObject.CreateInstance<EntityPropManifest>();
        private readonly BreakPropManifest _pieces = ScriptableObject.CreateInstance<BreakPropManifest>();
        /// <summary>
        /// A one-floor level manifest built from FloorGenerationTests' map. Floor reads its level
        /// 0, which is the floor every test loads.
        /// </summary>
        private readonly LevelDataManifest _levels = FloorGenerationTests.Manifest(FloorGenerationTests.Map(false));
        private readonly GameObject _chest = EngineLoop.Prefab("Chest");
        private ChestSpawner _chests;
        private LevelManager _level;

        public PropTests()
        {
            // The chest prefab gets physics body authoring and is listed as the Chest prop, so
            // every test's prop manifest has at least this one entry.
            _chest.AddComponent<PhysicsBodyAuthoring>();
            _props.props.Add(new EntityPropManifest.PropEntry { propID = EntityPropID.Chest, prefab = _chest });
        }

        private LevelData Floor => _levels.GetLevelData(0);

        /// <summary>
        /// The game scene of FloorGenerationTests with the prop manifests and prefabs set as the
        /// inspector has them; <paramref name="scene"/> adds or sets more.
        /// </summary>
        private LevelManager Load(Action scene = null)
        {
            // The callback runs inside the scene build, where the spawners and managers it looks
            // up already exist. It registers the prop manifest and sets their prefab and manifest
            // fields by name.
            _level = FloorGenerationTests.LoadGameScene(_levels, ScriptableObject.CreateInstance<DifficultyModifierData>(), null,
                FloorGenerationTests.Scores(), FloorGenerationTests.Rooms(), () =>
                {
                    EngineLoop.RegisterAsset("Manifests/EntityPropManifest", _props);
                    _chests = Object.FindObjectOfType<ChestSpawner>();
                    Set(_chests, "chestColliderPrefab", EngineLoop.Prefab("ChestCollider"));
                    Set(_chests, "chestIndicatorPrefab", EngineLoop.Prefab("ChestIndicator"));
                    Set(Object.FindObjectOfType<BreakablePropManager>(), "_breakPropManifest", _pieces);
                    var sound = new GameObject("SoundManager", typeof(AudioSource)).AddComponent<SoundManager>();
                    sound.soundCollection = ScriptableObject.CreateInstance<SoundCollection>();
                    sound.soundCollection.sounds = new List<GameSoundElement>();
                    // A floor without waves is won at once: the spawner that declares it stays off.
                    Object.FindObjectOfType<AutoSpawnManager>().enabled = false;
                    // Runs after the defaults are set, so a test's callback can add to them or
                    // override them.
                    scene?.Invoke();
                });
            return _level;
        }

        /// <summary>Loads the first floor from the seed and starts it, its elevator arrived.</summary>
        private void StartFloor()
        {
            // Seed 7 fixes the generated layout, so the chest positions and spacing asserted later
            // come out the same on every run.
            Random.InitState(7);
            _level.LoadLevel(0);
            _level.StartLevel();
            // The elevator's ride carries the hero, whom this scene leaves out: it has arrived.
            Set(Object.FindObjectOfType<ElevatorController>(), "isReady", true);
            // Forced rather than requested, so the in-level state is entered whatever state the
            // scene is in.
            GameStateMachine.Instance.ForceChangeState(StateID.LevelInGame);
        }

        private static List<Entity> With<T>()
        {
            // The Temp array is copied into a list so it can be disposed at once, and callers get
            // a list that needs no disposal.
            var array = Entities.CreateEntityQuery(typeof(T)).ToEntityArray(Allocator.Temp);
            var list = array.ToList();
            array.Dispose();
            return list;
        }

        private static Vector3 Position(Entity entity) => Entities.GetComponentData<Translation>(entity).Value;

        [Fact]
        public void ChestsFallIntoTheMainRoomWithinTheFloorsSpawnWindowWithTheirLevelsHealth()
        {
            // Asks for two chests in a window that opens at 1 s and lasts 2 s, with a flat curve
            // at 1.
            Floor.chestData = new ChestConfig
            {
                numbersChest = new Vector2Int(2, 3), timeStartSpawnChest = 1f, durationSpawnChest = 2f,
                animationCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f))
            };
            _levels.maxNumberChestInScene = 5;
            Load();
            // Set after loading, on the config that the loaded manager holds. This floor's chests
            // are expected to get 15 health from it.
            TAGameManager.Instance.GameConfig.chestHealthConfig = new Vector2(10f, 5f);
            StartFloor();

            // 50 steps still fall before the 1 s start, so no chest is down yet. The 150 steps
            // that follow reach past the window's end at 3 s.
            Step(50);
            Assert.Empty(_chests.ChestData);

            Step(150);
            var layout = _level.MapLayout;
            // numbersChest (2, 3) comes out as 2 chests here.
            Assert.Equal(2, _chests.CurrentNumberChest);
            Assert.Equal(2, _chests.ChestData.Count);
            foreach (var chest in _chests.ChestData)
            {
                var at = Position(chest.Key);
                // The asserts read MapLayout as origin (x, y) and size (z, w). Chests must sit at
                // height 10 with 4 units of margin inside the room.
                Assert.Equal(10f, at.y);
                Assert.InRange(at.x, layout.x + 4f, layout.x + layout.z - 4f);
                Assert.InRange(at.z, layout.y + 4f, layout.y + layout.w - 4f);
                Assert.Equal(15f, Entities.GetComponentData<BreakablePropComponent>(chest.Key).hp);
                Assert.True(Vector3.Distance(at, chest.Value.chestCollider.transform.position) < 1e-4f);
            }
            var spots = _chests.ChestData.Keys.Select(Position).ToList();
            Assert.True(Vector3.Distance(spots[0], spots[1]) > 2.5f);

            // Each chest's collider follows it as it falls.
            var first = _chests.ChestData.First();
            // The entity is moved to the ground by hand and stepped once, which shows that the
            // collider takes the entity's new height.
            Entities.SetComponentData(first.Key, new Translation { Value = new Vector3(spots[0].x, 0f, spots[0].z) });
            Step();
            Assert.Equal(0f, first.Value.chestCollider.transform.position.y);
        }

        [Fact]
        public void NoMoreChestsThanTheScenesCapAreDownAtOnce()
        {
            Floor.chestData = new ChestConfig
            {
                numbersChest = new Vector2Int(3, 4), timeStartSpawnChest = 0f, durationSpawnChest = 1f,
                animationCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f))
            };
            // Three or four chests are asked for, but the scene cap of 1 holds them to one. The 90
            // steps cover the whole 0 to 1 s window.
            _levels.maxNumberChestInScene = 1;
            Load();
            StartFloor();

            Step(90);

            Assert.Single(_chests.ChestData);
        }

        /// <summary>
        /// Returns the first main-map piece data with this ID.
        /// </summary>
        private static PieceData MainPiece(MapData map, PieceID id) => map.mainMapData.mapPiecesData.First(p => p.pieceID == id);

        [Fact]
        public void TheSameSeedScattersTheSamePropsNoneOnTheElevatorOrPastTheRoomsEdge()
        {
            var map = Floor.mapData.mapData;
            // The elevator keeps its one-tile footprint free of props.
            var elevator = MainPiece(map, PieceID.Elevator).prefabsDataSet[0];
            // The with-expression replaces the first elevator prefab's size with a single 1 x 1 x
            // 1 tile.
            elevator.piecesPrefabData[0] = elevator.piecesPrefabData[0] with { size = new Vector3Int(1, 1, 1) };
            // Each rock has radius 1. Build expects every rock to sit at least 1 inside the room's
            // edge and more than 2 from any other rock.
            var rocks = new PropData
            {
                name = "Rocks", spawnPattern = SpawnPattern.Perlin,
                noiseSetting = new NoiseSetting { tableSize = 8, scale = 0.37f, threshold = 0.5f },
                propPrefabsData = new List<PropData.PropPrefabData> { new PropData.PropPrefabData { propPrefab = EngineLoop.Prefab("Rock"), chance = 1, radius = 1f } }
            };
            var data = ScriptableObject.CreateInstance<SpawnPropData>();
            data.spawnData.Add(rocks);
            Load(() => Set(Object.FindObjectOfType<SpawnPropManager>(), "_data", data));
            var manager = Object.FindObjectOfType<SpawnPropManager>();
            var mapGenerator = CoreLifetimeScope.SharedContainer.Resolve<IMapGenerator>();

            // Generates floor 0 from the given seed, checks every rock against the room's edge,
            // the elevator and the other rocks, then clears the level. It returns the rock
            // positions in hierarchy order, so equal layouts give equal lists.
            List<Vector3> Build(int seed)
            {
                Random.InitState(seed);
                _level.LoadLevel(0);
                var props = manager.transform.Find("Rocks").Cast<Transform>().Select(t => t.position).ToList();
                var layout = _level.MapLayout;
                Assert.True(mapGenerator.GetElevatorKey(out var key));
                // The elevator tile's corner in world space: the main map object's position plus
                // the elevator key times 4 units on x and z.
                var corner = mapGenerator.MainMapObject.transform.position + new Vector3(key.x * 4f, 0f, key.y * 4f);
                foreach (var prop in props)
                {
                    Assert.InRange(prop.x, layout.x + 1f, layout.x + layout.z - 1f);
                    Assert.InRange(prop.z, layout.y + 1f, layout.y + layout.w - 1f);
                    // A square from 2 units before the corner to 5 units past it, on both x and z,
                    // must hold no rock.
                    Assert.False(prop.x > corner.x - 2f && prop.x < corner.x + 5f && prop.z > corner.z - 2f && prop.z < corner.z + 5f, $"{prop} on the elevator at {corner}");
                    Assert.All(props.Where(other => other != prop), other => Assert.True(Vector3.Distance(prop, other) > 2f));
                }
                // The level is cleared and stepped once between builds, so each call generates on
                // a fresh floor.
                _level.ClearLevel();
                Step();
                return props;
            }

            var first = Build(3);
            Assert.NotEmpty(first);
            // Seed 3 must repeat the layout exactly, and seed 4 must change it.
            Assert.Equal(first, Build(3));
            Assert.NotEqual(first, Build(4));
        }

        [Fact]
        public void PhysicsPropsWaitWithoutABodyThenTheirSimulatedCopiesTakeTheirPlace()
        {
            var barrel = EngineLoop.Prefab("Barrel");
            barrel.AddComponent<PhysicsBodyAuthoring>();
            var barrels = new PropData
            {
                name = "Barrels", spawnPattern = SpawnPattern.Physics, limitNumber = new Vector2Int(3, 4),
                propPrefabsData = new List<PropData.PropPrefabData> { new PropData.PropPrefabData { propPrefab = barrel, propType = PropType.Physics, instantiateEntity = true } }
            };
            var data = ScriptableObject.CreateInstance<SpawnPropData>();
            data.spawnData.Add(barrels);
            Load(() => Set(Object.FindObjectOfType<SpawnPropManager>(), "_data", data));
            StartFloor();

            // This is the manager's own list, and it keeps growing. placed snapshots the first
            // entries before the simulated copies are added after them.
            var props = Get<List<Entity>>(Object.FindObjectOfType<SpawnPropManager>(), "_propsEntity");
            var placed = props.ToList();
            // limitNumber (3, 4) comes out as 3 barrels, none of which has a velocity component
            // yet.
            Assert.Equal(3, placed.Count);
            Assert.All(placed, entity => Assert.False(Entities.HasComponent<Unity.Physics.PhysicsVelocity>(entity)));
            var positions = placed.Select(Position).ToList();
            // By then the three bodiless entities are gone, and their copies, which have velocity,
            // follow in the list at the same positions and in the same order.
            Step(190); // after three seconds
            Assert.All(placed, entity => Assert.False(Entities.Exists(entity)));
            Assert.Equal(positions, props.Skip(3).Select(Position));
            Assert.All(props.Skip(3), entity => Assert.True(Entities.HasComponent<Unity.Physics.PhysicsVelocity>(entity)));
        }

        /// <summary>A floor lamp: the controller, its light (intensity 2) and its glowing model.</summary>
        private static GameObject Lamp(LightImportance importance)
        {
            var lamp = new GameObject("Lamp " + importance);
            var controller = lamp.AddComponent<LightFXController>();
            var light = new GameObject("Light").AddComponent<Light>();
            light.intensity = 2f;
            light.transform.SetParent(lamp.transform);
            var model = new GameObject("Model").AddComponent<MeshRenderer>();
            // A material with no shader is enough here, since only its _EmissionColor property is
            // set and read back.
            model.sharedMaterial = new Material((Shader)null);
            model.sharedMaterial.SetColor("_EmissionColor", Color.white);
            model.transform.SetParent(lamp.transform);
            // The importance and the Light are passed in through named fields. The model is found
            // later as the lamp's child MeshRenderer.
            Set(controller, "lightImportance", importance);
            Set(controller, "light", light);
            return lamp;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FloorLightsStayOnByTheirImportancesChanceAndGlowByTheCurveInThePalettesColours(bool singleColour)
        {
            var map = Floor.mapData.mapData;
            // Each floor prefab gets one High lamp and one Low lamp, so the counts of lit and
            // unlit lamps must match.
            foreach (var prefab in MainPiece(map, PieceID.Floor).prefabsDataSet[0].piecesPrefabData)
            {
                Lamp(LightImportance.High).transform.SetParent(prefab.prefab.transform);
                Lamp(LightImportance.Low).transform.SetParent(prefab.prefab.transform);
            }
            // Low lamps get a chance of 0 to stay lit. High has no entry of its own, and the test
            // expects every High lamp lit.
            map.mainMapData.lightImportanceInfos.Add(new MapPiecesData.LightImportanceInfo { lightImportance = LightImportance.Low, chance = 0f });
            var palette = new List<LightEffectManager.LightColor>
            {
                new LightEffectManager.LightColor { lightColor = Color.red, emissionColor = Color.red },
                new LightEffectManager.LightColor { lightColor = Color.blue, emissionColor = Color.blue }
            };
            Load(() =>
            {
                var lights = Object.FindObjectOfType<LightEffectManager>();
                Set(lights, "_lightEffectConfigurations", new List<LightEffectManager.LightEffectConfiguration>
                {
                    new LightEffectManager.LightEffectConfiguration { cycleDuration = 2f, intensityCurve = new AnimationCurve(new Keyframe(0f, 0.5f), new Keyframe(1f, 0.5f)) }
                });
                Set(lights, "_lightColorPalette", palette);
                Set(lights, "useRandomLightColors", true);
                Set(lights, "useSingleColorPerFloor", singleColour);
            });
            // Seed 5 makes the lamps draw both palette colours when colours may differ within a
            // floor.
            Random.InitState(5);
            _level.LoadLevel(0);
            Step(3);

            // Only lamps whose root is the LevelManager count, which are the ones instanced into
            // the generated floor.
            var lamps = Object.FindObjectsOfType<LightFXController>().Where(l => l.transform.root.name == "LevelManager").ToList();
            var on = lamps.Where(l => l.LightImportance == LightImportance.High).ToList();
            var off = lamps.Where(l => l.LightImportance == LightImportance.Low).ToList();
            Assert.NotEmpty(on);
            Assert.Equal(on.Count, off.Count);
            Assert.All(on, lamp =>
            {
                Assert.True(lamp.HasLight && lamp.Light.gameObject.activeSelf);
                Assert.Equal(1f, lamp.Light.intensity);
            });
            Assert.All(off, lamp =>
            {
                // Unlit lamps lose their light and turn their model's emission black, but keep the
                // authored intensity of 2.
                Assert.False(lamp.HasLight || lamp.Light.gameObject.activeSelf);
                Assert.Equal(2f, lamp.Light.intensity);
                Assert.Equal(Color.black, lamp.GetComponentInChildren<MeshRenderer>().sharedMaterial.GetColor("_EmissionColor"));
            });
            var colours = on.Select(lamp => lamp.Light.color).Distinct().ToList();
            Assert.All(colours, colour => Assert.Contains(colour, new[] { Color.red, Color.blue }));
            Assert.Equal(singleColour ? 1 : 2, colours.Count);
        }

        /// <summary>A hit of the hero's: an attack of this damage (radius 1) at the position.</summary>
        private static void Strike(Vector3 position, float damage)
        {
            var attack = Entities.CreateEntity();
            Entities.AddComponentData(attack, new Translation { Value = position });
            Entities.AddComponentData(attack, new AttackComponent { damage = damage, radius = 1f, alwayPassthrough = true });
            Entities.AddComponentData(attack, new LifeTimeComponent { lifetime = 0.1f, totalLifetime = 0.1f });
        }

        /// <summary>
        /// One entry per prop and tile. Each offset adds one piece, placed relative to the broken
        /// prop.
        /// </summary>
        private static BreakPropManifest.BreakPropEntry Pieces(EntityPropID prop, int tile, params Vector3[] offsets)
        {
            return new BreakPropManifest.BreakPropEntry
            {
                propID = prop, tile = tile,
                pieces = offsets.Select(offset => new BreakPieceData { piecePrefab = EngineLoop.Prefab("Piece"), offsetPosition = offset }).ToList()
            };
        }

        /// <summary>Entities that are pieces of broken props (they sink away at the end of their lifetime).</summary>
        private static List<Vector3> PiecesLeft() => With<LifeTimeComponent>().Where(e => Entities.GetComponentData<LifeTimeComponent>(e).useDifferentClean).Select(Position).ToList();

        /// <summary>
        /// A profile that rolls this type every time, because its only chance is 1.
        /// </summary>
        private static BreakableDropProfile Drops(BreakableEntityType type)
        {
            var profile = ScriptableObject.CreateInstance<BreakableDropProfile>();
            profile.chances = new List<BreakableDropChance> { new BreakableDropChance { type = type, dropChance = 1f } };
            return profile;
        }

        /// <summary>Drop rules: the danger pickup below half health, the plain one otherwise.</summary>
        private BreakableDropRuleProcessor Rules()
        {
            var rules = ScriptableObject.CreateInstance<BreakableDropRule>();
            rules.defaultProfile = Drops(BreakableEntityType.ItemPickUp);
            rules.selectors = new List<BreakableDropRule.ProfileSelector>
            {
                new BreakableDropRule.ProfileSelector { selectorType = BreakableDropRule.SelectorType.HealthRatioBelow, value = 0.5f, profile = Drops(BreakableEntityType.ItemPickUpDanger) }
            };
            // The processor lives on its own GameObject. The barrel test only needs it in the
            // scene, while the drop-rule test calls it directly.
            var processor = new GameObject("DropRules").AddComponent<BreakableDropRuleProcessor>();
            Set(processor, "rules", rules);
            return processor;
        }

        [Fact]
        public void APropBrokenByHitsFallsIntoItsTilesPiecesAndDropsWhatTheRulesRollUntilTheMapIsCleared()
        {
            var gold = EngineLoop.Prefab("GoldPickup");
            // The half scale marks the gold drop, which the test later finds by a NonUniformScale
            // x of 0.5.
            gold.transform.localScale = Vector3.one * 0.5f;
            _props.props.Add(new EntityPropManifest.PropEntry { propID = EntityPropID.Gold01, prefab = gold });
            _props.breakableEntityTypes.Add(new BreakablePropID { type = BreakableEntityType.ItemPickUp, propID = EntityPropID.Gold01 });
            // The barrel gets two tiles: tile 0 with one piece and tile 1 with two.
            _pieces.breakProps.Add(Pieces(EntityPropID.BreakableBarrel, 0, Vector3.zero));
            _pieces.breakProps.Add(Pieces(EntityPropID.BreakableBarrel, 1, new Vector3(0f, 0f, 1f), new Vector3(0f, 1f, 0f)));
            Load(() =>
            {
                Rules();
                Set(Object.FindObjectOfType<BreakablePropManager>(), "lootRayPrefab", EngineLoop.Prefab("LootRay"));
            });
            Random.InitState(1);
            _level.LoadLevel(0);
            // With full health the health ratio is 1, which is not below 0.5, so the plain gold
            // drop is the one rolled.
            GameStateMachine.Instance.ForceChangeState(StateID.GamePlay);
            Assert.True(CharacterManager.Instance.MaxHealth > 0f);
            CharacterManager.Instance.Health = CharacterManager.Instance.MaxHealth;
            var barrel = Entities.CreateEntity();
            Entities.AddComponentData(barrel, new Translation { Value = new Vector3(2f, 0f, 2f) });
            Entities.AddComponentData(barrel, new Rotation { Value = Quaternion.Euler(0f, 90f, 0f) });
            // 15 health and a parameters.x of 1. When it breaks, the test expects tile 1's pieces.
            Entities.AddComponentData(barrel, new BreakablePropComponent { breakPropID = EntityPropID.BreakableBarrel, hp = 15f, parameters = new Unity.Mathematics.float4(1f, 0f, 0f, 0f), canSpawnDust = true });

            // A hit for 10 at (2, 0, 1.5), half a unit from the barrel at (2, 0, 2) and within the
            // attack's radius of 1.
            Strike(new Vector3(2f, 0f, 1.5f), 10f);
            Step();

            // The first hit leaves 5 health and raises its dust, once.
            Assert.Equal(5f, Entities.GetComponentData<BreakablePropComponent>(barrel).hp);
            Assert.False(Entities.GetComponentData<BreakablePropComponent>(barrel).canSpawnDust);
            Assert.Empty(PiecesLeft());

            Strike(new Vector3(2f, 0f, 1.5f), 10f);
            Step();

            Assert.False(Entities.Exists(barrel));
            // Tile 1's two pieces, their offsets turned with the barrel.
            var pieces = PiecesLeft();
            // Euler(0, 90, 0) turns the offset (0, 0, 1) into (1, 0, 0), which puts that piece at
            // (3, 0, 2). The upward offset (0, 1, 0) is unchanged and lands at (2, 1, 2).
            Assert.Equal(2, pieces.Count);
            Assert.Contains(pieces, at => Vector3.Distance(at, new Vector3(3f, 0f, 2f)) < 1e-4f);
            Assert.Contains(pieces, at => Vector3.Distance(at, new Vector3(2f, 1f, 2f)) < 1e-4f);
            // The plain drop: the gold pickup on the barrel's spot, under its loot ray.
            var drop = Assert.Single(With<NonUniformScale>().Where(e => Entities.GetComponentData<NonUniformScale>(e).Value.x == 0.5f));
            Assert.Equal(new Vector3(2f, 0f, 2f), Position(drop));
            var ray = Assert.Single(Object.FindObjectsOfType<Transform>().Where(t => t.name.StartsWith("LootRay")));
            Assert.Equal(new Vector3(2f, 0f, 2f), ray.position);

            // The leftover pieces go as soon as the level is cleared, with no Step in between.
            _level.ClearLevel();
            Assert.Empty(PiecesLeft());
        }

        [Fact]
        public void DropRulesGiveTheFirstMatchingHealthProfilesDrops()
        {
            // A lone hero scene with max health 20. Only the prop manifest is registered before
            // the rule processor is built.
            var character = CharacterStatTests.LoadScene(CharacterStatTests.Hero(stat => { }));
            EngineLoop.RegisterAsset("Manifests/EntityPropManifest", _props);
            BreakableDropRuleProcessor rules = null;
            EngineLoop.Load(() => rules = Rules());

            Assert.Equal(20f, character.MaxHealth);
            Assert.Equal(BreakableEntityType.ItemPickUp, rules.GetRandomType());
            // 10 of 20 is a ratio of exactly 0.5, which is not below 0.5, so the default profile
            // still applies. At 9 the ratio is 0.45, and the danger selector applies instead.
            character.Health = 10f;
            Assert.Equal(BreakableEntityType.ItemPickUp, rules.GetRandomType());
            character.Health = 9f;
            Assert.Equal(BreakableEntityType.ItemPickUpDanger, rules.GetRandomType());
        }

        [Fact]
        public void AChestBrokenByAHitGivesItsGoldAndClearingTheFloorTakesTheOtherChests()
        {
            _pieces.breakProps.Add(Pieces(EntityPropID.Chest, 0, Vector3.zero, Vector3.up, Vector3.right));
            Load();
            // The health range (4, 0) gives these chests 4 health, and the gold range (7, 8) gives
            // 7.
            TAGameManager.Instance.GameConfig.chestHealthConfig = new Vector2(4f, 0f);
            TAGameManager.Instance.GameConfig.numberGoldInChest = new Vector2Int(7, 8);
            Random.InitState(1);
            _level.LoadLevel(0);
            _level.SpawnChest(new Vector3(2f, 0f, 2f));
            _level.SpawnChest(new Vector3(-2f, 0f, -2f));
            // Keyed by x, 2 or -2, so the two chests can be told apart.
            var chests = _chests.ChestData.ToDictionary(c => Position(c.Key).x, c => c);
            Assert.Equal(2, _chests.CurrentNumberChest);

            // The chest on (2, 2) has 4 health; the hit beside it breaks it.
            Strike(new Vector3(2f, 10f, 1.5f), 5f);
            Step();

            Assert.False(Entities.Exists(chests[2f].Key));
            // A destroyed Unity object converts to false, so this checks that the chest's collider
            // was destroyed.
            Assert.False(chests[2f].Value.chestCollider);
            Assert.Equal(1, _chests.CurrentNumberChest);
            Assert.Equal(3, PiecesLeft().Count);
            var reward = Assert.Single(With<AttractorComponent>());
            Assert.Equal(AttractorType.Bonus, Entities.GetComponentData<AttractorComponent>(reward).attractorType);
            Assert.Equal(7, Entities.GetComponentData<AttractorComponent>(reward).bonus);
            // The hit of 5 against 4 health broke only the chest at (2, 2). The one at (-2, -2)
            // still stands.
            Assert.True(Entities.Exists(chests[-2f].Key));

            // Clearing the level and stepping once removes the chest still standing, its collider
            // and its record, and sets the count back to 0.
            _level.ClearLevel();
            Step();

            Assert.False(Entities.Exists(chests[-2f].Key));
            Assert.False(chests[-2f].Value.chestCollider);
            Assert.Empty(_chests.ChestData);
            Assert.Equal(0, _chests.CurrentNumberChest);
            Assert.Empty(PiecesLeft());
        }

        /// <summary>
        /// The spike trap (its hero-hitting part 1.5 around it, its enemy-hitting part a 2 x 2
        /// box), acting half a second then resting a second, and the floor's trap counts.
        /// </summary>
        private TrapDataManifest Traps(params int[] counts)
        {
            var traps = ScriptableObject.CreateInstance<TrapDataManifest>();
            traps.trapList.Add(new TrapDataManifest.TrapData
            {
                trapID = TrapID.Spikes, enemyAttackPrefab = EngineLoop.Prefab("SpikesHitEnemies"), playerAttackPrefab = EngineLoop.Prefab("SpikesHitHero"),
                damageToEnemy = new Vector2(2f, 3f), damageToHero = new Vector2(1f, 1f), areaOfEnemyDamage = new Vector3(2f, 1f, 2f),
                radiusOfHeroDamage = 1.5f, posYOffsetWhenSpawn = 0.25f, cooldown = 1f, actionTime = 0.5f
            });
            // Per-floor counts, set by name. With { 1, 3 }, loading floor 0 places 3, the entry
            // that follows floor 0's. A single entry { 2 } places 2.
            Set(traps, "trapCountByLevel", counts.ToList());
            return traps;
        }

        /// <summary>
        /// A trap floor tile for the trap event, which the thematic profile always rolls: as
        /// many copies as the trap manifest counts for the next floor.
        /// </summary>
        private GameObject LoadWithTrapEvent(TrapDataManifest traps)
        {
            var trap = EngineLoop.Prefab("SpikeTrap");
            // The event's only piece is the trap floor tile: chance 1, border positions, and
            // instanced as both an entity and a GameObject.
            var pieces = ScriptableObject.CreateInstance<MapPiecesData>();
            pieces.mapPiecesData.Add(new PieceData
            {
                pieceID = PieceID.Floor,
                prefabsDataSet = new List<PiecePrefabDataSet>
                {
                    new PiecePrefabDataSet { piecesPrefabData = new List<PiecePrefabData> { new PiecePrefabData { prefab = trap, chance = 1, placePositions = new List<PlacePosition> { PlacePosition.Border }, instanEntityAndObj = true } } }
                }
            });
            var trapEvent = ScriptableObject.CreateInstance<ThematicEvent>();
            trapEvent.eventType = ThematicEventType.TrapObstacles;
            trapEvent.eventData = pieces;
            trapEvent.rejectPositions = new List<PlacePosition>();
            Load(() =>
            {
                // A TrapManager is added to the scene and given this manifest.
                Set(new GameObject("Traps").AddComponent<TrapManager>(), "trapManifest", traps);
                // Events come with a theme: a railing one, whose patch changes nothing here.
                var theme = Get<ThematicProfile>(Object.FindObjectOfType<ThematicController>(), "thematicProfile");
                theme.railingChances = new List<ThematicChance> { new ThematicChance { themeID = MapThemeID.Type_A, chance = 1f } };
                theme.railingData = new List<ThematicMapData> { new ThematicMapData { themeID = MapThemeID.Type_A, patchData = ScriptableObject.CreateInstance<MapPiecesData>() } };
                theme.thematicEventChances.Add(new ThematicEventChance { thematicEvent = trapEvent, chance = 1f });
            });
            Step();
            return trap;
        }

        [Theory]
        [InlineData(new[] { 1, 3 }, 3)]
        [InlineData(new[] { 2 }, 2)]
        public void TheTrapEventPlacesTheTrapCountOfTheNextFloor(int[] counts, int placed)
        {
            LoadWithTrapEvent(Traps(counts));
            Random.InitState(2);
            _level.LoadLevel(0);

            Assert.Equal(placed, Object.FindObjectsOfType<Transform>().Count(t => t.name.Contains(" SpikeTrap ")));
        }

        [Fact]
        public void ASpikeTrapStrikesEnemiesInItsBoxAndTheHeroAroundItEachTimeItActs()
        {
            var trap = LoadWithTrapEvent(Traps(1));
            // What the trap's authoring gives its entity.
            Entities.AddComponentData(EntityPropProvider.Instance.ConvertEntity(trap), new TrapComponent { trapID = TrapID.Spikes });
            Random.InitState(2);
            _level.LoadLevel(0);
            var spikes = Assert.Single(With<TrapComponent>());
            // Enemies are placed relative to the spike's own position. An offset of 0.9 on x and z
            // is inside the 2 x 2 box, whose half-width is 1, while 1.2 on x is outside it.
            Vector3 at = Position(spikes);
            var near = Enemy(at + new Vector3(0.9f, 0f, 0.9f));
            var far = Enemy(at + new Vector3(1.2f, 0f, 0f));

            Step();

            Assert.Equal(95f, Entities.GetComponentData<UnitStatComponent>(near).health);
            Assert.Equal(100f, Entities.GetComponentData<UnitStatComponent>(far).health);
            var heroHit = Entities.GetComponentData<EnemyProjectileComponent>(Assert.Single(With<EnemyProjectileComponent>()));
            Assert.Equal((2f, 1.5f, DamageShape.AOE), (heroHit.damage, heroHit.radius, heroHit.damageShape));
            // The hero-hitting attack is raised by the manifest's 0.25 offset above the trap's
            // position, checked to 4 decimal places.
            Assert.Equal(at.y + 0.25f, Position(Assert.Single(With<EnemyProjectileComponent>())).y, 4);

            // Half a second of action, a second of rest: it strikes again at 1.5 s, not before.
            Step(85);
            Assert.Equal(95f, Entities.GetComponentData<UnitStatComponent>(near).health);
            // After 85 more steps the near enemy still has 95, and after 5 more it has 90, so the
            // second strike lands between those two checks.
            Step(5);
            Assert.Equal(90f, Entities.GetComponentData<UnitStatComponent>(near).health);
        }

        private static Entity Enemy(Vector3 position)
        {
            // A bare enemy for the spike tests, with a position, a move component and 100 of 100
            // health.
            var enemy = Entities.CreateEntity();
            Entities.AddComponentData(enemy, new Translation { Value = position });
            Entities.AddComponentData(enemy, new UnitMoveComponent());
            Entities.AddComponentData(enemy, new UnitStatComponent { health = 100f, maxHealth = 100f });
            return enemy;
        }
    }
}
