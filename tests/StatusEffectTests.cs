/*
 * Each test creates a bare attack entity carrying a proc at an enemy's spot, steps the engine,
 * then reads the enemy's ECS components. Burn is checked tick by tick. A poison cloud spawned
 * through the impact manager is checked once the next level loads. Paralysis is checked by the
 * enemy's distance to the hero over time. Statically imported helpers build the scenes and
 * enemies.
 */
using NORDEVEX;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using Xunit;
using static Game.Tests.CharacterStatTests;
using static Game.Tests.EnemyMovementTests;

namespace Game.Tests
{
    /// <summary>The status effects that hits put on enemies act as their ids say.</summary>
    public class StatusEffectTests : EngineTest
    {
        private static EntityManager Entities => World.DefaultGameObjectInjectionWorld.EntityManager;

        /// <summary>A hit of the hero's on the spot, without damage, putting the status on what it hits.</summary>
        private static void Inflict(Vector3 position, StatusEffectID status, float duration, float value)
        {
            // The attack has only a position and an AttackComponent of radius 0.5, and no damage
            // field is set. Its chance of 1 makes the proc land on what the radius reaches.
            var attack = Entities.CreateEntity();
            Entities.AddComponentData(attack, new Translation { Value = position });
            Entities.AddComponentData(attack, new AttackComponent
            {
                radius = 0.5f,
                procData = new ProcData { statusEffectID = status, chance = 1f, duration = duration, value = value }
            });
        }

        private static float Health(Entity enemy) => Entities.GetComponentData<UnitStatComponent>(enemy).health;

        [Fact]
        public void BurnDealsItsValueEachSecondWhileItLasts()
        {
            LoadScene(Hero(null));
            var enemy = DamageTests.Enemy(new Vector3(3f, 0f, 0f), 100f, 0);
            Inflict(new Vector3(3f, 0f, 0f), StatusEffectID.Burn, 3f, 3f);

            // Burn with value 3 and duration 3 lowers health from 100 to 97 as it lands, then to
            // 94 and 91. After the last 120 steps the duration is over, so no further tick comes.
            Step(30);
            Assert.Equal(97f, Health(enemy)); // the first as it lands
            Step(60);
            Assert.Equal(94f, Health(enemy));
            Step(120);
            Assert.Equal(91f, Health(enemy)); // three seconds, three ticks
            // The expired effect has also left the enemy's StatusEffectComponent buffer.
            Assert.Equal(0, Entities.GetBuffer<StatusEffectComponent>(enemy).Length);
        }

        [Fact]
        public void APoisonCloudLeftOnAFloorIsEndedWhenTheNextFloorLoads()
        {
            // The scene starts straight in the game state. The cloud's lifetime of 30 is far
            // longer than the two steps after the level load, so only the load can end it.
            var data = GameStart.GameData.Register();
            Set(data.gameConfig, "startMode", NORDEVEX.FSM.MasterGameState.InGame);
            data.statScaling.poisonCloudData = new PoisonCloudData
            {
                dynamicPowerUpResolver = ScriptableObject.CreateInstance<HeroStationaryConvertStatResolver>(), lifeTime = 30f
            };
            EngineLoop.Load(() => GameStart.GameScene.Build(data));
            Step(120);
            Object.FindObjectOfType<ImpactManager>().SpawnImpacts(new ImpactPoint { impactType = ImpactType.PoisonCloud, location = new Vector3(2f, 0f, 2f) });
            Step(2);
            // Single fails if no poison cloud was spawned, or if more than one entity matches.
            var cloud = System.Linq.Enumerable.Single(Entities.CreateEntityQuery(typeof(LifeTimeComponent), typeof(AttackComponent)).ToEntityArray(Unity.Collections.Allocator.Temp),
                entity => Entities.GetComponentData<AttackComponent>(entity).procData.statusEffectID == StatusEffectID.Poison);

            Object.FindObjectOfType<LevelManager>().LoadLevel(1);
            Step(2);
            // The cloud counts as ended if its entity is already gone or is flagged forceClean.
            Assert.True(!Entities.Exists(cloud) || Entities.GetComponentData<LifeTimeComponent>(cloud).forceClean);
        }

        [Fact]
        public void ParalysisHoldsTheEnemyWhereItStandsForItsDuration()
        {
            var data = Walker();
            var spawner = StartFloor(data);
            var enemy = Bring(spawner, data, new Vector3(6f, 0f, 0f));
            Inflict(HeroPosition + new Vector3(6f, 0f, 0f), StatusEffectID.Paralysis, 1f, 0f);

            // After 55 steps the enemy is still 6 units away, to three decimal places. Thirty
            // steps later the duration of 1 has run out and it has moved closer than 5.5.
            Step(55);
            Assert.Equal(6f, DistanceToHero(enemy), 3);
            Step(30);
            Assert.True(DistanceToHero(enemy) < 5.5f);
        }
    }
}
