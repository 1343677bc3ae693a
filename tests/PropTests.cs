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
        private static EntityManager Entities => World.DefaultGameObjectInjectionWorld.EntityManager;

        private readonly EntityPropManifest _props = ScriptableObject.CreateInstance<EntityPropManifest>();
        private readonly BreakPropManifest _pieces = ScriptableObject.CreateInstance<BreakPropManifest>();
        private readonly LevelDataManifest _levels = FloorGenerationTests.Manifest(FloorGenerationTests.Map(false));
        private readonly GameObject _chest = EngineLoop.Prefab("Chest");
        private ChestSpawner _chests;
        private LevelManager _level;

        public PropTests()
        {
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
                    scene?.Invoke();
                });
            return _level;
        }

        /// <summary>Loads the first floor from the seed and starts it, its elevator arrived.</summary>
        private void StartFloor(int seed = 7)
        {
            Random.InitState(seed);
            _level.LoadLevel(0);
            _level.StartLevel();
            // The elevator's ride carries the hero, whom this scene leaves out: it has arrived.
            Set(Object.FindObjectOfType<ElevatorController>(), "isReady", true);
            GameStateMachine.Instance.ForceChangeState(StateID.LevelInGame);
        }

        private static List<Entity> With<T>()
        {
            var array = Entities.CreateEntityQuery(typeof(T)).ToEntityArray(Allocator.Temp);
            var list = array.ToList();
            array.Dispose();
            return list;
        }

        private static Vector3 Position(Entity entity) => Entities.GetComponentData<Translation>(entity).Value;

        [Fact]
        public void ChestsFallIntoTheMainRoomWithinTheFloorsSpawnWindowWithTheirLevelsHealth()
        {
            Floor.chestData = new ChestConfig
            {
                numbersChest = new Vector2Int(2, 3), timeStartSpawnChest = 1f, durationSpawnChest = 2f,
                animationCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f))
            };
            _levels.maxNumberChestInScene = 5;
            Load();
            TAGameManager.Instance.GameConfig.chestHealthConfig = new Vector2(10f, 5f);
            StartFloor();

            Step(50);
            Assert.Empty(_chests.ChestData);

            Step(150);
            var layout = _level.MapLayout;
            Assert.Equal(2, _chests.CurrentNumberChest);
            Assert.Equal(2, _chests.ChestData.Count);
            foreach (var chest in _chests.ChestData)
            {
                var at = Position(chest.Key);
                Assert.Equal(10f, at.y);
                Assert.InRange(at.x, layout.x + 4f, layout.x + layout.z - 4f);
                Assert.InRange(at.z, layout.y + 4f, layout.y + layout.w - 4f);
                Assert.Equal(15f, Entities.GetComponentData<BreakablePropComponent>(chest.Key).hp);
                Assert.True(Vector3.Distance(at, chest.Value.chestCollider.transform.position) < 1e-4f);
            }
            var spots = _chests.ChestData.Keys.Select(Position).ToList();
            Assert.True(Vector3.Distance(spots[0], spots[1]) > 2.5f);
        }

        [Theory]
        [InlineData(1, 1)]
        [InlineData(0, 0)]
        public void NoMoreChestsThanTheScenesCapAreDownAtOnce(int cap, int expected)
        {
            Floor.chestData = new ChestConfig
            {
                numbersChest = new Vector2Int(3, 4), timeStartSpawnChest = 0f, durationSpawnChest = 1f,
                animationCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f))
            };
            _levels.maxNumberChestInScene = cap;
            Load();
            StartFloor();

            Step(90);

            Assert.Equal(expected, _chests.ChestData.Count);
        }
            private static PieceData MainPiece(MapData map, PieceID id) => map.mainMapData.mapPiecesData.First(p => p.pieceID == id);

        [Fact]
        public void TheSameSeedScattersTheSamePropsNoneOnTheElevatorOrPastTheRoomsEdge()
        {
            var map = Floor.mapData.mapData;
            // The elevator keeps its one-tile footprint free of props.
            var elevator = MainPiece(map, PieceID.Elevator).prefabsDataSet[0];
            elevator.piecesPrefabData[0] = elevator.piecesPrefabData[0] with { size = new Vector3Int(1, 1, 1) };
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

            List<Vector3> Build(int seed)
            {
                Random.InitState(seed);
                _level.LoadLevel(0);
                var props = manager.transform.Find("Rocks").Cast<Transform>().Select(t => t.position).ToList();
                var layout = _level.MapLayout;
                Assert.True(mapGenerator.GetElevatorKey(out var key));
                var corner = mapGenerator.MainMapObject.transform.position + new Vector3(key.x * 4f, 0f, key.y * 4f);
                foreach (var prop in props)
                {
                    Assert.InRange(prop.x, layout.x + 1f, layout.x + layout.z - 1f);
                    Assert.InRange(prop.z, layout.y + 1f, layout.y + layout.w - 1f);
                    Assert.False(prop.x > corner.x - 2f && prop.x < corner.x + 5f && prop.z > corner.z - 2f && prop.z < corner.z + 5f, $"{prop} on the elevator at {corner}");
                    Assert.All(props.Where(other => other != prop), other => Assert.True(Vector3.Distance(prop, other) > 2f));
                }
                _level.ClearLevel();
                Step();
                return props;
            }

            var first = Build(3);
            Assert.NotEmpty(first);
            Assert.Equal(first, Build(3));
            Assert.NotEqual(first, Build(4));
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
            model.sharedMaterial = new Material((Shader)null);
            model.sharedMaterial.SetColor("_EmissionColor", Color.white);
            model.transform.SetParent(lamp.transform);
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
            foreach (var prefab in MainPiece(map, PieceID.Floor).prefabsDataSet[0].piecesPrefabData)
            {
                Lamp(LightImportance.High).transform.SetParent(prefab.prefab.transform);
                Lamp(LightImportance.Low).transform.SetParent(prefab.prefab.transform);
            }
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
            Random.InitState(5);
            _level.LoadLevel(0);
            Step(3);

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
                Assert.False(lamp.HasLight || lamp.Light.gameObject.activeSelf);
                Assert.Equal(2f, lamp.Light.intensity);
                Assert.Equal(Color.black, lamp.GetComponentInChildren<MeshRenderer>().sharedMaterial.GetColor("_EmissionColor"));
            });
            var colours = on.Select(lamp => lamp.Light.color).Distinct().ToList();
            Assert.All(colours, colour => Assert.Contains(colour, new[] { Color.red, Color.blue }));
            Assert.Equal(singleColour ? 1 : 2, colours.Count);
        }
    }
}
