/*
 * Checks the floor data the game master generates from one fixed setup. Each test gets a fresh
 * instance, whose constructor builds a one-level manifest, a normal difficulty, a wave profile and
 * a score table, and loads the game scene with them. A test may change that difficulty in place or
 * register another through UpdateDifficultyModifier. It then generates a floor and compares
 * Describe's strings, one per enemy config, against expected lines whose counts follow from power
 * per second × duration ÷ enemy score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class WaveTests : EngineTest
    {
        /// <summary>
        /// The profile gives Light the LIGHT meta type with score 2 and Heavy the HEAVY one with
        /// score 5, so a wave's count is its power divided by that score.
        /// </summary>
        private const EnemyID Light = EnemyID.Succubus_Melee;
        private const EnemyID Heavy = EnemyID.Succubus_Range;
        /// <summary>An enemy that only scripted events bring (of an id past the enum's).</summary>
        private const EnemyID Scripted = (EnemyID)4;

        /// <summary>
        /// Field initializers run before the constructor body, so _levels exists when Profile()
        /// links it into the profile.
        /// </summary>
        private readonly LevelDataManifest _levels = ScriptableObject.CreateInstance<LevelDataManifest>();
        /// <summary>
        /// This same object is passed to LoadGameScene, so a test that sets its fields changes the
        /// difficulty the game master reads.
        /// </summary>
        private readonly DifficultyModifierData _normal = Difficulty();

        public WaveTests()
        {
            var level = ScriptableObject.CreateInstance<LevelData>();
            level.chestData = new ChestConfig { animationCurve = new AnimationCurve() };
            // The private lists are assigned by field name.
            Set(_levels, "levelDatas", new List<LevelData> { level });
            // The last-floor test expects floor 19 to use the factor 2, doubling each enemy's
            // cost.
            Set(_levels, "scaleFactors", new List<float> { 1f, 2f });
            _levels.useGameMaster = true;
            // On floor 19 this gives 1 + 19 × 0.05 = 1.95, the health factor the last-floor test
            // multiplies into the heavy enemy's score.
            _levels.protoHealthModPerLevel = 0.05f;
            // Score rows are (floor, power per second, duration, speed, health, drop). Floor 0
            // gives 10/s for 60 s with spd0.1, hp0.2 and a gold drop of 1.5. Floor 19 gives 39/s
            // for 100 s with no modifiers.
            FloorGenerationTests.LoadGameScene(_levels, _normal, Profile(), Scores((0, 10f, 60f, 0.1f, 0.2f, 1.5f), (19, 39f, 100f, 0f, 0f, 1f)), ScriptableObject.CreateInstance<GameMasterConfiguration>());
        }

        [Fact]
        public void TheFirstFloorOnNormalSharesTheLevelsPowerAmongTheTemplatesWaves()
        {
            var floor = GenerateLevelData(0);

            // 10 power a second for 60 s, half to each wave: 300 / 2 light ones, 300 / 5 heavy ones,
            // started a second apart and spread over the rest of the floor.
            Assert.Equal(new[]
            {
                "0 Succubus_Melee x150 EvenlySpread MapEdge over 59 dmg0 hp0.2 spd0.1",
                "1 Succubus_Range x60 Burst 2±0.4 AroundHero over 58 dmg0 hp0.2 spd0.1"
            }, Describe(floor));
            // Duration, gold drop and room geometry come straight from the floor-0 score row and
            // the map. The experience multiplier is 1 + experienceGainModifier, which is 0 on this
            // difficulty.
            Assert.Equal(60f, floor.levelDuration);
            Assert.Equal(1.5f, floor.goldDropChanceMultiplier);
            Assert.Equal(1f, floor.expMultiplier);
            Assert.Equal(new Vector2Int(16, 16), floor.mapData.roomSize);
            // The offset is minus half the room size (16 / 2 = 8) on x and z.
            Assert.Equal(new Vector3(-8f, 0f, -8f), floor.mapData.offsetPosition);
            // Generation must return a new level and leave the manifest's stored level without
            // waves.
            Assert.Empty(_levels.GetLevelData(0).waves);

            // A difficulty with no staple template shares the power the same way.
            _normal.stapleWaveTemplate = null;
            Assert.Equal(Describe(floor), Describe(GenerateLevelData(0)));
        }

        [Fact]
        public void AHarderDifficultyAddsEnemiesItsStapleAndEliteWavesAndItsOwnScores()
        {
            var hard = Difficulty();
            // 1 + 0.5 scales the floor's power from 12 × 50 = 600 to 900. The expected experience
            // multiplier is 1 + 0.25 = 1.25.
            hard.enemyAmountModifier = 0.5f;
            hard.experienceGainModifier = 0.25f;
            hard.scoreProfile = Scores((0, 12f, 50f, 0.3f, 0.4f, 2f));
            hard.stapleWaveTemplate.waves.Add(new StapleWave { level = 0, enemyID = Heavy, bucketMode = BucketMode.power, bucketValue = 0.2f, spawnLocationMode = SpawnLocationMode.AroundHero });
            // This staple entry is for floor 1, so it must not appear on floor 0.
            hard.stapleWaveTemplate.waves.Add(new StapleWave { level = 1, enemyID = Heavy, bucketMode = BucketMode.power, bucketValue = 0.9f });
            // The filler names a meta type rather than an id, so it resolves to Light: 72 power /
            // 2 = 36.
            hard.stapleWaveTemplate.fillerWaves.Add(new StapleWave { level = 0, useMetaType = true, enemyMetaType = EnemyMetaType.LIGHT, bucketMode = BucketMode.ratio, bucketValue = 0.1f });
            hard.stapleWaveTemplate.eliteWaves.Add(new StapleWaveTemplate.EliteWave { level = 0, eliteCount = 2 });
            DataManager.Instance.UpdateDifficultyModifier(hard, false);

            var floor = GenerateLevelData(0);

            // 12 power a second, half as much again, for 50 s: 900. The staple takes a fifth (180,
            // 36 heavy ones) from it; the filler a tenth of the rest (72) without taking it; the
            // template's waves share the 720 left. Elites come one by one, each within a second.
            Assert.Equal(new[]
            {
                "0 Succubus_Range x36 Instantly AroundHero over 49 dmg0 hp0.4 spd0.3",
                "1 Succubus_Melee x36 Instantly AroundHero over 48 dmg0 hp0.4 spd0.3",
                "2 Succubus_Melee x180 EvenlySpread MapEdge over 47 dmg0 hp0.4 spd0.3",
                "3 Succubus_Range x72 Burst 2±0.4 AroundHero over 46 dmg0 hp0.4 spd0.3",
                "4 Succubus_Range x1 elite EvenlySpread MapEdge over 1 dmg0.5 hp1.4 spd0.5",
                "5 Succubus_Range x1 elite EvenlySpread MapEdge over 1 dmg0.5 hp1.4 spd0.5"
            }, Describe(floor));
            Assert.Equal(50f, floor.levelDuration);
            Assert.Equal(2f, floor.goldDropChanceMultiplier);
            Assert.Equal(1.25f, floor.expMultiplier);
        }

        [Theory]
        [InlineData(false, "1 Succubus_Melee x1 EvenlySpread MapEdge over 2 dmg0 hp0 spd0")]
        [InlineData(true, "1 Succubus_Range x1 EvenlySpread MapEdge over 2 dmg0 hp0 spd0")]
        public void TheLastFloorTakesItsTemplateScaledEnemiesAndTheBoss(bool finalBoss, string bossWave)
        {
            // The boss wave takes Light from miniBossIDs when this is false and Heavy from
            // finalBossIDs when it is true.
            _normal.isFinalBoss = finalBoss;

            var floor = GenerateLevelData(19);

            // 39 power a second for 100 s, all to one heavy wave starting at a quarter of the floor;
            // a heavy one scores 5, times 1.95 for the floor's health and twice for its scale: 200.
            Assert.Equal(new[]
            {
                "25 Succubus_Range x200 Instantly AroundHero over 74 dmg0 hp0 spd0",
                bossWave
            }, Describe(floor));
            Assert.Equal(100f, floor.levelDuration);
        }

        [Theory]
        [InlineData(false, "0 4 x100 Instantly MapScatter over 59 dmg0 hp0.2 spd0.1", 75, 30)]
        [InlineData(true, "0 4 x100 Instantly AroundHero over 59 dmg0 hp0.2 spd0.1", 150, 60)]
        public void AScriptedEventDrawsItsPowerFirstUnlessAStapleAlreadyBringsItsEnemy(bool stapleBringsIt, string scriptedWave, int lights, int heavies)
        {
            var scripted = Difficulty();
            // The event always occurs on floors 0-5 and asks for half the floor's 600 power.
            scripted.stapleWaveTemplate.scriptedWaveDescriptions.Add(new ScriptedWaveDescription
            {
                scriptedEnemy = Scripted, levelSelector = new Vector2Int(0, 5), occurenceChance = 1f, powerDraw = 0.5f, spawnLocationMode = SpawnLocationMode.MapScatter
            });
            // Without the staple, the event takes 300 → 100 scripted enemies at score 3. The
            // template shares the other 300: 75 light and 30 heavy. When a ratio staple of 0.5
            // brings the scripted enemy instead, it still yields 100, now placed AroundHero. The
            // template keeps all 600: 150 light and 60 heavy.
            if (stapleBringsIt)
            {
                scripted.stapleWaveTemplate.waves.Add(new StapleWave { level = 0, enemyID = Scripted, bucketMode = BucketMode.ratio, bucketValue = 0.5f, spawnLocationMode = SpawnLocationMode.AroundHero });
            }
            DataManager.Instance.UpdateDifficultyModifier(scripted, false);

            var floor = GenerateLevelData(0);

            Assert.Equal(new[]
            {
                scriptedWave,
                $"1 Succubus_Melee x{lights} EvenlySpread MapEdge over 58 dmg0 hp0.2 spd0.1",
                $"2 Succubus_Range x{heavies} Burst 2±0.4 AroundHero over 57 dmg0 hp0.2 spd0.1"
            }, Describe(floor));
        }

        /// <summary>The floor's data as the level manager asks the game master for it.</summary>
        private static LevelData GenerateLevelData(int level)
        {
            // The game master is resolved from the shared container that LoadGameScene filled.
            return CoreLifetimeScope.SharedContainer.Resolve<IGameMaster>().GenerateLevelData(level);
        }

        /// <summary>Each wave's enemies: start, enemy, count, release, place, spread and modifiers.</summary>
        private static string[] Describe(LevelData floor)
        {
            // Invariant formatting keeps "." as the decimal separator whatever the machine's
            // culture, and "0.##" drops trailing zeros. The burst suffix appears only in burst
            // mode, and " elite" only on elite configs.
            return floor.waves.SelectMany(wave => wave.enemyConfigs.Select(c => FormattableString.Invariant(
                $"{wave.timeStart:0.##} {c.enemyID} x{c.maxNumbers}{(c.isElite ? " elite" : "")} {c.enemySpawnMode}{(c.IsBurstMode ? $" {c.burstInterval:0.##}±{c.burstIntervalJitter:0.##}" : "")} {c.locationSpawnMode} over {c.spawnDuration:0.##} dmg{c.damageModifier:0.##} hp{c.healthModifier:0.##} spd{c.speedModifier:0.##}"))).ToArray();
        }

        private static DifficultyModifierData Difficulty()
        {
            var difficulty = ScriptableObject.CreateInstance<DifficultyModifierData>();
            // The difficulty comes with an empty staple template so tests can add staple, filler,
            // elite and scripted waves to it.
            difficulty.stapleWaveTemplate = ScriptableObject.CreateInstance<StapleWaveTemplate>();
            return difficulty;
        }

        private static LevelScores Scores(params (int level, float score, float duration, float speed, float health, float drop)[] entries)
        {
            var scores = ScriptableObject.CreateInstance<LevelScores>();
            // Each tuple becomes one score row in the same field order.
            Set(scores, "scores", entries.Select(e => new LevelScores.Score { level = e.level, score = e.score, duration = e.duration, speedMod = e.speed, healthMod = e.health, dropChanceMultiplier = e.drop }).ToList());
            return scores;
        }

        private static EnemyData Enemy(EnemyID id, EnemyMetaType type, float score)
        {
            var enemy = ScriptableObject.CreateInstance<EnemyData>();
            enemy.enemyID = id;
            enemy.metaType = type;
            enemy.score = score;
            return enemy;
        }

        private static WaveTemplate Template(Vector2Int levels, params WaveConstruct[] constructs)
        {
            var template = ScriptableObject.CreateInstance<WaveTemplate>();
            template.levelSelector = levels;
            template.waveConstructs = constructs.ToList();
            return template;
        }

        /// <summary>
        /// A light and a heavy enemy; floors 0-9 send half the power to each, floors 10 and up all
        /// of it to heavy ones from a quarter of the floor on.
        /// </summary>
        private WaveGenerationProfile Profile()
        {
            var enemies = ScriptableObject.CreateInstance<EnemyManifest>();
            // The scripted enemy is LIGHT with score 3. It is also listed in scriptedIDs.
            enemies.list.AddRange(new[] { Enemy(Light, EnemyMetaType.LIGHT, 2f), Enemy(Heavy, EnemyMetaType.HEAVY, 5f), Enemy(Scripted, EnemyMetaType.LIGHT, 3f) });
            var profile = ScriptableObject.CreateInstance<WaveGenerationProfile>();
            profile.enemyManifest = enemies;
            profile.levelDataManifest = _levels;
            profile.waveTemplates = new List<WaveTemplate>
            {
                Template(new Vector2Int(0, 9),
                    new WaveConstruct { enemyMetaType = EnemyMetaType.LIGHT, spawnMode = SpawnMode.Simultaneous, spawnLocationMode = SpawnLocationMode.MapEdge, bucketValue = 0.5f },
                    new WaveConstruct { enemyMetaType = EnemyMetaType.HEAVY, spawnMode = SpawnMode.Burst, spawnLocationMode = SpawnLocationMode.AroundHero, bucketValue = 0.5f }),
                Template(new Vector2Int(10, 99),
                    new WaveConstruct { enemyMetaType = EnemyMetaType.HEAVY, spawnLocationMode = SpawnLocationMode.AroundHero, bucketValue = 1f, autoStartTime = false, normalizedStartTime = 0.25f })
            };
            // A single tier covers every floor the tests use.
            profile.tierSelectors = new List<WaveGenerationProfile.TierSelector> { new WaveGenerationProfile.TierSelector { tier = 0, floorMin = 0, floorMax = 99 } };
            profile.miniBossIDs = new List<EnemyID> { Light };
            profile.finalBossIDs = new List<EnemyID> { Heavy };
            profile.eliteIDs = new List<EnemyID> { Heavy };
            profile.defaultEliteModifier = new DefaultEliteModifier { damageModifier = 0.5f, healthModifier = 1f, speedModifier = 0.2f };
            profile.scriptedIDs = new List<EnemyID> { Scripted };
            profile.enemyByDifficulties = new List<WaveGenerationProfile.EnemyDifficultySelector>();
            // Both ends are 2, so every burst interval is 2, as the expected strings show.
            profile.burstIntervalRange = new Vector2(2f, 2f);
            return profile;
        }
    }
}
