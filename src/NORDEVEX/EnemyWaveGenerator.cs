/*
 * Builds the list of wave configurations for one level. GenerateWaves picks a template for the
 * level, may roll one scripted event, then adds staple waves, template waves and elite waves in
 * that order. A power budget of score times duration is split among the scripted, staple and
 * template waves. Start times follow list order, and each scored wave's power share becomes an
 * enemy count using the manifest's per-unit score. A boss wave is appended on level 19 and above.
 * Every draw that passes _random advances one URandom seeded in the constructor, so the order of
 * calls shapes later results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NORDEVEX
{
    public class EnemyWaveGenerator
    {
        private WaveGenerationProfile _profile;
        /// <summary>
        /// May be null; scripted events are then never rolled and per-enemy floor bounds are
        /// skipped.
        /// </summary>
        private StapleWaveTemplate _stapleWaveTemplate;
        /// <summary>
        /// Shared by every roll and pick that receives it, so adding, removing or reordering such a
        /// call changes all later outcomes for the same seed.
        /// </summary>
        private URandom _random;
        private DifficultyModifierData _difficultyModifierData;

        public EnemyWaveGenerator(WaveGenerationProfile profile, int seed, DifficultyModifierData difficultyModifierData, StapleWaveTemplate stapleWaveTemplate)
        {
            _profile = profile;
            _random = new URandom(seed);
            _difficultyModifierData = difficultyModifierData;
            _stapleWaveTemplate = stapleWaveTemplate;
        }

        /// <summary>
        /// Returns waves in the order scripted, staple, template, elite, boss, and that order also
        /// sets the default start times.
        /// </summary>
        public List<WaveConfig> GenerateWaves(LevelScores.Score targetScore, int targetLevel, float duration, int numberElite, List<StapleWave> stapleWaves)
        {
            WaveTemplate template = SelectTemplate(targetLevel);

            List<WaveConfig> waves = new List<WaveConfig>();
            Debug.Log("Generate from template " + template);
            Dictionary<WaveConfig, float> waveScore = new Dictionary<WaveConfig, float>();
            Dictionary<WaveConfig, WaveConstruct> waveConstructMap = new Dictionary<WaveConfig, WaveConstruct>();
            // Budget example: a score of 10 over a duration of 60 gives 600.
            float totalPowerLevel = targetScore.score * duration;

            // Roll ScriptedEvent 
            // Scripted Event take away from total power level
            ScriptedWaveDescription scriptedEvent = RollScriptedEvent(targetLevel, stapleWaves);
            if (scriptedEvent != null)
            {
                // powerDraw is a fraction of the whole budget: with 600 and 0.2 the scripted wave
                // gets 120, leaving 480 for the rest.
                var scriptedEnemyPower = scriptedEvent.powerDraw * totalPowerLevel;
                totalPowerLevel -= scriptedEnemyPower;
                var scriptedWave = ConstructScriptedWave(scriptedEvent);
                waveScore.Add(scriptedWave, scriptedEnemyPower);
                waves.Add(scriptedWave);
                Debug.Log("Rolled ScriptedEvent at lvl " + targetLevel);
            }

            foreach (var staple in stapleWaves)
            {
                // Each staple takes bucketValue of what remains at that point. In power mode the
                // share is removed, so a 0.25 staple on 480 takes 120 and leaves 360 for the next
                // one. In any other mode the share is still assigned but the pool stays whole for
                // later waves.
                float stapleEnemyPower = totalPowerLevel * staple.bucketValue;
                if (staple.bucketMode == BucketMode.power)
                {
                    totalPowerLevel -= stapleEnemyPower;
                }
                var stapleWave = ConstructStapleWave(staple);
                waveScore.Add(stapleWave, stapleEnemyPower);
                waves.Add(stapleWave);
            }
            
            foreach (var construct in template.waveConstructs)
            {
                WaveConfig wave = ConstructWave(construct, targetLevel);
                waves.Add(wave);
                // Template shares are not subtracted, so they all divide the same remainder; with
                // buckets normalized by UpdateBucketValue they add up to it.
                float enemyPower = totalPowerLevel * construct.bucketValue;
                waveScore.Add(wave, enemyPower);
                waveConstructMap.Add(wave, construct);
            }

            // Elite waves get no entry in waveScore, so the counting loop below skips them. They
            // keep maxNumbers 1 and their default elite modifiers plus the score's speed and
            // health modifiers. Scored waves instead have these modifiers set outright.
            if (numberElite > 0)
            {
                List<WaveConfig> eliteWaves = ConstructEliteWaves(targetLevel, numberElite, _profile.defaultEliteModifier);
                waves.AddRange(eliteWaves);
                foreach (var wave in eliteWaves)
                {
                    foreach (var config in wave.enemyConfigs)
                    {
                        config.speedModifier += targetScore.speedMod;
                        config.healthModifier += targetScore.healthMod;
                    }
                }

            }

            float totalWaveStart = 0;
            // Start times default to 0, 1, 2 and so on by list position. A template wave with
            // autoStartTime off instead starts at its clamped fraction of the duration, so 0.5 of
            // 60 gives 30.
            foreach (var wave in waves)
            {
                wave.timeStart = totalWaveStart;
                totalWaveStart += 1;
                if (waveConstructMap.ContainsKey(wave))
                {
                    var construct = waveConstructMap[wave];
                    if (!construct.autoStartTime)
                    {
                        wave.timeStart = duration * Mathf.Clamp01(construct.normalizedStartTime);
                    }
                }
                // Non-elite enemies spawn over the time left minus one. A wave starting at 2 in a
                // duration of 60 spawns over 57; one starting at 30 spawns over 29. Elites spawn
                // within 1.
                float spawnDuration = duration - wave.timeStart - 1;
                foreach (var config in wave.enemyConfigs)
                {
                    if (!config.isElite)
                    {
                        config.spawnDuration = spawnDuration;
                    }
                    else
                    {
                        config.spawnDuration = 1;
                    }
                }
            }

            EnemyStatMod statMod = _profile.levelDataManifest.GetStatMod(targetLevel);
            float globalScaleFactor = _profile.levelDataManifest.GetScaleFactor(targetLevel);
            // Turns each power share into a count: a share of 120 with a unit score of 8 gives 15
            // enemies. Every config in a wave receives the wave's whole share, and the
            // constructors here put one config in each wave.
            foreach (var keyPair in waveScore)
            {
                foreach (var enemyConfig in keyPair.Key.enemyConfigs)
                {
                    // The unit score uses the level's stat mod and is scaled by the level's global
                    // factor; a larger unit score yields fewer enemies for the same share.
                    float unitScore = _profile.enemyManifest.GetData(enemyConfig.enemyID).CalcScore(statMod) * globalScaleFactor;
                    int totalEnemyNumber = Mathf.RoundToInt(keyPair.Value / unitScore);
                    Debug.Log($"Gen Wave {enemyConfig.enemyID} unitScore {unitScore} totalEnemy {totalEnemyNumber}");
                    enemyConfig.maxNumbers = totalEnemyNumber;
                    enemyConfig.speedModifier = targetScore.speedMod;
                    enemyConfig.healthModifier = targetScore.healthMod;
                }

            }

            // Added after timing and counting, so the boss keeps start 1, spawn duration 2 and a
            // count of 1, and no modifiers are applied to it. A non-empty miniBossIDs list gates
            // this wave even when a final boss is picked from finalBossIDs.
            if (_profile.miniBossIDs.Count > 0 && targetLevel >= 19)
            {
                var isNormalBoss = !_difficultyModifierData.isFinalBoss;
                var bossConfig = new EnemyConfig() {
                    enemyID = isNormalBoss ?  RGUtility.Pick(_profile.miniBossIDs) : RGUtility.Pick(_profile.finalBossIDs),
                    maxNumbers = 1,
                    enemySpawnMode = SpawnMode.Simultaneous,
                    locationSpawnMode = SpawnLocationMode.Edge,
                    spawnDuration = 2
                };

                var bossWaveConfig = new WaveConfig()
                {
                    timeStart = 1,
                    timeJitter = 0,
                    enemyConfigs = new List<EnemyConfig>() { bossConfig }
                };
                waves.Add(bossWaveConfig);
            }
            
            return waves;
        }

        /// <summary>
        /// Checks descriptions in list order and returns the first one that passes, so at most one
        /// event occurs per level. Level bounds are inclusive. An event is skipped when a staple
        /// with a fixed enemy ID already uses its enemy; meta-type staples never block it. The
        /// chance is rolled only after both checks pass, so only eligible events consume random
        /// values.
        /// </summary>
        private ScriptedWaveDescription RollScriptedEvent(int targetLevel, List<StapleWave> stapleWaves)
        {
            if (_stapleWaveTemplate == null)
            {
                return null;
            }
            foreach (var evt in _stapleWaveTemplate.scriptedWaveDescriptions)
            {
                var canSpawnInLevelBound = evt.levelSelector.x <= targetLevel && evt.levelSelector.y >= targetLevel;
                var alreadyHaveEventOccuringInStapleWave
                    = stapleWaves.Any((x) => { return !x.useMetaType && x.enemyID == evt.scriptedEnemy; });
                if (canSpawnInLevelBound && !alreadyHaveEventOccuringInStapleWave && _random.Chancef(evt.occurenceChance))
                {
                    return evt;
                }
            }
            return null;
        }

        /// <summary>
        /// The timeStart set here is replaced in GenerateWaves, while the timeJitter of 1 stays.
        /// The enemy count comes later from this wave's power share.
        /// </summary>
        private WaveConfig ConstructScriptedWave(ScriptedWaveDescription scriptedEvent)
        {
            var enemyConfig = new EnemyConfig();
            var waveConfig = new WaveConfig()
            {
                enemyConfigs = new List<EnemyConfig>() { enemyConfig },
                timeJitter = 1,
                timeStart = 1,
            };
            enemyConfig.enemyID = scriptedEvent.scriptedEnemy;
            enemyConfig.enemySpawnMode = scriptedEvent.randomSpawnMode ? RandomSpawnMode(_random) : scriptedEvent.spawnMode;
            enemyConfig.locationSpawnMode = scriptedEvent.randomSpawnLocationMode ? RandomSpawnLocationMode(_random) : scriptedEvent.spawnLocationMode;
            enemyConfig.damageModifier = 0;
            enemyConfig.speedModifier = 0;
            enemyConfig.healthModifier = 0;
            enemyConfig.attackChanceModifier = 0;
            if (enemyConfig.enemySpawnMode == SpawnMode.Burst)
            {
                // The interval is drawn between the profile range's x and y. Jitter is a fifth of
                // it, so an interval of 2.5 gives 0.5.
                enemyConfig.burstInterval = _random.NextFloat(_profile.burstIntervalRange.x, _profile.burstIntervalRange.y);
                enemyConfig.burstIntervalJitter = enemyConfig.burstInterval * 0.2f;
            }
            return waveConfig;
        }

        /// <summary>
        /// Builds one single-enemy wave per elite, so 3 elites give 3 waves, and zero or a negative
        /// number gives an empty list.
        /// </summary>
        private List<WaveConfig> ConstructEliteWaves(int targetLevel, int eliteNumber, DefaultEliteModifier defaultEliteModifier)
        {
            var waves = new List<WaveConfig>();
            if (eliteNumber > 0)
            {
                for (int i = 0; i < eliteNumber; ++i)
                {
                    var enemyConfig = new EnemyConfig();
                    var waveConfig = new WaveConfig()
                    {
                        enemyConfigs = new List<EnemyConfig> { enemyConfig },
                    };
                    // isElite makes GenerateWaves give this enemy a spawn duration of 1.
                    enemyConfig.isElite = true;
                    enemyConfig.maxNumbers = 1;
                    enemyConfig.enemySpawnMode = SpawnMode.Simultaneous;
                    enemyConfig.locationSpawnMode = SpawnLocationMode.Edge;
                    enemyConfig.enemyID = RGUtility.Pick(_profile.eliteIDs);
                    enemyConfig.damageModifier = defaultEliteModifier.damageModifier;
                    enemyConfig.speedModifier = defaultEliteModifier.speedModifier;
                    enemyConfig.healthModifier = defaultEliteModifier.healthModifier;
                    enemyConfig.attackChanceModifier = defaultEliteModifier.attackChangeModifier;
                    waves.Add(waveConfig);
                }
            }
            return waves;
        }

        /// <summary>
        /// A staple either names a fixed enemy or draws one of the given meta type and exact tier,
        /// with no level check on that tier.
        /// </summary>
        private WaveConfig ConstructStapleWave(StapleWave stapleWave)
        {

            var enemyConfig = new EnemyConfig();
            var waveConfig = new WaveConfig()
            {
                enemyConfigs = new List<EnemyConfig>() { enemyConfig },
            };
            enemyConfig.enemySpawnMode = stapleWave.spawnMode; 
            enemyConfig.locationSpawnMode = stapleWave.spawnLocationMode;
            enemyConfig.enemyID = stapleWave.useMetaType ? PickEnemyTypeByMetaType(stapleWave.enemyMetaType, _random, stapleWave.enemyTier) : stapleWave.enemyID;
            enemyConfig.damageModifier = 0;
            enemyConfig.speedModifier = 0;
            enemyConfig.healthModifier = 0;
            enemyConfig.attackChanceModifier = 0;
            if (enemyConfig.enemySpawnMode == SpawnMode.Burst)
            {
                enemyConfig.burstInterval = _random.NextFloat(_profile.burstIntervalRange.x, _profile.burstIntervalRange.y);
                enemyConfig.burstIntervalJitter = enemyConfig.burstInterval * 0.2f;
            }
            return waveConfig;
        }

        /// <summary>
        /// Draws a meta type, possibly at random including ALL, then an enemy of that type whose
        /// tier and floor bounds fit the level.
        /// </summary>
        private WaveConfig ConstructWave(WaveConstruct waveConstruct, int targetLevel)
        {
            var enemyConfig = new EnemyConfig();
            var waveConfig = new WaveConfig()
            {
                enemyConfigs = new List<EnemyConfig>() { enemyConfig },
            };
            enemyConfig.enemySpawnMode = waveConstruct.randomSpawnMode ? RandomSpawnMode(_random) : waveConstruct.spawnMode;
            enemyConfig.locationSpawnMode = waveConstruct.randomSpawnLocationMode ? RandomSpawnLocationMode(_random) : waveConstruct.spawnLocationMode;
            EnemyMetaType pickedMetaType = waveConstruct.randomEnemyMetaType ? RandomEnemyMetaType(_random) : waveConstruct.enemyMetaType;
            EnemyID pickedType = PickEnemyType(pickedMetaType, _random, targetLevel);
            Debug.Log("Pick " + pickedMetaType + " -> " + pickedType);
            enemyConfig.enemyID = pickedType;
            enemyConfig.damageModifier = 0;
            enemyConfig.speedModifier = 0;
            enemyConfig.healthModifier = 0;
            enemyConfig.attackChanceModifier = 0;
            if (enemyConfig.enemySpawnMode == SpawnMode.Burst)
            {
                enemyConfig.burstInterval = _random.NextFloat(_profile.burstIntervalRange.x, _profile.burstIntervalRange.y);
                enemyConfig.burstIntervalJitter = enemyConfig.burstInterval * 0.2f;
            }
            return waveConfig;
        }

        private EnemyID PickEnemyType(EnemyMetaType pickedMetaType, URandom random, int targetLevel)
        {
            // Candidates are enemies allowed for the current difficulty that match the meta type,
            // are valid for the level and are not in the scripted list.
            var valids = _profile.GetEnemiesByDifficulty(_difficultyModifierData.difficultyID).Where(e => e.metaType == pickedMetaType && CheckTierValidForLevel(e, targetLevel) && !IsScriptedEnemy(e)).ToList();
            if (valids.Count > 0)
            {
                EnemyData data = RGUtility.Pick(valids, random);
                return data.enemyID;
            }
            else
            {
                // With no candidate, the profile's fallback enemy is used, so a wave still gets an
                // enemy.
                Debug.LogWarning("No valid enemyType for metaType " + pickedMetaType);
                return _profile.fallbackEnemyID;
            }
        }

        private EnemyID PickEnemyTypeByMetaType(EnemyMetaType pickedMetaType, URandom random, int metaTier)
        {
            // Matches the tier exactly instead of checking it against the level.
            var valids = _profile.GetEnemiesByDifficulty(_difficultyModifierData.difficultyID).Where(e => e.metaType == pickedMetaType && e.metaTier == metaTier && !IsScriptedEnemy(e)).ToList();
            if (valids.Count > 0)
            {
                EnemyData data = RGUtility.Pick(valids, random);
                return data.enemyID;
            }
            else
            {
                Debug.LogWarning("No valid enemyType for metaType " + pickedMetaType);
                return _profile.fallbackEnemyID;
            }
        }

        private bool IsScriptedEnemy(EnemyData enemyData)
        {
            return _profile.scriptedIDs.Contains(enemyData.enemyID);
        }

        /// <summary>
        /// An enemy passes only if the level is inside its own floor bounds (when the staple
        /// template lists it) and its tier has a profile selector whose inclusive range holds the
        /// level. A tier ranged 5 to 12 fails at level 13, and a tier with no selector always
        /// fails. Find uses the first matching entry.
        /// </summary>
        private bool CheckTierValidForLevel(EnemyData enemyData, int targetLevel)
        {
            var floorSelector = _stapleWaveTemplate?.enemyFloorSelectors.Find(x => x.enemyID == enemyData.enemyID);
            if (floorSelector != null)
            {
                if (targetLevel < floorSelector.floorMin || targetLevel > floorSelector.floorMax)
                {
                    return false;
                }
            }
            // Check tier
            var tierSelector = _profile.tierSelectors.Find(x => x.tier == enemyData.metaTier);
            if (tierSelector != null)
            {
                if (tierSelector.floorMin <= targetLevel && tierSelector.floorMax >= targetLevel)
                {
                    return true;
                }
            }
            return false;
        }

        private SpawnLocationMode RandomSpawnLocationMode(URandom random)
        {
            // Any value of the enum may be chosen.
            return RGUtility.Pick(((SpawnLocationMode[])Enum.GetValues(typeof(SpawnLocationMode))).ToList(), random);
        }

        private SpawnMode RandomSpawnMode(URandom random)
        {
            // Limited to these two modes.
            return RGUtility.Pick(new List<SpawnMode>() { SpawnMode.Simultaneous, SpawnMode.Burst }, random);
        }

        private static EnemyMetaType RandomEnemyMetaType(URandom random)
        {
            return RGUtility.Pick(new List<EnemyMetaType>()
            { EnemyMetaType.ALL, EnemyMetaType.LIGHT, EnemyMetaType.MID, EnemyMetaType.HEAVY }, random);
        }

        /// <summary>
        /// Level bounds are inclusive. If none match, an error is logged and the pick is made from
        /// all templates.
        /// </summary>
        private WaveTemplate SelectTemplate(int targetLevel)
        {
            var valids = _profile.waveTemplates.FindAll(t => t.levelSelector.x <= targetLevel && t.levelSelector.y >= targetLevel);
            if (valids.Count == 0)
            {
                Debug.LogError("No valid template for level " + targetLevel);
                return RGUtility.Pick(_profile.waveTemplates);
            }
            return RGUtility.Pick(valids);
        }
    }

}
