/*
 * Tests the hero's timed debuffs and buffs, the status effects that attacks put on enemy entities,
 * temporary power-ups that last whole floors, and the rules of healing. Scenes come from the
 * CharacterStatTests helpers. Runs use the ShopTests floors and move on by loading and then
 * starting the next level. A hit is a plain entity with a position and an AttackComponent, which
 * the game's systems take up on the next step. Enemies are entities made by DamageTests.Enemy, and
 * their statuses are read back from each one's StatusEffectComponent buffer. Steps run sixty to a
 * second, so 60 steps make one second.
 */
using System.Collections.Generic;
using NORDEVEX;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using Xunit;
using static Game.Tests.CharacterStatTests;

namespace Game.Tests
{
    public class BuffTests : EngineTest
    {
        private static EntityManager Entities => World.DefaultGameObjectInjectionWorld.EntityManager;

        /// <summary>The hero's scene with its run started: floor 0 loaded and begun.</summary>
        private static CharacterManager StartRun(CharacterData hero, CharacterStatScalingConfig scaling = null, EnemyManifest enemies = null)
        {
            // The ShopTests floors give NextFloor levels to move on to.
            var character = LoadScene(hero, scaling, levels: ShopTests.Floors(), enemies: enemies);
            TAGameManager.Instance.StartRun();
            Step();
            return character;
        }

        /// <summary>The next floor loaded and begun, as the level manager does it after the shop.</summary>
        private static void NextFloor()
        {
            // The next level is loaded and then started with no step in between, so the asserts
            // that follow see the floor change at once.
            LevelManager.Instance.LoadLevel(LevelManager.Instance.CurrentLevel + 1);
            LevelManager.Instance.StartLevel();
        }

        /// <summary>
        /// Creates the routine asset and lets the caller fill its fields before it is put on an
        /// item or run with Do.
        /// </summary>
        private static T Routine<T>(System.Action<T> set) where T : ScriptableObject
        {
            var routine = ScriptableObject.CreateInstance<T>();
            set(routine);
            return routine;
        }

        /// <summary>
        /// An item from the CharacterStatTests helper with the given routines added to its
        /// behaviour routines, ready for Place.
        /// </summary>
        private static InventoryItemData Carrying(params ItemBehaviorRoutine[] routines)
        {
            var item = Item<InventoryItemData>();
            item.behaviourRoutines.AddRange(routines);
            return item;
        }

        /// <summary>A hit of the hero's on the spot, putting the status on what it hits with the chance.</summary>
        private static void Attack(Vector3 position, float damage, ProcData proc, bool noDamageNoHit = false)
        {
            // The attack is a bare entity. It acts only on the next step, with a radius of 0.5
            // around the position.
            var attack = Entities.CreateEntity();
            Entities.AddComponentData(attack, new Translation { Value = position });
            Entities.AddComponentData(attack, new AttackComponent { damage = damage, procData = proc, noDamageNoHit = noDamageNoHit, radius = 0.5f });
        }

        /// <summary>
        /// The burn's value of 2 is the damage that the status test counts for one tick.
        /// </summary>
        private static ProcData Burn(float chance, float duration) => new ProcData { statusEffectID = StatusEffectID.Burn, chance = chance, duration = duration, value = 2f };

        /// <summary>
        /// An enemy that no longer exists gives an empty list rather than an error, so tests can
        /// ask about killed enemies.
        /// </summary>
        private static List<StatusEffectID> Statuses(Entity enemy)
        {
            var statuses = new List<StatusEffectID>();
            if (Entities.Exists(enemy))
            {
                foreach (var effect in Entities.GetBuffer<StatusEffectComponent>(enemy))
                {
                    statuses.Add(effect.statusID);
                }
            }
            return statuses;
        }

        // Debuffs and buffs on the hero

        [Fact]
        public void HitWithAReceiveDamageItemSlowsTheHeroForTheDebuffsDuration()
        {
            var character = LoadScene(Hero(null));
            Place(character, Carrying(Routine<CharacterReceiveDamage>(r =>
            {
                r.powerUpStatID = PowerUpStatID.MoveSpeed;
                r.value = -50f;
                r.duration = 1f;
            })), 0, 0);
            // The default hero moves at 5. The -50 value works as a percentage and halves that to
            // 2.5 for a one-second duration, which 50 steps have not reached and 65 steps have
            // passed.
            Assert.Equal(5f, character.MoveSpeed, 3);

            character.AddDamage(1f);
            Assert.Equal(2.5f, character.MoveSpeed, 3);
            Step(50);
            Assert.Equal(2.5f, character.MoveSpeed, 3);
            Step(15); // past the second
            Assert.Equal(5f, character.MoveSpeed, 3);
        }

        [Theory]
        [InlineData(new[] { -30f, 10f }, 4f)] // they add up: 20% slower
        [InlineData(new[] { 50f }, 7.5f)] // a positive one speeds the hero up
        [InlineData(new[] { -200f }, 0.5f)] // a slow takes 90% of the speed at most
        public void MoveSpeedDebuffsAddUpAndSlowAtMostNinePartsInTen(float[] values, float speed)
        {
            // The values are percentages that add up before the cap. -30 and 10 make -20, so 5 ×
            // 0.8 = 4; 50 gives 7.5; and -200 is held to -90, which leaves 0.5.
            var character = LoadScene(Hero(null));
            foreach (var value in values)
            {
                character.DebuffManager.AddPowerupBonus(new Powerup { powerupStatID = PowerUpStatID.MoveSpeed, value = value }, 1f);
            }
            character.DebuffManager.AddPowerupBonus(new Powerup { powerupStatID = PowerUpStatID.MoveSpeed, value = -90f }, 0f); // no time, no debuff

            Assert.Equal(speed, character.MoveSpeed, 3);
        }

        [Theory]
        [InlineData(0.5f, 15f)]
        [InlineData(-0.5f, 5f)]
        [InlineData(-1f, 0f)] // a full reduction: the hit is not taken at all
        public void DamageTakenBuffScalesTheHitsOnTheHero(float buff, float lost)
        {
            var character = LoadScene(Hero(stat => stat.maxHealthBase = 40f));
            var reported = new List<int>();
            character.eventCharacterHealthReduced += reported.Add;
            character.BuffManager[BuffManager.BuffID.DamageTaken] = buff;

            // With 40 max health and a hit of 10, a buff of 0.5 costs 15 and -0.5 costs 5. A buff
            // of -1 costs nothing, and then no health-reduced event is raised.
            character.AddDamage(10f);

            Assert.Equal(40f - lost, character.Health);
            Assert.Equal(lost > 0f ? new[] { (int)lost } : new int[0], reported);
        }

        [Fact]
        public void EliteKillsRaiseTheBloodyTeethStatForGood()
        {
            var character = LoadScene(Hero(stat => stat.armor = 1f));
            Place(character, Carrying(Routine<BloodyTeethItemBehavior>(r =>
                r.eliteKillBonus = new List<Powerup> { Up(PowerUpStatID.Armor, 2f) })), 0, 0);
            foreach (var x in new[] { 3f, 6f })
            {
                // Enemies with zero health at x 3 and 6. The test marks them elite and dying
                // itself instead of attacking them.
                var elite = DamageTests.Enemy(new Vector3(x, 0f, 0f), 0f, 0);
                Entities.SetComponentData(elite, new UnitMoveComponent { isElite = true, die = true });
            }

            // The kills are counted on this step. RebuildStat before the assert shows that the
            // armor gain survives a rebuild of the stats.
            Step();
            character.RebuildStat();

            Assert.Equal(5f, character.Armor); // 1 + 2 for each of the two
        }

        // Status effects on enemies

        [Fact]
        public void AttacksProcPutsItsStatusOnTheEnemyUntilItsDurationRunsOut()
        {
            LoadScene(Hero(null));
            var enemy = DamageTests.Enemy(new Vector3(3f, 0f, 0f), 100f, 0);
            Attack(new Vector3(3f, 0f, 0f), 1f, Burn(1f, 0.5f));

            Step();
            // A chance of 1 always lands. The entry carries the proc's value of 2 and is marked as
            // being on an enemy.
            var burn = Entities.GetBuffer<StatusEffectComponent>(enemy)[0];
            Assert.Equal((StatusEffectID.Burn, true, 2f), (burn.statusID, burn.isEnemy, burn.value));
            // After 26 steps the half-second burn, 30 steps long, still holds, and ten more steps
            // pass it.
            Step(25);
            Assert.Equal(new[] { StatusEffectID.Burn }, Statuses(enemy));
            Step(10); // past half a second
            Assert.Empty(Statuses(enemy));
            Assert.Equal(97f, Entities.GetComponentData<UnitStatComponent>(enemy).health); // the hit's 1 and one burn tick of 2
        }

        [Theory]
        [InlineData(0.05f, true)]
        [InlineData(-0.05f, false)]
        public void AProcLandsWithItsChance(float chanceOverRoll, bool lands)
        {
            LoadScene(Hero(null));
            // Take the first value that seed 5 draws, then set the chance 0.05 above or below it.
            Random.InitState(5);
            var roll = Random.Range(0f, 1f);
            var enemy = DamageTests.Enemy(new Vector3(3f, 0f, 0f), 100f, 0);
            Attack(new Vector3(3f, 0f, 0f), 1f, Burn(roll + chanceOverRoll, 5f));

            // Reseeding just before the step makes the game's draw repeat roll, so the 0.05 margin
            // decides whether the burn lands.
            Random.InitState(5);
            Step();

            Assert.Equal(lands ? new[] { StatusEffectID.Burn } : new StatusEffectID[0], Statuses(enemy));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AnAttackWithoutDamageStillInflictsItsStatusUnlessNoDamageMeansNoHit(bool noDamageNoHit)
        {
            LoadScene(Hero(null));
            var enemy = DamageTests.Enemy(new Vector3(3f, 0f, 0f), 100f, 0);
            // Poison with a chance of 1 and no damage. The health stays 100 either way, so only
            // the status shows whether the attack counted as a hit.
            Attack(new Vector3(3f, 0f, 0f), 0f, new ProcData { statusEffectID = StatusEffectID.Poison, chance = 1f, duration = 5f }, noDamageNoHit);

            Step();

            Assert.Equal(noDamageNoHit ? new StatusEffectID[0] : new[] { StatusEffectID.Poison }, Statuses(enemy));
            Assert.Equal(100f, Entities.GetComponentData<UnitStatComponent>(enemy).health);
        }

        [Fact]
        public void AStatusWithoutDurationStaysAndAnExpiringOneTakesItsVfxAlong()
        {
            LoadScene(Hero(null));
            var enemy = DamageTests.Enemy(new Vector3(3f, 0f, 0f), 100f, 0);
            var eliteVfx = Entities.CreateEntity();
            var burnVfx = Entities.CreateEntity();
            var statuses = Entities.GetBuffer<StatusEffectComponent>(enemy);
            // EliteStatus is given no duration and stays. The burn's 0.2 s is 12 steps, well
            // within the 20 that run.
            statuses.Add(new StatusEffectComponent { statusID = StatusEffectID.EliteStatus, vfxEntity = eliteVfx });
            statuses.Add(new StatusEffectComponent { statusID = StatusEffectID.Burn, duration = 0.2f, vfxEntity = burnVfx });

            Step(20);

            Assert.Equal(new[] { StatusEffectID.EliteStatus }, Statuses(enemy));
            Assert.True(Entities.Exists(eliteVfx));
            // The expired status destroys its vfx entity with it, while the kept status leaves its
            // own vfx entity alive.
            Assert.False(Entities.Exists(burnVfx));
        }

        [Fact]
        public void EnemiesKilledWhileBurningCountForAKillCountWithBurnItem()
        {
            var kills = ScriptableObject.CreateInstance<DynamicKillCountWithStatus>();
            kills.statusEffectID = StatusEffectID.Burn;
            kills.powerupStatID = PowerUpStatID.Armor;
            kills.value = 1f;
            // One point of armor for each kill of an enemy that carries Burn when it dies.
            kills.numberKill = 1;
            kills.resolverRuntime = true; // the bonus follows the kills as they come
            var character = LoadScene(Hero(null));
            var charm = Item<InventoryItemData>();
            charm.nativeResolvers.Add(kills);
            Place(character, charm, 0, 0);
            // Both enemies have 3 health. The burning one takes 1 and then 5 and is burnt by both
            // hits. The plain one takes 5 with a default ProcData, so it gets no status.
            var burning = DamageTests.Enemy(new Vector3(3f, 0f, 0f), 3f, 0);
            var plain = DamageTests.Enemy(new Vector3(-3f, 0f, 0f), 3f, 0);
            Attack(new Vector3(3f, 0f, 0f), 1f, Burn(1f, 5f)); // two burns on the one enemy
            Attack(new Vector3(3f, 0f, 0f), 5f, Burn(1f, 5f));
            Attack(new Vector3(-3f, 0f, 0f), 5f, default);
            Assert.Equal(0f, character.Armor);

            // Two steps let the hits land and the deaths be counted.
            Step(2);

            Assert.False(Entities.Exists(burning));
            Assert.False(Entities.Exists(plain));
            Assert.Equal(1, character.GetCurrentNumberKill(StatusEffectID.Burn)); // one kill, burnt twice
            Assert.Equal(0, character.GetCurrentNumberKill(StatusEffectID.Poison));
            Assert.Equal(1f, character.Armor); // a point of armor a kill
        }

        [Fact]
        public void SpawnedEliteCarriesItsMarkerWhichFollowsItAndGoesWithItAndABuffTypeItsDomain()
        {
            var enemies = ScriptableObject.CreateInstance<EnemyManifest>();
            var data = ScriptableObject.CreateInstance<EnemyData>();
            data.enemyID = EnemyID.Succubus_Melee;
            data.maxHealth = 10f;
            // A buff-type enemy gets a BuffDomainComponent carrying its domain type and range,
            // checked below as HealthLink and 4.
            data.isBuffType = true;
            data.buffDomainType = BuffDomainType.HealthLink;
            data.buffDomainRange = 4f;
            enemies.list.Add(data);
            var eliteConfig = new EnemyConfig { enemyID = data.enemyID, maxNumbers = 1, isElite = true };
            var floors = ShopTests.Floors();
            // Floor 0 gets a wave holding the single elite config, the same one passed to
            // SpawnEnemy below.
            floors.GetLevelData(0).waves.Add(new WaveConfig { enemyConfigs = { eliteConfig } });
            LoadScene(Hero(null), levels: floors, enemies: enemies);
            var spawner = Object.FindObjectOfType<AutoSpawnManager>();
            // The spawner's private useEliteVFX field is switched on by name.
            Set(spawner, "useEliteVFX", true);
            TAGameManager.Instance.StartRun();

            // As the spawner brings the floor's elite in, marked.
            var elite = spawner.SpawnEnemy(data.enemyID, false, 0f, false, false, 0f, false, eliteConfig, true);

            var domain = Entities.GetComponentData<BuffDomainComponent>(elite);
            Assert.Equal((BuffDomainType.HealthLink, 4f), (domain.buffType, domain.radius));
            Assert.Equal(new[] { StatusEffectID.MarkEnemy, StatusEffectID.EliteStatus }, Statuses(elite));
            // Index 1 is the EliteStatus entry after MarkEnemy, and its vfx entity is the marker.
            var marker = Entities.GetBuffer<StatusEffectComponent>(elite)[1].vfxEntity;
            // Moving the elite and running a second of steps shows that the marker follows it and
            // that neither status runs out.
            Entities.SetComponentData(elite, new Translation { Value = new Vector3(7f, 0f, 2f) });
            Step(60);
            Assert.Equal(new[] { StatusEffectID.MarkEnemy, StatusEffectID.EliteStatus }, Statuses(elite));
            Assert.Equal(new Vector3(7f, 0f, 2f), (Vector3)Entities.GetComponentData<Translation>(marker).Value);

            var stat = Entities.GetComponentData<UnitStatComponent>(elite);
            // With health set to zero, one step removes the elite, and its marker goes with it.
            stat.health = 0f;
            Entities.SetComponentData(elite, stat);
            Step();
            Assert.False(Entities.Exists(elite));
            Assert.False(Entities.Exists(marker));
        }

        // Temporary power-ups

        [Fact]
        public void AConsumablesTemporaryPowerUpLastsItsFloors()
        {
            var character = StartRun(Hero(null));
            var moreEnemies = Routine<AddTemporaryPowerUpRoutine>(r =>
            {
                r.powerupStatID = PowerUpStatID.EnemyAmount;
                r.duration = 2;
            });

            // Do(50) gives an EnemyAmount modifier of 0.5, reading 50 as a percentage. A duration
            // of 2 covers the current floor and the next one, and the modifier is gone once the
            // second NextFloor begins.
            moreEnemies.Do(50f);
            Assert.Equal(0.5f, character.EnemyAmountModifier, 3);
            NextFloor();
            Assert.Equal(0.5f, character.EnemyAmountModifier, 3);
            NextFloor();
            Assert.Equal(0f, character.EnemyAmountModifier, 3);
        }

        [Theory]
        [InlineData(true, 15f)]
        [InlineData(false, 10f)]
        public void ADodgeGivesTheDodgeItemsPowerUpForTheRestOfTheFloor(bool isInOneFloor, float damage)
        {
            var scaling = ScriptableObject.CreateInstance<CharacterStatScalingConfig>();
            // With both caps at 1, a dodge chance of 100 dodges every hit.
            scaling.maxDodgeChance = scaling.maxDodgeChanceFinal = 1f;
            var character = StartRun(Hero(stat => stat.dodgeChance = 100f), scaling);
            Place(character, Carrying(Routine<DodgeIncreasePowerup>(r =>
            {
                r.powerUpStatID = PowerUpStatID.Damage;
                r.value = 50f;
                r.isInOneFloor = isInOneFloor;
            })), 0, 0);
            var sword = Item<InventoryWeaponData>();
            sword.damage.Add(new TieredDamage { tier = ItemRarity.Common, baseDamage = 10f });
            var item = new InstancedItem(sword, ItemRarity.Common);

            // The 5 hit is dodged, so health stays at the default 20, and the dodge triggers the
            // item. With isInOneFloor the sword's 10 rises by 50% to 15; without it the expected
            // damage stays 10. After the next floor both cases give 10.
            character.AddDamage(5f);
            Assert.Equal(20f, character.Health);
            Assert.Equal(damage, character.GetWeaponDamage(sword, ItemRarity.Common, item), 3);
            NextFloor();
            Assert.Equal(10f, character.GetWeaponDamage(sword, ItemRarity.Common, item), 3);
        }

        // Healing

        [Fact]
        public void HealingRoutineRestoresItsShareOfMaxHealthUpToTheMaxAndReportsIt()
        {
            var character = LoadScene(Hero(null));
            var healed = new List<(HealthRestorationSource, int)>();
            character.eventCharacterHealed += (source, amount) => healed.Add((source, amount));
            // Do takes a share of max health: 0.25 of the default 20 is 5.
            var potion = Routine<RestoreHealthRoutine>(r => { });
            character.AddDamage(10f);

            potion.Do(0.25f);
            Assert.Equal(15f, character.Health);
            // Half of 20 would be 10, but only 5 is missing, so the heal stops at 20 and both
            // events report 5, the amount actually restored.
            potion.Do(0.5f);
            Assert.Equal(20f, character.Health);

            Assert.Equal(new[] { (HealthRestorationSource.ITEM_ACTIVE, 5), (HealthRestorationSource.ITEM_ACTIVE, 5) }, healed);
        }

        [Fact]
        public void ItemsHealingEffectsScaleHealsAndARecoveryLimitCapsRegenerationOnly()
        {
            var character = LoadScene(Hero(stat => stat.maxHealthBase = 100f));
            // 100 max health less 90 leaves 10, and an item heal of 4 before any item is placed
            // brings it to 14.
            character.AddDamage(90f);
            character.RestoreHealthpoint(4f, false, false, HealthRestorationSource.ITEM_ACTIVE);
            Assert.Equal(14f, character.Health);

            Place(character, Carrying(
                Routine<HealingEffectRoutine>(r => r.healingEffect = 0.5f),
                Routine<RecoveryEffectReducedToRoutine>(r => r.value = 0.25f)), 0, 0);

            // With the items placed, a heal of 4 becomes 6 under the 0.5 healing effect.
            // Regeneration is held to 0.25 × 4 = 1. The life-steal call with its last argument
            // false adds the plain 4.
            character.RestoreHealthpoint(4f, false, false, HealthRestorationSource.ITEM_ACTIVE);
            Assert.Equal(20f, character.Health); // x1.5
            character.RestoreHealthpoint(4f, false, false, HealthRestorationSource.CHARACTER_REGEN);
            Assert.Equal(21f, character.Health); // capped at x0.25
            character.RestoreHealthpoint(4f, false, false, HealthRestorationSource.LIFE_STEAL, false);
            Assert.Equal(25f, character.Health); // not scaled
        }

        [Fact]
        public void ACharacterWithoutRecoveryHealsOnlyFromItems()
        {
            var character = StartRun(Hero(stat =>
            {
                stat.recovery = 60f;
                stat.healthGainPerFloor = 3f;
                stat.armor = 2f;
            }, Perk(CharacterPerk.PerkType.REMOVE_STAT_BEHAVIOR, PowerUpStatID.Recovery, 0f)));
            Place(character, Carrying(Routine<RestoreHealthNextFloorRoutine>(r => r.powerUpStatID = PowerUpStatID.Armor)), 0, 0);
            character.AddDamage(10f);

            Assert.False(character.RestoreHealthpoint(4f, false, false, HealthRestorationSource.LIFE_STEAL));
            Assert.False(character.RestoreHealthpoint(4f, false, false, HealthRestorationSource.Default));
            // Two seconds pass with recovery at 60, which would otherwise add two points.
            Step(120);
            Assert.Equal(10f, character.Health);

            NextFloor(); // no floor bonus; the item heals its 2 armor points
            Assert.Equal(12f, character.Health);
        }

        [Fact]
        public void RecoveryRegeneratesInPlayAndEachFloorStartsWithItsBonusHeal()
        {
            var character = StartRun(Hero(stat =>
            {
                stat.recovery = 60f; // a point a second
                stat.healthGainPerFloor = 3f;
                stat.armor = 2f;
            }));
            Place(character, Carrying(Routine<RestoreHealthNextFloorRoutine>(r => r.powerUpStatID = PowerUpStatID.Armor)), 0, 0);
            character.AddDamage(10f);

            // 130 steps is just over two seconds, so recovery adds 2 to the 10 left after the hit.
            Step(130);
            Assert.Equal(12f, character.Health);

            NextFloor(); // 3 for the floor, 2 from the item
            Assert.Equal(17f, character.Health);
        }
    }
}
