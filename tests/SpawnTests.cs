/*
 * Checks the facing of spawned enemies. The scene is loaded with one enemy type on the floor from
 * ShopTests.Floors, and the run is started. Twelve enemies are then spawned directly through
 * AutoSpawnManager, and each enemy's ECS Rotation is compared with its flat direction to the hero.
 * Every yaw must stay within 20 degrees either side, and the yaws must vary across spawns.
 * LoadScene and Hero come from CharacterStatTests through the using static.
 */
using System.Linq;
using NORDEVEX;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using Xunit;
using static Game.Tests.CharacterStatTests;

namespace Game.Tests
{
    public class SpawnTests : EngineTest
    {
        [Fact]
        public void SpawnedEnemiesFaceTheHeroTurnedByAYawWithinTheLookRange()
        {
            var enemies = ScriptableObject.CreateInstance<EnemyManifest>();
            var data = ScriptableObject.CreateInstance<EnemyData>();
            data.enemyID = EnemyID.Succubus_Melee;
            data.maxHealth = 10f;
            enemies.list.Add(data);
            var config = new EnemyConfig { enemyID = data.enemyID, maxNumbers = 1 };
            var floors = ShopTests.Floors();
            floors.GetLevelData(0).waves.Add(new WaveConfig { enemyConfigs = { config } });
            LoadScene(Hero(null), levels: floors, enemies: enemies);
            var spawner = Object.FindObjectOfType<AutoSpawnManager>();
            TAGameManager.Instance.StartRun();
            var entities = World.DefaultGameObjectInjectionWorld.EntityManager;
            var hero = TAGameManager.Instance.HeroTransform.position;

            var yaws = Enumerable.Range(0, 12).Select(_ =>
            {
                var enemy = spawner.SpawnEnemy(data.enemyID, false, 0f, false, false, 0f, false, config, false);
                // Position and rotation are read from the entity's ECS components.
                Vector3 position = entities.GetComponentData<Translation>(enemy).Value;
                Quaternion rotation = entities.GetComponentData<Rotation>(enemy).Value;
                var toHero = hero - position;
                // The height is dropped so that only the turn about the vertical axis is measured.
                toHero.y = 0f;
                return Vector3.SignedAngle(toHero, rotation * Vector3.forward, Vector3.up);
            }).ToList();

            // The 0.01 above 20 allows for float error in the angle.
            Assert.All(yaws, yaw => Assert.InRange(yaw, -20.01f, 20.01f));
            Assert.True(yaws.Max() - yaws.Min() > 5f); // not one fixed turn
        }
    }
}
