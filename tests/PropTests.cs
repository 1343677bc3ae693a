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
    }
}
