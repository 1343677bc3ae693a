using NORDEVEX;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using Xunit;
using static Game.Tests.CharacterStatTests;

namespace Game.Tests
{
    /// <summary>Enemies brought in by the spawner walk by their SeekTarget and UnitMoveComponent.</summary>
    public class EnemyMovementTests : EngineTest
    {
        /// <summary>
        /// Entities are those of the default world.
        /// </summary>
        private static EntityManager Entities => World.DefaultGameObjectInjectionWorld.EntityManager;

        internal static Vector3 HeroPosition => TAGameManager.Instance.HeroTransform.position;

        /// <summary>An enemy of 100 health walking at 2 units a second.</summary>
        internal static EnemyData Walker()
        {
            var data = ScriptableObject.CreateInstance<EnemyData>();
            data.enemyID = EnemyID.Succubus_Melee;
            data.maxHealth = 100f;
            data.speed = 2f;
            return data;
        }

        /// <summary>The hero's run begun on a floor whose wave brings the enemy; its spawner.</summary>
        internal static AutoSpawnManager StartFloor(EnemyData data)
        {
            var enemies = ScriptableObject.CreateInstance<EnemyManifest>();
            enemies.list.Add(data);
            var floors = ShopTests.Floors();
            // The floor's one wave brings at most one of this enemy.
            floors.GetLevelData(0).waves.Add(new WaveConfig { enemyConfigs = { new EnemyConfig { enemyID = data.enemyID, maxNumbers = 1 } } });
            LoadScene(Hero(null), levels: floors, enemies: enemies);
            TAGameManager.Instance.StartRun();
            return Object.FindObjectOfType<AutoSpawnManager>();
        }

        /// <summary>The enemy brought in by the spawner, then put at the offset from the hero.</summary>
        internal static Entity Bring(AutoSpawnManager spawner, EnemyData data, Vector3 offset, bool stationary = false)
        {
            // Only stationary is varied here; the other flags and amounts stay at false or zero.
            var enemy = spawner.SpawnEnemy(data.enemyID, false, 0f, false, stationary, 0f, false, new EnemyConfig { enemyID = data.enemyID }, false);
            // The position is overwritten straight after the spawn, so each test starts from a
            // known offset.
            Entities.SetComponentData(enemy, new Translation { Value = HeroPosition + offset });
            return enemy;
        }

        internal static float DistanceToHero(Entity enemy) => Vector3.Distance(Entities.GetComponentData<Translation>(enemy).Value, HeroPosition);

        private static void AssertFaces(Entity enemy, Vector3 direction)
        {
            // The rotation applied to forward gives the facing. A dot above 0.999 allows about 2.6
            // degrees off.
            Vector3 facing = (Quaternion)Entities.GetComponentData<Rotation>(enemy).Value * Vector3.forward;
            Assert.True(Vector3.Dot(facing, direction) > 0.999f, facing.ToString());
        }

        [Fact]
        public void EnemyWalksAtTheHeroAtItsSpeedFacingHim()
        {
            var data = Walker();
            var spawner = StartFloor(data);
            var enemy = Bring(spawner, data, new Vector3(8f, 0f, 0f));
            // The test works with the speed the entity got, not data.speed, and only requires it
            // within 0.5 of 2.
            float speed = Entities.GetComponentData<SeekTarget>(enemy).speed;
            Assert.InRange(speed, 1.5f, 2.5f);

            Step(60);

            // The assertion takes 60 steps as one second of walking. From +x the enemy walks and
            // faces toward -x.
            Assert.Equal(8f - speed, DistanceToHero(enemy), 1);
            AssertFaces(enemy, Vector3.left);
        }

        [Fact]
        public void StationaryEnemyStandsWhereItIsButTurnsToTheHero()
        {
            var data = Walker();
            var spawner = StartFloor(data);
            var enemy = Bring(spawner, data, new Vector3(0f, 0f, 5f), true);

            Step(60);

            // Standing still, it keeps its 5 units. From +z it must still turn to face -z.
            Assert.Equal(5f, DistanceToHero(enemy), 3);
            AssertFaces(enemy, new Vector3(0f, 0f, -1f));
        }

        [Fact]
        public void KeepDistanceEnemyClosesInOrBacksOffToItsDistance()
        {
            var data = Walker();
            data.keepDistanceBehavior = KeepDistanceBehavior.KeepDistance;
            data.keepDistance = 4f;
            var spawner = StartFloor(data);
            var enemy = Bring(spawner, data, new Vector3(8f, 0f, 0f));

            // 180 steps cover the 4 units even at the lowest speed the first test allows.
            Step(180);
            Assert.Equal(4f, DistanceToHero(enemy), 2);

            // Put 2 units inside its keep distance, it has to back off 2 units.
            Entities.SetComponentData(enemy, new Translation { Value = HeroPosition + new Vector3(2f, 0f, 0f) });
            Step(90);
            Assert.Equal(4f, DistanceToHero(enemy), 2);
            AssertFaces(enemy, Vector3.left); // backing off, it faces the hero
        }

        [Fact]
        public void HitsForcePushesTheEnemyAwayFromItsOriginAndThePushDampsOut()
        {
            var data = Walker();
            data.knockbackResist = 2f;
            var spawner = StartFloor(data);
            var enemy = Bring(spawner, data, new Vector3(3f, 0f, 0f), true);
            // The attack is a bare entity sitting on the enemy, within radius 0.5. Its force
            // origin at the hero pushes the enemy along +x.
            var attack = Entities.CreateEntity();
            Entities.AddComponentData(attack, new Translation { Value = HeroPosition + new Vector3(3f, 0f, 0f) });
            Entities.AddComponentData(attack, new AttackComponent { damage = 1f, force = 6f, forceOrigin = HeroPosition, radius = 0.5f });

            Step(60);

            // 6 units a second, damped by 10 and the enemy's 2 a second: about half a unit.
            Assert.InRange(DistanceToHero(enemy) - 3f, 0.45f, 0.6f);
            // Once the knockback force is zero, further steps must not move the enemy.
            Assert.Equal(0f, Entities.GetComponentData<UnitMoveComponent>(enemy).knockbackForce);
            float pushed = DistanceToHero(enemy);
            Step(30);
            Assert.Equal(pushed, DistanceToHero(enemy));
        }
    }
}
