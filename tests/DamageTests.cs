/*
 * Checks how the hero's health, shield, dodge, armor and weapons handle damage in a scene loaded
 * with a hero, stat scaling and a game config. Weapons are GameObjects, while enemies and
 * projectiles are DOTS entities. Helpers build enemies as plain entities, and build sword, bow and
 * shield items with registered player prefabs; Place puts an item on the board, followed by
 * SynchronizeWeapons for weapons. Tests advance time with Step at 60 frames a second and read
 * health from CharacterManager or UnitStatComponent; the hero starts at 20 health in these tests.
 */
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using NORDEVEX;
using NORDEVEX.FSM;
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using VContainer;
using Xunit;
using static Game.Tests.CharacterStatTests;

namespace Game.Tests
{
    public class DamageTests : EngineTest
    {
        /// <summary>
        /// The grace period is the time after a counted hit during which further hits are ignored.
        /// It is 0 in most tests, so every hit counts.
        /// </summary>
        private static GameConfig Config(float gracePeriod)
        {
            var config = ScriptableObject.CreateInstance<GameConfig>();
            config.heroDamageInvulnerablePeriod = gracePeriod;
            return config;
        }

        /// <summary>
        /// maxDodgeChance caps the dodge stat's chance. The armor stream holds four reductions, and
        /// armor 3 gets the last one, 0.25.
        /// </summary>
        private static CharacterStatScalingConfig Scaling(float maxDodgeChance = 1f)
        {
            var scaling = ScriptableObject.CreateInstance<CharacterStatScalingConfig>();
            scaling.maxDodgeChance = maxDodgeChance;
            scaling.maxDodgeChanceFinal = 1f;
            scaling.armorValueMapping = new VectorStream { stream = new[] { 0f, 0.1f, 0.2f, 0.25f } };
            return scaling;
        }

        /// <summary>An enemy unit as the spawner makes it, standing at the position.</summary>
        internal static Entity Enemy(Vector3 position, float health, int experience)
        {
            var entities = World.DefaultGameObjectInjectionWorld.EntityManager;
            var enemy = entities.CreateEntity();
            entities.AddComponentData(enemy, new Translation { Value = position });
            entities.AddComponentData(enemy, new UnitMoveComponent());
            // health and maxHealth start equal; experience is what the enemy's death grants before
            // the experience-gain stat applies.
            entities.AddComponentData(enemy, new UnitStatComponent { health = health, maxHealth = health, experience = experience });
            return enemy;
        }

        /// <summary>A weapon model with the hidden part that shows it on the hero's board.</summary>
        internal static GameObject Mounted(string name)
        {
            var mounted = EngineLoop.Prefab(name);
            var model = new GameObject("Model", typeof(MeshRenderer));
            model.transform.SetParent(mounted.transform);
            // MountedItem's itemTransform points at the child model, not at the prefab root.
            Set(mounted.AddComponent<MountedItem>(), "itemTransform", model.transform);
            return mounted;
        }

        /// <summary>
        /// A sword of 10 damage (x1.5 on a critical hit) and 3 units of range on the hero's board,
        /// loaded as the game loads weapons, with an enemy of 100 health 2 units from the hero: the
        /// sword attacks it by itself, with its pattern.
        /// </summary>
        private static Entity StrikeEnemy(CharacterManager character, float critChance, float lifeSteal, AttackPattern pattern = AttackPattern.Thrust)
        {
            var player = EngineLoop.Prefab("SwordPlayer");
            var sword = player.AddComponent<StandardMeleeWeapon>();
            Set(sword, "protoPrefab", EngineLoop.Prefab("SwordModel"));
            Set(sword, "castingEntityPrefab", EngineLoop.Prefab("SwordCast"));
            Set(sword, "attackPattern", pattern);
            // The four phases add up to 0.25 seconds, well inside the 30 frames stepped below.
            var timing = new TimingProfile { appearSpeed = 0.05f, anticipateSpeed = 0.05f, attackSpeed = 0.1f, disappearSpeed = 0.05f };
            Set(sword, "timingProfile", new StandardMeleeWeapon.ThrustTiming { tween = timing });
            Set(sword, "slashTimingProfile", timing);
            // Registered under the key the AssetReference below names, so loading the weapon finds
            // this prefab.
            EngineLoop.RegisterAsset("SwordPlayer", player);
            var data = Item<InventoryWeaponData>();
            data.playerPrefabRef = new UnityEngine.AddressableAssets.AssetReference("SwordPlayer");
            data.mountedPrefab = Mounted("MountedSword");
            data.damage.Add(new TieredDamage { tier = ItemRarity.Common, baseDamage = 10f });
            data.critChance.Add(new TieredValue { tier = ItemRarity.Common, value = critChance });
            data.critModifier.Add(new TieredValue { tier = ItemRarity.Common, value = 1.5f });
            data.lifeSteal.Add(new TieredValue { tier = ItemRarity.Common, value = lifeSteal });
            // A range stat of 30 gives the 3 units of reach, so the enemy 2 units away is inside
            // it.
            data.range.Add(new TieredValue { tier = ItemRarity.Common, value = 30f });
            var enemy = Enemy(character.HeroPosition + new Vector3(2f, 0f, 0f), 100f, 0);
            Step(); // the enemy is among the targets when the sword first looks
            Place(character, data, 0, 0);
            character.SynchronizeWeapons();

            Step(30); // one thrust: the next waits for the sword's 1 second attack time
            return enemy;
        }

        [Theory]
        [InlineData(AttackPattern.Thrust, 0f, 10f)]
        [InlineData(AttackPattern.Slash, 1f, 15f)]
        public void SwordAttacksTheEnemyInRangeForItsDamageAndACriticalHitTimesItsModifier(AttackPattern pattern, float critChance, float lost)
        {
            var character = LoadScene(Hero(null), Scaling(), Config(0f));
            var played = new List<string>();
            // The light and heavy hit feedbacks record into played, so the test can see which one
            // the hit used.
            Get<MMFeedbacks>(character, "feedbackHitEnemy").Events.OnPlay.AddListener(() => played.Add("light"));
            Get<MMFeedbacks>(character, "feedbackHeavyHitEnemy").Events.OnPlay.AddListener(() => played.Add("heavy"));

            var enemy = StrikeEnemy(character, critChance, 0f, pattern);

            var entities = World.DefaultGameObjectInjectionWorld.EntityManager;
            // Thrust with no crit chance takes 10; Slash with crit chance 1 always crits, taking
            // 10 × 1.5 = 15.
            Assert.Equal(100f - lost, entities.GetComponentData<UnitStatComponent>(enemy).health);
            // The DPS tracker's run total equals the single hit, so only one hit landed in the 30
            // frames.
            Assert.Equal(lost, character.DPSTracker.TotalDamageInARun);
            Assert.Equal(new[] { critChance > 0f ? "heavy" : "light" }, played);
            // The hero itself is untouched and stays at 20.
            Assert.Equal(20f, character.Health);
        }

        [Fact]
        public void LifeStealingWeaponsHitHealsTheHeroAPoint()
        {
            var character = LoadScene(Hero(null), Scaling(), Config(0f));
            // 5 damage takes the hero to 15 first, so the heal can be seen.
            character.AddDamage(5f);

            StrikeEnemy(character, 0f, 1f);

            // A lifeSteal of 1 with one hit heals a single point: 15 becomes 16.
            Assert.Equal(16f, character.Health);
        }

        /// <summary>A bow of 10 damage, held by the hero on no anchor, shooting arrows that carry its hit.</summary>
        internal static InventoryWeaponData Bow()
        {
            var player = EngineLoop.Prefab("BowPlayer");
            var bow = player.AddComponent<StandardRangedWeapon>();
            Set(bow, "protoPrefab", EngineLoop.Prefab("BowModel"));
            Set(bow, "projectilePrefab", EngineLoop.Prefab("Arrow"));
            Set(bow, "castingEntityPrefab", EngineLoop.Prefab("ArrowCast"));
            Set(bow, "attachToPlayer", false);
            EngineLoop.RegisterAsset("BowPlayer", player);
            var data = Item<InventoryWeaponData>();
            data.playerPrefabRef = new UnityEngine.AddressableAssets.AssetReference("BowPlayer");
            data.mountedPrefab = Mounted("MountedBow");
            // No range entry is added, which the ranged test relies on for the default reach.
            data.damage.Add(new TieredDamage { tier = ItemRarity.Common, baseDamage = 10f });
            return data;
        }

        [Fact]
        public void RangedWeaponShootsOnlyOnceAnEnemyComesWithinItsRangeLookingAgainAfterItsFindingDelay()
        {
            var data = Bow();
            var character = LoadScene(Hero(null), Scaling(), Config(0f));
            Place(character, data, 0, 0);
            character.SynchronizeWeapons();
            var entities = World.DefaultGameObjectInjectionWorld.EntityManager;
            // Without a range entry a weapon reaches 2 units.
            var enemy = Enemy(character.HeroPosition + new Vector3(0f, 0f, 3f), 100f, 0);

            // 3 units is beyond the default 2, so 30 frames pass without a hit.
            Step(30);
            Assert.Equal(100f, entities.GetComponentData<UnitStatComponent>(enemy).health);

            // 1.5 units is within reach.
            entities.SetComponentData(enemy, new Translation { Value = character.HeroPosition + new Vector3(0f, 0f, 1.5f) });
            Step(20); // the bow found no one at first, and with one weapon looks again a second later
            Assert.Equal(100f, entities.GetComponentData<UnitStatComponent>(enemy).health);
            // 90 frames after the first look, past the one-second delay, one 10-damage arrow has
            // landed: 100 becomes 90.
            Step(40);
            Assert.Equal(90f, entities.GetComponentData<UnitStatComponent>(enemy).health);
        }

        [Fact]
        public void HitTakesHealthThenTheHeroIsSparedUntilTheGracePeriodEnds()
        {
            var character = LoadScene(Hero(null), Scaling(), Config(0.5f));
            var reported = new List<int>();
            // The event reports each counted hit as an int.
            character.eventCharacterHealthReduced += reported.Add;

            character.AddDamage(7f);
            // The second 7 lands within 0.5 s and is ignored, so health is 20 − 7 = 13, not 6.
            character.AddDamage(7f);
            Assert.Equal(13f, character.Health);

            Step(40); // two thirds of a second of play
            character.AddDamage(7f);

            // 40 frames (0.67 s) is past the 0.5 s period, so the third hit counts: 13 − 7 = 6.
            // reported lists only the two counted hits.
            Assert.Equal(6f, character.Health);
            Assert.Equal(new[] { 7, 7 }, reported);
        }

        [Fact]
        public void ShieldTakesTheHitFirstAndHealthTakesWhatGoesPastIt()
        {
            var character = LoadScene(Hero(null), Scaling(), Config(0f));
            // A MaxShieldValue power-up of 5 fills the shield to 5 as soon as the item is placed.
            Place(character, Item<InventoryItemData>(Up(PowerUpStatID.MaxShieldValue, 5f)), 0, 0);
            Assert.Equal(5f, character.CurrentShieldValue);

            // 3 fits in the shield: 5 − 3 = 2, and health is untouched.
            character.AddDamage(3f);
            Assert.Equal(2f, character.CurrentShieldValue);
            Assert.Equal(20f, character.Health);

            // 6 against a 2 shield: 2 is absorbed and 4 goes to health, so 20 − 4 = 16.
            character.AddDamage(6f);
            Assert.Equal(0f, character.CurrentShieldValue);
            Assert.Equal(16f, character.Health);
        }

        [Fact]
        public void ReadyShieldWeaponBlocksPartOfAHitThenRestsForItsAttackTime()
        {
            var shieldPlayer = EngineLoop.Prefab("ShieldPlayer");
            shieldPlayer.AddComponent<StandardShieldPlayer>();
            EngineLoop.RegisterAsset("ShieldPlayer", shieldPlayer);
            var shield = Item<InventoryWeaponData>();
            shield.isShieldItem = true;
            shield.playerPrefabRef = new UnityEngine.AddressableAssets.AssetReference("ShieldPlayer");
            shield.mountedPrefab = Mounted("MountedShield");
            // The block is 4, scaled by armor at 1 per point; an attack speed of 1 is the one
            // second the shield rests after blocking.
            shield.blockValues.Add(new TieredBlockValue { tier = ItemRarity.Common, value = 4f, scaleID = PowerUpStatID.Armor, scale = 1f });
            shield.attackSpeed.Add(new TieredValue { tier = ItemRarity.Common, value = 1f });
            var character = LoadScene(Hero(stat => stat.armor = 2f), Scaling(), Config(0f));
            Place(character, shield, 0, 0);
            character.SynchronizeWeapons();

            // The block is 4, and 1 more per armor point.
            character.AddDamage(10f);
            // With armor 2 the block is 6, so 10 − 6 = 4 reaches health and 20 − 4 = 16. The armor
            // stream plays no part in this direct hit.
            Assert.Equal(16f, character.Health);
            // Right after a block the shield rests, so all 3 damage goes through: 16 − 3 = 13.
            character.AddDamage(3f);
            Assert.Equal(13f, character.Health);

            Step(70); // past the shield's one second
            // Ready again after 70 frames, the shield blocks all 5, since 5 is under 6.
            character.AddDamage(5f);
            Assert.Equal(13f, character.Health);
        }

        [Theory]
        [InlineData(0.05f, 1f, true)] // chance just above the roll: the hit misses
        [InlineData(-0.05f, 1f, false)] // chance just below the roll: the hit lands
        [InlineData(0.05f, -0.05f, false)] // capped below the roll: the hit lands
        public void DodgeChanceFromTheStatMakesAHitMissUpToTheCap(float chanceOverRoll, float capOverRoll, bool dodged)
        {
            // The seed is set, one roll is taken, and the seed is set again before the hit, so the
            // hit is expected to draw this same roll.
            Random.InitState(11);
            var roll = Random.Range(0f, 1f);
            // A capOverRoll of 1 or more leaves the cap at 1; otherwise the cap sits 0.05 above or
            // below the roll.
            var scaling = Scaling(capOverRoll >= 1f ? 1f : roll + capOverRoll);
            // The dodge stat gives 1% chance a point.
            var character = LoadScene(Hero(stat => stat.dodgeChance = (roll + chanceOverRoll) * 100f), scaling, Config(0f));

            Random.InitState(11);
            character.AddDamage(4f);

            // The hit is 4 damage: a dodge keeps health at 20 and a landed hit leaves 16. Only a
            // dodge raises the floor's dodge count.
            Assert.Equal(dodged ? 20f : 16f, character.Health);
            Assert.Equal(dodged ? 1 : 0, character.DodgeCountPerFloor);
        }

        [Fact]
        public void ArmorReducesAnEnemyProjectilesHitOnTheHero()
        {
            var character = LoadScene(Hero(stat => stat.armor = 3f), Scaling(), Config(0f));
            var entities = World.DefaultGameObjectInjectionWorld.EntityManager;
            var projectile = entities.CreateEntity();
            entities.AddComponentData(projectile, new Translation { Value = character.HeroPosition });
            entities.AddComponentData(projectile, new EnemyProjectileComponent { damage = 10f, radius = 1f });

            // The projectile starts on the hero's position within radius 1, so a single frame is
            // enough for it to hit.
            Step();

            // Armor 3 maps to a quarter less damage.
            Assert.Equal(12.5f, character.Health);
        }

        [Fact]
        public void ExplosionOnDodgeHurtsTheEnemyWithTheHerosPowerAndItsDeathGivesExperience()
        {
            var explosion = ScriptableObject.CreateInstance<DodgeExplosionRoutine>();
            explosion.damageBase = 2f;
            explosion.damageScale = 1f;
            Set(explosion, "explosionVFX", EngineLoop.Prefab("ExplosionVfx"));
            Set(explosion, "castingEntityPrefab", EngineLoop.Prefab("Explosion"));
            // A dodge chance of 100 makes every hit a dodge, and each dodge sets off the
            // explosion.
            var character = LoadScene(Hero(stat =>
            {
                stat.dodgeChance = 100f;
                stat.meleePower = 5f;
                stat.expGain = 50f;
            }), Scaling(), Config(0f));
            var charm = Item<InventoryItemData>();
            charm.behaviourRoutines.Add(explosion);
            Place(character, charm, 0, 0);
            // The enemy has 10 health, stands 0.5 units away and is worth 30 experience.
            var enemy = Enemy(character.HeroPosition + new Vector3(0.5f, 0f, 0f), 10f, 30);
            var entities = World.DefaultGameObjectInjectionWorld.EntityManager;

            character.AddDamage(1f);
            Step(2);

            // 2 + 5 melee power.
            Assert.Equal(3f, entities.GetComponentData<UnitStatComponent>(enemy).health);
            // No experience is given while the enemy lives.
            Assert.Equal(0d, character.Experience);

            // The second dodge deals another 7 to the 3 health left, killing the enemy.
            character.AddDamage(1f);
            Step(2);

            Assert.False(entities.Exists(enemy));
            Assert.Equal(45d, character.Experience); // 30, half again for the experience-gain stat
            // The tracker counts the full 7 of each explosion, 14 in total, not the 10 health the
            // enemy had.
            Assert.Equal(14f, character.DPSTracker.TotalDamageInARun);
        }

        [Fact]
        public void WeaponDamageAndCriticalHitsGrowWithTheHerosStats()
        {
            var sword = Item<InventoryWeaponData>();
            sword.damage.Add(new TieredDamage { tier = ItemRarity.Common, baseDamage = 10f, strengthScale = 0.5f });
            sword.critChance.Add(new TieredValue { tier = ItemRarity.Common, value = 0.05f });
            sword.critModifier.Add(new TieredValue { tier = ItemRarity.Common, value = 1.5f });
            // A perk raising the weapon critical-hit-chance stat by 5 points.
            var critPerk = new CharacterPerk { perkType = CharacterPerk.PerkType.WeaponPowerUp, weaponStatID = ItemStatID.CriticalHitChance, value = 5f };
            LoadScene(Hero(stat =>
                {
                    stat.meleePower = 8f;
                    stat.damage = 10f;
                    stat.critChance = 10f;
                    stat.critModifier = 50f;
                },
                Perk(CharacterPerk.PerkType.GIVE_POWERUPS, PowerUpStatID.BasicDamagePower, 20f), critPerk), Scaling(), Config(0f));
            var weapons = CoreLifetimeScope.SharedContainer.Resolve<IWeaponStatProvider>();
            var item = new InstancedItem(sword, ItemRarity.Common);

            // (10 + 8 melee power * 0.5) * (1 + 20%), then the general damage stat's +10%.
            var damage = weapons.GetWeaponDamage(sword, ItemRarity.Common, item);
            // 10 + 4 = 14, then 14 × 1.2 = 16.8, compared to 3 decimal places.
            Assert.Equal(16.8f, damage, 3);
            // GetAppliedDamage adds the general damage stat on top: 16.8 × 1.1 = 18.48.
            Assert.Equal(18.48f, ((CharacterManager)weapons).GetAppliedDamage(damage), 3);
            // 5% from the weapon + (10 + 5 from the perk) points at 1% each.
            Assert.Equal(0.2f, weapons.GetWeaponCritChance(sword, ItemRarity.Common, item), 3);
            // The weapon's x1.5 + 50 points at 1% each.
            Assert.Equal(2f, weapons.GetWeaponCritModifier(sword, ItemRarity.Common, item), 3);
        }

        [Fact]
        public void LifeStealHealsAPointAtMostEveryTenthOfASecondAndPaysGoldForLeechItems()
        {
            var character = LoadScene(Hero(null), Scaling(), Config(0f));
            var leech = Item<InventoryItemData>();
            // A LifeStealWithMoneyGain of 2 means each heal from this item pays 2 gold.
            leech.contextItemPowerups.Add(new ItemPowerUp { itemStatID = ItemStatID.LifeStealWithMoneyGain, value = 2f });
            Place(character, leech, 0, 0);
            // 10 damage leaves 10 health, giving room for the heals.
            character.AddDamage(10f);
            var leeched = new List<int>();
            character.eventCharacterLifeLeech += leeched.Add;
            var hits = new NativeParallelHashSet<LifeStealData>(1, Allocator.Temp);
            hits.Add(new LifeStealData { instanceID = 7 });
            // 10 frames is a sixth of a second, longer than the tenth-of-a-second limit, so the
            // first heal is not held back.
            Step(10);

            character.UpdateHitStatistic(1, hits);
            // Two updates in the same frame heal only once: 10 becomes 11.
            character.UpdateHitStatistic(1, hits);
            Assert.Equal(11f, character.Health);

            Step(10);
            // After another sixth of a second the next heal goes through, making 12.
            character.UpdateHitStatistic(1, hits);

            Assert.Equal(12f, character.Health);
            Assert.Equal(new[] { 7, 7 }, leeched);
            // Two heals at 2 gold each make 4.
            Assert.Equal(4, character.Gold);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void LethalHitEndsTheRunUnlessARevivalIsLeft(int revivals)
        {
            var character = LoadScene(Hero(stat => stat.revival = revivals), Scaling(), Config(0f));

            // 25 damage against 20 health leaves health at 0, not negative.
            character.AddDamage(25f);

            Assert.Equal(0f, character.Health);
            // With no revival the hero dies and the state machine goes to DEAD; with one revival
            // left the hero revives and the state stays NORMAL.
            Assert.Equal(revivals == 0, character.IsHeroDead);
            Assert.Equal(revivals == 1, character.IsHeroReviving);
            Assert.Equal(revivals == 0 ? StateID.DEAD : StateID.NORMAL, GameStateMachine.Instance.CurrentStateID);
        }
    }
}
