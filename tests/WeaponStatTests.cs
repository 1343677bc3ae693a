/*
 * Checks that weapon stats reach the attack entities in the default world. The first test gives a
 * bow extra projectiles, piercing, area and knockback, places it on a hero with an enemy in front,
 * steps the world and reads every AttackComponent back. The second creates one attack entity by
 * hand among three enemies and checks how much health each loses as the attack pierces them.
 */
using System.Linq;
using NORDEVEX;
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using Xunit;
using static Game.Tests.CharacterStatTests;

namespace Game.Tests
{
    /// <summary>The hero's weapons take their projectiles, area, piercing and knockback from the stats.</summary>
    public class WeaponStatTests : EngineTest
    {
        private static EntityManager Entities => World.DefaultGameObjectInjectionWorld.EntityManager;

        private static AttackComponent[] Attacks()
        {
            // Each component is copied into a managed array before the Temp entity array is
            // disposed.
            var entities = Entities.CreateEntityQuery(typeof(AttackComponent)).ToEntityArray(Allocator.Temp);
            var attacks = entities.ToArray().Select(entity => Entities.GetComponentData<AttackComponent>(entity)).ToArray();
            entities.Dispose();
            return attacks;
        }

        [Fact]
        public void RangedWeaponFiresItsProjectileCountEachHitWithTheWeaponsAreaPiercingAndKnockback()
        {
            var data = DamageTests.Bow();
            data.secondaryStats.Add(new KeyedTieredValue { tier = ItemRarity.Common, statID = ItemStatID.ProjectileCount, value = 3f });
            data.secondaryStats.Add(new KeyedTieredValue { tier = ItemRarity.Common, statID = ItemStatID.PiercingShots, value = 1f });
            data.areaOfEffect.Add(new TieredValue { tier = ItemRarity.Common, value = 0.5f });
            data.knockback.Add(new TieredValue { tier = ItemRarity.Common, value = 4f });
            var character = LoadScene(Hero(null));
            DamageTests.Enemy(character.HeroPosition + new Vector3(0f, 0f, 1.5f), 100f, 0);
            Step(); // the enemy is among the targets when the bow first looks
            Place(character, data, 0, 0);
            character.SynchronizeWeapons();

            Step(10);

            var attacks = Attacks();
            // A projectile count of 3 yields three attack entities.
            Assert.Equal(3, attacks.Length);
            // A radius of 1 half as wide again, one enemy more passed through at half damage (the
            // scaling's -50%), pushed at 4 a second away from the hero.
            Assert.All(attacks, attack => Assert.Equal((1.5f, 1, -0.5f, 4f), (attack.radius, attack.passthroughCount, attack.pierceDamageReduce, attack.force)));
            // The vectors are compared as strings, at the precision Vector3.ToString prints.
            Assert.All(attacks, attack => Assert.Equal(character.HeroPosition.ToString(), ((Vector3)attack.forceOrigin).ToString()));
        }

        [Fact]
        public void AnAttackPassingThroughEnemiesChangesItsDamageByItsPierceShareForEachOne()
        {
            LoadScene(Hero(null));
            // The enemies are 0.1 apart at x = 3, all within the attack's radius of 1 around (3,
            // 0, 0).
            var enemies = Enumerable.Range(0, 3).Select(i => DamageTests.Enemy(new Vector3(3f, 0f, 0.1f * i), 100f, 0)).ToArray();
            var attack = Entities.CreateEntity();
            Entities.AddComponentData(attack, new Translation { Value = new Vector3(3f, 0f, 0f) });
            // Two passthroughs let the attack hit three enemies in total.
            Entities.AddComponentData(attack, new AttackComponent { damage = 8f, passthroughCount = 2, pierceDamageReduce = -0.5f, radius = 1f });

            Step();

            // Sorting makes the check independent of hit order. The first enemy loses the full 8,
            // and each further one loses half the previous: 8 × 0.5 = 4, then 4 × 0.5 = 2.
            var lost = enemies.Select(enemy => 100f - Entities.GetComponentData<UnitStatComponent>(enemy).health).OrderBy(x => x);
            Assert.Equal(new[] { 2f, 4f, 8f }, lost);
        }
    }
}
