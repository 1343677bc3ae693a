/*
 * Spawns and tracks enemy entities in the default ECS world for each level, and raises victory
 * when enough enemies are killed or the final boss dies. Loading a level turns its waves into
 * per-config spawn counters. Each frame, Update checks the end conditions, recomputes kills from
 * live entity counts, counts down pending indicators and advances the counters by elapsed level
 * time. A wave spawn either instantiates an enemy at once or first places an indicator whose timer
 * later calls SpawnEnemy at that spot. GetSpawnPosition chooses locations, and SpawnEnemy writes
 * movement, stats, animation and status components scaled by level and difficulty modifiers.
 */
using NORDEVEX.FSM;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using VContainer.Unity;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Task = System.Threading.Tasks.Task;
using Vector3 = UnityEngine.Vector3;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
    /// <summary>
    /// Serves several spawner interfaces at once, so wave spawning, summon commands, death counting
    /// and the single marked enemy all share the dictionaries, counters and flags below; a level
    /// load or clear resets them together.
    /// </summary>
    public class AutoSpawnManager : MonoBehaviour, ISpawnerManager, IEnemySpawner, IMarkedEnemyManager
    {
        [Header("Spawn point configurations")]
        [SerializeField] private int spawnPointIterations = 10;
        /// <summary>
        /// Distance and radius handed to RGUtility.RandomPositionNearby when spawning around the
        /// hero, including the around-hero fallback of the previous-point mode.
        /// </summary>
        [SerializeField] private float aroundHeroDistance = 6f;
        [SerializeField] private float aroundHeroRadius = 8f;
        /// <summary>
        /// Inset of the map-edge band from the layout border and the depth of that band: with
        /// layout width 40, inset 1 and depth 1, a top-edge point gets an x between 1 and 39 from
        /// the layout's left side and a z between 1 and 2 below its top.
        /// </summary>
        [SerializeField] private float mapEdgeDistance = 1f;
        [SerializeField] private float mapEdgeRadius = 1f;
        /// <summary>
        /// When set, the edge is drawn with odds weighted by the hero's relative position, so edges
        /// nearer the hero are likelier; otherwise each of the four edges has equal odds.
        /// </summary>
        [SerializeField] private bool mapEdgeNearHero = true;
        /// <summary>
        /// A spawn point must be strictly farther than this from the hero to pass
        /// IsValidSpawnPosition.
        /// </summary>
        [SerializeField] private float spawnMinimumDistanceToHero = 5f;
        /// <summary>
        /// AroundPreviousPoint clusters spawns within burstDistance of the previous point only
        /// while the hero is between burstMinDistance and burstMaxDistance from that point; outside
        /// that window it falls back to spawning around the hero.
        /// </summary>
        [SerializeField] private float burstDistance = 2f;
        [SerializeField] private float burstMinDistance = 6f;
        [SerializeField] private float burstMaxDistance = 18f;
        /// <summary>
        /// Last result of GetSpawnPosition, overwritten on every call including those made inside
        /// SpawnEnemy, and the centre used for clustered spawns.
        /// </summary>
        private Vector3 previousSpawnPosition = Vector3.zero;

        [System.Serializable]
        public class MapScatterConfig
        {
            public float mapEdgeInset = 3f;
            public float minHeroDistance = 8f;
        }
        [SerializeField] private MapScatterConfig mapScatterConfig;
        
        /// <summary>
        /// Seeded random source for the look angle, size variant, experience and gold rolls;
        /// placement, timing jitter and display frame use UnityEngine.Random instead.
        /// </summary>
        private URandom uRandom;



        [SerializeField] private Vector2 enemyLookRange = new Vector2(-20f, 20f);
        /// <summary>
        /// An indicator that is not a summon is replaced elsewhere when the hero comes within this
        /// distance of it, so its enemy does not appear under the hero.
        /// </summary>
        [SerializeField] private float distanceRespawnEnemy = 1.5f;


        #region SpawnSystemSettings

        /// <summary>
        /// Alive count per EnemyID, indexed by the enum's integer value: SpawnEnemy increments it,
        /// UpdateCounting decrements it on death, and BasedByEnemyType rate limits read it.
        /// </summary>
        private int[] _aliveEnemiesCountArray;
        private AnimatorSystem animatorSystem;

        /// <summary>
        /// Derived in UpdateKillCount from spawned minus still-existing enemies, not from death
        /// events.
        /// </summary>
        public int KillCount
        {
            get => killCount;
        }

        /// <summary>
        /// Kill target for victory: taken from the level spawner on load and raised by each summon.
        /// </summary>
        public int TotalEnemy
        {
            get => totalEnemy;
        }

        /// <summary>
        /// Counts every SpawnEnemy call since the last level load or clear, including summons and
        /// dev spawns.
        /// </summary>
        public int TotalEnemySpawned
        {
            get => totalEnemySpawned;
        }

        private LevelManager levelManager;
        private IHeroPositionProvider _positionProvider;
        private IHeroSystemStat _heroStat;
        private ICharacterStatProvider _statProvider;
        private IGameStateProvider _gameStateProvider;
        private ILevelLayoutProvider _levelLayoutProvider;
        private IStatisticTracker _statisticTracker;
        private BlobAssetStore _blobAssetStore;
        private EntityManager entityManager;
        private ILevelSpawner levelSpawner;
        private IStageController _elevatorController;
        private IWaveGenenerationModifier _waveGenerationModifier;
        
        private EnemyManifest enemyManifest;
        private LevelData levelData;
        /// <summary>
        /// Set once the ECS world is ready; Update does nothing until then.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Opened by level start and closed by level clear or once spawns exceed the total; it
        /// gates only ProcessWaves, so pending indicators still resolve while it is false.
        /// </summary>
        private bool canSpawn;
        /// <summary>
        /// Latched true once victory has been raised; stops Update entirely and keeps eventVictory
        /// from firing twice for one level until a load or clear releases it.
        /// </summary>
        private bool endLevel;
        private int totalEnemy;
        private int totalEnemySpawned;
        private int killCount;
        /// <summary>
        /// Keeps the final-boss victory from firing more than once per run; reset on run start.
        /// </summary>
        private bool endLevelWithBossDeath;

        #endregion

        #region Indicator
        [Header("Indicator settings")]
        [SerializeField] private float spawnDelay = 0.5f;
        [SerializeField] private float spawnDelayJitter = 0.1f;
        /// <summary>
        /// Pending indicators, each of which becomes an enemy when its timer runs out;
        /// IsIndicatorAreaClear also reads them so new points keep away from pending ones.
        /// </summary>
        private List<Indicator> indicators = new List<Indicator>();

        /// <summary>
        /// Reports whether no pending indicator lies strictly closer than radius to pos; with no
        /// pending indicators it returns true.
        /// </summary>
        public bool IsIndicatorAreaClear(Vector3 pos, float radius)
        {
            foreach (var indicator in indicators)
            {
                if (Vector3.Distance(pos, indicator.position) < radius)
                    return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Per-level lookups from EnemyID to its data and prefab entity; replaced by the level
        /// spawner's dictionaries on load and filled lazily from TAGameManager for summons and dev
        /// spawns of types the level lacks.
        /// </summary>
        private Dictionary<EnemyID, EnemyData> currentEnemiesDataDict = new Dictionary<EnemyID, EnemyData>();
        private Dictionary<EnemyID, Entity> currentEnemiesEntityDict = new Dictionary<EnemyID, Entity>();
        /// <summary>
        /// Indicator prefab entity per enemy type, only for types that define one; others fall back
        /// to indiEntity.
        /// </summary>
        private Dictionary<EnemyID, Entity> enemiesIndicatorEntityDict = new Dictionary<EnemyID, Entity>();
        /// <summary>
        /// Runtime progress of each loaded wave, rebuilt on every level load.
        /// </summary>
        private List<SpawnWaveProcess> spawnWaveProcess = new List<SpawnWaveProcess>();

        #region Difficulty Modifiers

        /// <summary>
        /// Difficulty multipliers per tier, recomputed on run start as 1 plus the difficulty
        /// setting; they stay 1 until the first run starts.
        /// </summary>
        private float _enemySpeedDifficultyModifier = 1f;
        private float _enemyHealthDifficultyModifier = 1f;
        private float _enemyDamageDifficultyModifier = 1f;

        private float _eliteSpeedDifficultyModifier = 1f;
        private float _eliteHealthDifficultyModifier = 1f;
        private float _eliteDamageDifficultyModifier = 1f;

        private float _bossSpeedDifficultyModifier = 1f;
        private float _bossHealthDifficultyModifier = 1f;
        private float _bossDamageDifficultyModifier = 1f;

        #endregion

        /// <summary>
        /// Resolves shared services, subscribes to run and level events and converts indicator
        /// prefabs. Initialize runs now if the ECS world already exists, otherwise when
        /// TAGameManager announces it, and Update stays idle until then.
        /// </summary>
        private void Awake()
        {
            _positionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _heroStat = CoreLifetimeScope.SharedContainer.Resolve<IHeroSystemStat>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            _levelLayoutProvider = CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>();
            _statisticTracker = CoreLifetimeScope.SharedContainer.Resolve<IStatisticTracker>();
            _elevatorController = CoreLifetimeScope.SharedContainer.Resolve<IStageController>();
            _statProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            _waveGenerationModifier = CoreLifetimeScope.SharedContainer.Resolve<IWaveGenenerationModifier>();

            uRandom = URandom.CreateSeeded();

            // Sizes the alive-count array by the largest enum value plus one so every ID can index
            // it even when values have gaps: values 0, 1 and 5 give length 6. The block runs only
            // when the returned array is an int array.
            if(System.Enum.GetValues(typeof(EnemyID)) is int[] enumValues){
                int enumCount = enumValues.Max() + 1;
                _aliveEnemiesCountArray = new int[enumCount];
                System.Array.Clear(_aliveEnemiesCountArray, 0, enumCount);
            }
            if (TAGameManager.Instance.IsECSWorldInitialized)
            {
                Initialize();
            }
            else
            {
                TAGameManager.Instance.eventEcsWorldCreated += Initialize;
            }

            // Both handlers run on OnRunStart in this order: the multipliers are refreshed, then
            // the boss-death latch is reset.
            _gameStateProvider.OnRunStart += UpdateDifficultyModifiers;
            _gameStateProvider.OnRunStart += HandleOnRunStart;
            // The manager listens to its own victory event, so every path that raises it also
            // destroys indicators and hands over to the game state.
            eventVictory += HandleOnVictory;
            levelManager = FindObjectOfType<LevelManager>();
            levelManager.eventLoadLevel += HandleOnLoadLevel;
            levelManager.eventClearLevel += HandleOnClearLevel;
            levelManager.eventEndLevel += HandleOnEndLevel;
            levelManager.eventStartLevel += HandleOnStartLevel;
            enemyManifest = TAGameManager.Instance.EnemyManifest;

            // create entity objects
            ConvertIndicatorPrefabs();

            // load boss asset
            AssetService assetService = DataManager.Instance.AssetService;

            // Preloads boss assets for each manifest entry that is a boss and has a controller
            // reference; entries without a reference are skipped.
            foreach (var v in enemyManifest.list)
            {
                var monsterData = enemyManifest.GetData(v.enemyID);
                if (ReferenceEquals(monsterData.controllerObjectRef, null))
                    continue;
                if (monsterData.isBoss)
                    assetService.LoadBossAsset(monsterData.enemyID, monsterData.controllerObjectRef);
            }

            // Boss spawns raised from SpawnEnemy are handled here to attach keep-alive, a health
            // bar and a controller.
            eventSpawnBoss += HandleOnSpawnBoss;
            enemyWanderingBehaviourBeforeElevator = new Dictionary<Entity, WanderingBehaviourDefaultData>();
        }

        /// <summary>
        /// Creates the blob asset store and conversion settings for the default world, caches its
        /// EntityManager and AnimatorSystem, and converts the elite VFX prefab; initialized is set
        /// last, which lets Update begin.
        /// </summary>
        void Initialize()
        {
            _blobAssetStore = new BlobAssetStore();
            var world = World.DefaultGameObjectInjectionWorld;
            GameObjectConversionSettings.FromWorld(world, _blobAssetStore);

            entityManager = world.EntityManager;
            // System component
            animatorSystem = World.DefaultGameObjectInjectionWorld.GetOrCreateSystem<AnimatorSystem>();

            IEntityPropProvider entityPropProvider = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>();
            _vfxEliteEntityConvert = entityPropProvider.ConvertEntity(vfxEliteEnemyPrefab);
            initialized = true;
        }

        /// <summary>
        /// Disposes the blob store and removes the level, run, victory and boss handlers added in
        /// Awake.
        /// </summary>
        void OnDestroy()
        {
            _blobAssetStore.Dispose();

            levelManager.eventLoadLevel -= HandleOnLoadLevel;
            levelManager.eventClearLevel -= HandleOnClearLevel;
            levelManager.eventEndLevel -= HandleOnEndLevel;
            levelManager.eventStartLevel -= HandleOnStartLevel;
            _gameStateProvider.OnRunStart -= UpdateDifficultyModifiers;
            _gameStateProvider.OnRunStart -= HandleOnRunStart;
            eventVictory -= HandleOnVictory;
            eventSpawnBoss -= HandleOnSpawnBoss;
        }

        private void HandleOnRunStart()
        {
            endLevelWithBossDeath = false;
        }

        /// <summary>
        /// Turns the difficulty settings into multipliers, e.g. an enemyHealthModifier of 0.25
        /// becomes 1.25; the material drop rate is copied unchanged.
        /// </summary>
        private void UpdateDifficultyModifiers()
        {
            var difficultyData = _gameStateProvider.CurrentDifficultyModifier;
            _enemyDamageDifficultyModifier = 1 + difficultyData.enemyDamageModifier;
            _enemyHealthDifficultyModifier = 1 + difficultyData.enemyHealthModifier;
            _enemySpeedDifficultyModifier = 1 + difficultyData.enemySpeedModifier;

            _eliteDamageDifficultyModifier = 1 + difficultyData.eliteDamageModifier;
            _eliteHealthDifficultyModifier = 1 + difficultyData.eliteHealthModifier;
            _eliteSpeedDifficultyModifier = 1 + difficultyData.eliteSpeedModifier;

            _bossDamageDifficultyModifier = 1 + difficultyData.bossDamageModifier;
            _bossHealthDifficultyModifier = 1 + difficultyData.bossHealthModifier;
            _bossSpeedDifficultyModifier = 1 + difficultyData.bossSpeedModifier;

            _materialDropRate = difficultyData.materialDropRate;
        }

        // ========================================================================
        public void WinFloor() {
            // Raises victory once for the current level; later calls do nothing until a level load
            // or clear resets endLevel.
            if (!endLevel) {
                endLevel = true;
                eventVictory?.Invoke();
            }
        }

        /// <summary>
        /// Order matters each frame: end conditions are checked before UpdateKillCount, so the kill
        /// check compares the count from the previous frame; indicators advance even when canSpawn
        /// is false; wave spawning comes last. A level that reports zero total enemies passes the
        /// kill check on its first started frame.
        /// </summary>
        private void Update()
        {
            if (_gameStateProvider.IsStageClearing)
            {
                // we cant have new enemies spawn while an elevator stage is in process
                return;
            }
            if (!initialized || _heroStat.IsHeroDead || endLevel) return;

            if (!levelSpawner.IsLevelStarted)
            {
                return;
            }

            // A final boss death ends the level regardless of remaining kills; the latch prevents
            // a second victory within the run.
            if (_gameStateProvider.IsFinalBossDie && !endLevelWithBossDeath)
            {
                endLevelWithBossDeath = true;

                endLevel = true;

                eventVictory?.Invoke();

                return;
            }

            // Victory by kills: 40 spawned with 10 still alive gives 30 kills, enough when the
            // level total is 30.
            if (killCount >= totalEnemy)
            {
                endLevel = true;

                eventVictory?.Invoke();

                return;
            }


            UpdateKillCount();
            UpdateIndicators();

            if (!canSpawn) return;

            ProcessWaves(levelManager.ElapsedTime);

            // Spawning for the level stops once the spawned count passes the total; pending
            // indicators still resolve afterwards.
            if (totalEnemySpawned > totalEnemy)
            {
                canSpawn = false;

                return;
            }
        }

        /// <summary>
        /// Advances every started wave: for each enemy config it applies the rate limit, adds frame
        /// time to that config's counters and spawns by its mode, directly or through an indicator
        /// when spawnDelay is positive. The alive count for the BasedByAliveEnemies limit is taken
        /// once per call, before any spawn in this frame.
        /// </summary>
        private void ProcessWaves(float elapsedTime)
        {
            var deltaTime = Time.deltaTime;

            // Entities carrying UnitMoveComponent count as alive enemies for the shared rate
            // limit.
            var enemyMovementQuery = entityManager.CreateEntityQuery(typeof(UnitMoveComponent));
            var earlyAliveEnemiesCount = enemyMovementQuery.CalculateEntityCount();
            foreach (var waveProcess in spawnWaveProcess)
            {
                var wave = waveProcess.waveConfig;

                // Each wave keeps the jittered start time chosen at load; once elapsed level time
                // reaches it, the wave is processed every frame from then on.
                var spawnStartTime = waveProcess.timeStart;

                // Not yet reach spawnwave TimeStart
                if (elapsedTime < spawnStartTime)
                {
                    continue;
                }

                // Manage Spawn for each enemy wave
                foreach (var spawnEnemyWave in waveProcess.spawnEnemyProcess)
                {
                    var enemyConfig = spawnEnemyWave.enemyConfig;
                    var spawnEnemyProcess = spawnEnemyWave.enemySpawnProcess;
                    var enemyData = enemyManifest.GetData(enemyConfig.enemyID);

                    // Rate Limit Handler
                    var enableRateLimitSpawn = true;
                    // With rate limiting on, this config pauses while the chosen alive count is at
                    // or above the threshold: with threshold 50, 49 alive allows a spawn and 50
                    // blocks it. The ratio is fixed at 1, so the threshold applies unchanged, and
                    // a missing control leaves spawning enabled.
                    if (enemyConfig.enableRateLimit)
                    {
                        if (enemyConfig.rateLimitControl != null)
                        {
                            var playerSpeedRatio = 1f;
                            if (enemyConfig.rateLimitControl.rateLimitType == RateLimitType.BasedByAliveEnemies)
                            {
                                enableRateLimitSpawn = earlyAliveEnemiesCount <
                                                       (enemyConfig.rateLimitControl.stopSpawnThreshold * playerSpeedRatio);
                            }
                            else if (enemyConfig.rateLimitControl.rateLimitType == RateLimitType.BasedByEnemyType)
                            {
                                enableRateLimitSpawn = _aliveEnemiesCountArray[(int)enemyConfig.enemyID] <
                                                       (enemyConfig.rateLimitControl.stopSpawnThreshold * playerSpeedRatio);
                            }
                        }
                    }
                    // Only spawn if rate limit handler pass
                    if (enableRateLimitSpawn)
                    {
                        // Counters advance only while the limit allows, so time spent blocked does
                        // not bank extra spawns.
                        spawnEnemyProcess.timeCounterSpawnBySeconds += Time.deltaTime;
                        spawnEnemyProcess.timeCounterSpawnByCurve += Time.deltaTime;

                        // Instant Spawn
                        if (enemyConfig.enemySpawnMode == SpawnMode.Instantly)
                        { 
                            // Instant mode spawns at most one enemy per config each frame until
                            // maxNumbers, so 20 enemies arrive over 20 frames; these spawns never
                            // use indicators.
                            if (spawnEnemyProcess.spawnedCount < enemyConfig.maxNumbers)
                            {
                                // The marked-enemy budget is shared across all configs, and each
                                // marked spawn uses one.
                                var willMarkEnemy = (_currentNumberMarkEnemy > 0 && enemyConfig.isMarked);
                                if (willMarkEnemy) _currentNumberMarkEnemy--;
                                var enemyEntity = SpawnEnemy(enemyConfig.enemyID, enemyData.isBoss, 0f, false, false, 0,
                                    false, enemyConfig, willMarkEnemy);

                                // Enemies spawned before the stage controller is ready get the
                                // pre-elevator wandering settings, restored later by
                                // ResetWanderingBehaviourAfterElevator.
                                if (_elevatorController.IsReady == false)
                                {
                                    SetUpEnemyBehaviourBeforeElevator(enemyConfig.enemyID, enemyEntity);
                                }

                                spawnEnemyProcess.spawnedCount++;
                            }
                        }
                        else // Gradual Spawn
                        { 
                            var maxTimeToSpawn = enemyConfig.spawnDuration;

                            // Spawn Gradually by Seconds
                            if (enemyConfig.enemySpawnMode == SpawnMode.EvenlySpread)
                            {
                                // The interval is duration divided by count: 10 seconds for 20
                                // enemies gives one every 0.5 seconds. The counter is reset to
                                // zero rather than reduced, so time past the interval is dropped
                                // and the spread can run a little past the duration.
                                var cooldownTime = enemyConfig.spawnDuration / enemyConfig.maxNumbers;

                                if (spawnEnemyProcess.timeCounterSpawnBySeconds >= cooldownTime)
                                {
                                    if (spawnEnemyProcess.spawnedCount < enemyConfig.maxNumbers)
                                    {
                                        var willMarkEnemy = (_currentNumberMarkEnemy > 0 && enemyConfig.isMarked);
                                        if (willMarkEnemy) _currentNumberMarkEnemy--;
                                        if (spawnDelay > 0) {
                                            SpawnIndicator(enemyConfig, willMarkEnemy, enemyData.isBoss);
                                        }
                                        else {
                                            var enemyEntity = SpawnEnemy(enemyConfig.enemyID, enemyData.isBoss, 0f, false, false, 0,
                                                false, enemyConfig, willMarkEnemy);
                                            if (_elevatorController.IsReady == false)
                                            {
                                                SetUpEnemyBehaviourBeforeElevator(enemyConfig.enemyID, enemyEntity);
                                            }
                                        }

                                        spawnEnemyProcess.timeCounterSpawnBySeconds = 0;
                                        spawnEnemyProcess.spawnedCount++;
                                    }
                                }
                            }
                            else if (enemyConfig.enemySpawnMode == SpawnMode.Burst)
                            {
                                // Burst mode accrues fractional enemies at MonsterPerSec and
                                // releases the whole part once the interval has passed: at 3 per
                                // second over a 2-second interval about 6 accrue, 6 spawn and any
                                // fraction carries over. This branch does not compare spawnedCount
                                // with maxNumbers.
                                spawnEnemyProcess.burstEnemyCounter += enemyConfig.MonsterPerSec * deltaTime;
                                spawnEnemyProcess.burstTimer += deltaTime;
                                if (spawnEnemyProcess.burstTimer >= enemyConfig.burstInterval &&
                                    spawnEnemyProcess.burstEnemyCounter >= 1f)
                                {
                                    int burstEnemies = Mathf.FloorToInt(spawnEnemyProcess.burstEnemyCounter);
                                    // The timer restarts at a random value between minus and plus
                                    // the jitter, so the next burst comes between interval minus
                                    // jitter and interval plus jitter later.
                                    spawnEnemyProcess.burstTimer =
                                        Random.Range(-enemyConfig.burstIntervalJitter, enemyConfig.burstIntervalJitter);

                                    for (int i = 0; i < burstEnemies; ++i)
                                    {
                                        var willMarkEnemy = (_currentNumberMarkEnemy > 0 && enemyConfig.isMarked);
                                        if (willMarkEnemy) _currentNumberMarkEnemy--;
                                        if (spawnDelay > 0) {
                                            SpawnIndicator(enemyConfig, willMarkEnemy, enemyData.isBoss);
                                        }
                                        else {
                                            var enemyEntity = SpawnEnemy(enemyConfig.enemyID, enemyData.isBoss, 0f, false,
                                                false, 0,
                                                false, enemyConfig, willMarkEnemy);
                                            if (_elevatorController.IsReady == false)
                                            {
                                                SetUpEnemyBehaviourBeforeElevator(enemyConfig.enemyID, enemyEntity);
                                            }
                                        }

                                        spawnEnemyProcess.spawnedCount++;
                                    }


                                    spawnEnemyProcess.burstEnemyCounter -= burstEnemies;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Original wandering settings of enemies spawned before the elevator is ready, keyed by
        /// entity; Add throws if the same entity is recorded twice before a reset clears it.
        /// </summary>
        private Dictionary<Entity, WanderingBehaviourDefaultData> enemyWanderingBehaviourBeforeElevator;

        /// <summary>
        /// Wandering and keep-distance settings forced onto enemies while the elevator is not
        /// ready.
        /// </summary>
        [SerializeField] private WanderingBehaviourDefaultData _wanderingBehaviourBeforeElevator;

        /// <summary>
        /// Requires enemyID in currentEnemiesDataDict. Saves the type's default wandering values,
        /// then overwrites only those fields of the entity's SeekTarget; speed and direction offset
        /// stay as SpawnEnemy set them.
        /// </summary>
        private void SetUpEnemyBehaviourBeforeElevator(EnemyID enemyID, Entity enemyEntity)
        {
            var enemyData = currentEnemiesDataDict[enemyID];

            // Save Default Wandering Behaviour Data
            enemyWanderingBehaviourBeforeElevator.Add(enemyEntity, new WanderingBehaviourDefaultData()
            {
                wanderingBehavior = enemyData.wanderingBehavior,
                wanderingBehaviorConfig = enemyData.wanderingBehaviorConfig,
                keepDistanceBehavior = enemyData.keepDistanceBehavior,
                keepDistance = enemyData.keepDistance
            });

            // Set Special Wandering Behaviour Data
            var enemyMoveComponent = entityManager.GetComponentData<SeekTarget>(enemyEntity);
            enemyMoveComponent.wanderingBehavior = _wanderingBehaviourBeforeElevator.wanderingBehavior;
            enemyMoveComponent.wanderingRadius = _wanderingBehaviourBeforeElevator.wanderingBehaviorConfig.wanderingRadius;
            enemyMoveComponent.wanderingActivationDistance = _wanderingBehaviourBeforeElevator.wanderingBehaviorConfig.wanderingActivationDistance;
            enemyMoveComponent.wanderingBreakDistance = _wanderingBehaviourBeforeElevator.wanderingBehaviorConfig.wanderingBreakDistance;
            enemyMoveComponent.keepDistanceBehavior = _wanderingBehaviourBeforeElevator.keepDistanceBehavior;
            enemyMoveComponent.keepDistance = _wanderingBehaviourBeforeElevator.keepDistance;
            entityManager.SetComponentData<SeekTarget>(enemyEntity, enemyMoveComponent);
        }

        /// <summary>
        /// Restores saved wandering values to entities that still exist, skipping destroyed ones,
        /// then drops every saved entry and removes the elevator no-spawn zone.
        /// </summary>
        public void ResetWanderingBehaviourAfterElevator()
        {
            // Reset Wandering Behaviour
            if (enemyWanderingBehaviourBeforeElevator.Count > 0)
            {
                foreach (var wanderingBehaviour in enemyWanderingBehaviourBeforeElevator)
                {
                    if (entityManager.Exists(wanderingBehaviour.Key))
                    {
                        var enemyMoveComponent = entityManager.GetComponentData<SeekTarget>(wanderingBehaviour.Key);
                        enemyMoveComponent.wanderingBehavior = wanderingBehaviour.Value.wanderingBehavior;
                        enemyMoveComponent.wanderingRadius = wanderingBehaviour.Value.wanderingBehaviorConfig.wanderingRadius;
                        enemyMoveComponent.wanderingActivationDistance = wanderingBehaviour.Value.wanderingBehaviorConfig.wanderingActivationDistance;
                        enemyMoveComponent.wanderingBreakDistance = wanderingBehaviour.Value.wanderingBehaviorConfig.wanderingBreakDistance;
                        enemyMoveComponent.keepDistanceBehavior = wanderingBehaviour.Value.keepDistanceBehavior;
                        enemyMoveComponent.keepDistance = wanderingBehaviour.Value.keepDistance;
                        entityManager.SetComponentData<SeekTarget>(wanderingBehaviour.Key, enemyMoveComponent);
                    }
                }
                enemyWanderingBehaviourBeforeElevator.Clear();
            }
            
            RemoveElevatorPosition();
        }

        /// <summary>
        /// Registers a 12 by 12 no-spawn box centred on the elevator; CanGetSpawnPosition reads
        /// only its x and z extents, so points within 6 units of the centre on both axes are
        /// rejected.
        /// </summary>
        public void AddElevatorPosition(Vector3 position)
        {
            _elevatorPosition = new PositionAvoidSpawnEnemy()
            {
                name = "Elevator",
                position = position,
                size = new Vector3(12f, 12f, 12f)
            };
            PositionAvoidSpawnEnemy.Add(_elevatorPosition);
        }

        /// <summary>
        /// Removes only the first zone named Elevator, so after two adds one zone would remain.
        /// </summary>
        private void RemoveElevatorPosition()
        {
            var elevatorIndex = PositionAvoidSpawnEnemy.FindIndex(x => x.name == "Elevator");
            if (elevatorIndex != -1)
            {
                PositionAvoidSpawnEnemy.Remove(PositionAvoidSpawnEnemy[elevatorIndex]);
            }
        }
        
        /// <summary>
        /// Converts the default indicator prefab and every per-enemy indicator prefab into entity
        /// prefabs, once, from Awake.
        /// </summary>
        private void ConvertIndicatorPrefabs()
        {
            IEntityPropProvider entityPropProvider = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>();
            indiEntity = entityPropProvider.ConvertEntity(indiPrefabs);
            foreach (var enemyData in enemyManifest.list)
            {
                if (enemyData.indicatorPrefab != null)
                {
                    var indEntity = entityPropProvider.ConvertEntity(enemyData.indicatorPrefab);
                    enemiesIndicatorEntityDict[enemyData.enemyID] = indEntity;
                }
            }
        }

        /// <summary>
        /// Places an indicator for a wave spawn. The position is chosen now, so the enemy later
        /// appears exactly there; the visual is raised by indicatorHeight. The timer is spawnDelay
        /// plus jitter, and isBoss and the mark flag are carried to the eventual SpawnEnemy call.
        /// </summary>
        private void SpawnIndicator(EnemyConfig config, bool canMarkEnemy, bool isBoss = false, int enemies = 0) {
            _positionProvider.GetTargetPosition();
            Vector3 spawnPos = GetSpawnPosition(config);
            Entity indicatorEntity = enemiesIndicatorEntityDict.ContainsKey(config.enemyID)
                ? enemiesIndicatorEntityDict[config.enemyID]
                : indiEntity;
            var instantiatedIndicator = entityManager.Instantiate(indicatorEntity);
            entityManager.SetComponentData(instantiatedIndicator, new Translation()
                {Value = spawnPos + new Vector3(0, indicatorHeight, 0)});
            
            Indicator ind = new Indicator(instantiatedIndicator, config, spawnDelay + Random.Range(-spawnDelayJitter, spawnDelayJitter), spawnPos, isBoss, canMarkEnemy : canMarkEnemy, false);
            indicators.Add(ind);
        }
        
        /// <summary>
        /// Queues a summoned enemy at a given point. The stats are wrapped in an EnemyConfig with
        /// the lifetime stored as spawnDuration, and the countdown is plain spawnDelay without
        /// jitter. Without a visual the entry holds a default Entity and is flagged as a summon,
        /// which also exempts it from being moved when the hero steps onto it.
        /// </summary>
        private void SpawnIndicator(Vector3 spawnPos, EnemyID enemyID, float delayTime, float3 statsModifier, bool hasIndicator, bool canMarkEnemy, bool isBoss = false) {
            
            Entity indicatorEntity = enemiesIndicatorEntityDict.ContainsKey(enemyID)
                ? enemiesIndicatorEntityDict[enemyID]
                : indiEntity;
            EnemyConfig config = new EnemyConfig
            {
                enemyID = enemyID,
                
                enemySpawnMode = SpawnMode.EvenlySpread,
                
                spawnDuration = delayTime,
                
                damageModifier = 0f,
                speedModifier = statsModifier.y,
                healthModifier = statsModifier.z
            };
            Indicator ind = new Indicator(new Entity(), config, spawnDelay, spawnPos, isBoss, canMarkEnemy : canMarkEnemy, isSummonEntity : !hasIndicator);
            // A visual entity is created only when requested, and the entry is then rebuilt around
            // it.
            if (hasIndicator) {
                var instantiatedIndicator = entityManager.Instantiate(indicatorEntity);
                entityManager.SetComponentData(instantiatedIndicator, new Translation()
                    {Value = spawnPos + new Vector3(0, indicatorHeight, 0)});
                ind = new Indicator(instantiatedIndicator, config, spawnDelay, spawnPos, isBoss, canMarkEnemy : canMarkEnemy, isSummonEntity : !hasIndicator);
            }
            
            indicators.Add(ind);
        }
        
        /// <summary>
        /// Copies the default indicator prefab's IndicatorComponent, switched to its destroy state,
        /// onto every entity that has the component, replacing each one's values with the prefab's;
        /// then forgets all pending entries, so their enemies never spawn.
        /// </summary>
        private void DestroyAllIndicators() {
            var query = entityManager.CreateEntityQuery(typeof(IndicatorComponent));
            NativeArray<Entity> indicatorEntities = query.ToEntityArray(Allocator.Temp);
            
            var setup = entityManager.GetComponentData<IndicatorComponent>(indiEntity);
            setup.state = IndicatorStates.destroyState;

            foreach (var entity in indicatorEntities)
            {
                entityManager.SetComponentData(entity, setup);
            }
            indicatorEntities.Dispose();
            indicators.Clear();
        }
        
        /// <summary>
        /// Height above the ground for indicator visuals.
        /// </summary>
        [SerializeField] private float indicatorHeight = 0.11f;
        /// <summary>
        /// Walks pending indicators from the end so RemoveAt keeps earlier indices valid;
        /// indicators added during the walk sit beyond the cached count and wait until the next
        /// frame.
        /// </summary>
        private void UpdateIndicators() {
            int count = indicators.Count;
            float deltaTime = Time.deltaTime;
            
            for (int i = count - 1; i >= 0; i--)
            {
                Indicator ind = indicators[i];
                ind.time -= deltaTime;
                // When the hero stands within distanceRespawnEnemy of a non-summon indicator, its
                // visual is set to destroy with half the transition time and a fresh indicator
                // with a new position and delay replaces it.
                if (Vector3.Distance(_positionProvider.GetTargetPosition().ToPinnedY(), ind.position) <= distanceRespawnEnemy && !ind.isSummonEntity) {
                    if (entityManager.Exists(ind.indicatorEntity) && entityManager.HasComponent<IndicatorComponent>(ind.indicatorEntity)) {
                        var indSetup = entityManager.GetComponentData<IndicatorComponent>(ind.indicatorEntity);
                        indSetup.state = IndicatorStates.destroyState;
                        indSetup.transitionTime /= 2;
                        entityManager.SetComponentData(ind.indicatorEntity, indSetup);
                    }
                    SpawnIndicator(ind.config, ind.canMarkEnemy, ind.isBoss);
                    indicators.RemoveAt(i);
                }
                else if (ind.time <= 0)
                {
                    // On expiry the enemy is spawned and its Translation is set to the indicator's
                    // position; the Rotation and LocalToWorld written inside SpawnEnemy come from
                    // the position it drew itself.
                    var enemyConfig = ind.config;

                    var enemyEntity = SpawnEnemy(enemyConfig.enemyID, ind.isBoss, 0f, false, false, 0,
                        false, enemyConfig, ind.canMarkEnemy);
                    entityManager.SetComponentData(enemyEntity, new Translation(){Value = ind.position});
                    
                    if (_elevatorController.IsReady == false)
                    {
                        SetUpEnemyBehaviourBeforeElevator(enemyConfig.enemyID, enemyEntity);
                    }
                    indicators.RemoveAt(i);
                }
            }
        }
        // ===================================================================

        protected Entity indiEntity;
        /// <summary>
        /// Default indicator prefab, converted to indiEntity and used for enemies without their own
        /// indicator.
        /// </summary>
        [SerializeField] private GameObject indiPrefabs;
        
        /// <summary>
        /// Kills are inferred as spawned minus entities still carrying SeekTarget: 40 spawned with
        /// 12 remaining gives 28. Any entity with SeekTarget counts as remaining.
        /// </summary>
        private void UpdateKillCount()
        {
            var enemyIconLocatorQuery = entityManager.CreateEntityQuery(typeof(SeekTarget));
            var currentEnemyCount = enemyIconLocatorQuery.CalculateEntityCount();
            killCount = totalEnemySpawned - currentEnemyCount;
        }

        /// <summary>
        /// Level start only opens spawning; wave timing follows levelManager.ElapsedTime.
        /// </summary>
        private void HandleOnStartLevel()
        {
            canSpawn = true;
        }

        // Wire up level data stuff
        private void HandleOnLoadLevel()
        {
            // Rebuilds all spawn state from the spawner's current level data, so that data must be
            // ready when eventLoadLevel fires.
            levelData = levelSpawner.CurrentLevelData;

            UpdateGlobalSpeedModifier();

            spawnWaveProcess.Clear();
            currentEnemiesEntityDict.Clear();
            currentEnemiesDataDict.Clear();
            System.Array.Clear(_aliveEnemiesCountArray, 0, _aliveEnemiesCountArray.Length);
            
            // With marking enabled, one enemy config per level is marked, as NumberMarkEnemy is 1:
            // the first elite config in wave order if the level has any elite, otherwise the very
            // first config. The runtime budget then lets only one spawn of a marked config
            // actually be marked.
            var markEnemies = 0;

            if (CanMarkedEnemy) {
                markEnemies = NumberMarkEnemy;
                _currentNumberMarkEnemy = NumberMarkEnemy;
            }

            var isExistElite = levelData.waves.Any(wave => wave.enemyConfigs.Any(config => config.isElite));
            int waveIdx = -1;
            foreach (var wave in levelData.waves)
            {
                waveIdx++;
                
                // Start times are jittered once per load: timeStart 30 with jitter 5 gives a start
                // between 25 and 35 seconds.
                var spawnJitteredStartTime = wave.timeStart + Random.Range(-wave.timeJitter, wave.timeJitter);

                Debug.Log($"HandleLoadLevel level {levelData.name} waveIdx {waveIdx} note {wave.note}");

                var spawnWave = wave;

                var spawnWaveData = new SpawnWaveProcess
                {
                    waveConfig = spawnWave,
                    timeStart = spawnJitteredStartTime,
                    spawnEnemyProcess = new List<SpawnEnemyEachWaveProcess>(),
                };

                foreach (var enemyConfig in wave.enemyConfigs)
                {
                    var spawnEnemyEachWave = new SpawnEnemyEachWaveProcess();
                    spawnEnemyEachWave.enemyConfig = enemyConfig;

                    var processData = new EnemySpawnProcess();
                    processData.spawnedCount = 0;
                    processData.timeCounterSpawnBySeconds = 0;
                    processData.timeCounterSpawnByCurve = 0;

                    if (markEnemies > 0) {
                        if (isExistElite) {
                            if (spawnEnemyEachWave.enemyConfig.isElite) {
                                markEnemies--;
                                spawnEnemyEachWave.enemyConfig.isMarked = true;
                            }
                        }
                        else {
                            markEnemies--;
                            spawnEnemyEachWave.enemyConfig.isMarked = true;
                        }
                    }

                    // Burst counters start primed: the timer equals the interval and the counter
                    // holds one interval's worth, e.g. 8 for 4 per second over 2 seconds, so the
                    // first burst fires on the first frame the wave is active.
                    if (enemyConfig.IsBurstMode)
                    {
                        processData.burstTimer = enemyConfig.burstInterval;
                        processData.burstEnemyCounter = enemyConfig.MonsterPerSec * enemyConfig.burstInterval;
                    }


                    spawnEnemyEachWave.enemySpawnProcess = processData;
                    spawnWaveData.spawnEnemyProcess.Add(spawnEnemyEachWave);
                }

                spawnWaveProcess.Add(spawnWaveData);
            }

            // The working dictionaries are replaced by the spawner's for this level, after the
            // Clear calls above emptied the previous ones.
            currentEnemiesDataDict = levelSpawner.CurrentEnemiesDataDict;
            currentEnemiesEntityDict = levelSpawner.CurrentEnemiesEntityDict;

            // The kill target, spawn and kill counters are reset and endLevel is released,
            // re-enabling Update.
            totalEnemy = levelSpawner.TotalEnemyInLevel;

            totalEnemySpawned = 0;
            killCount = 0;

            endLevel = false;
        }

        private float _globalSpeedModifier;
        private float _materialDropRate;
        
        /// <summary>
        /// Reads the stat provider's enemy speed mod once per level load; SpawnEnemy adds it with a
        /// 10 percent jitter either way.
        /// </summary>
        private void UpdateGlobalSpeedModifier()
        {
            _globalSpeedModifier = _statProvider.EnemySpeedMod;
        }

        /// <summary>
        /// Stops spawning, empties wave and lookup state, destroys all indicators and resets the
        /// counters; endLevel is released here as well.
        /// </summary>
        private void HandleOnClearLevel()
        {
            endLevel = false;

            canSpawn = false;

            spawnWaveProcess.Clear();
            currentEnemiesEntityDict.Clear();
            currentEnemiesDataDict.Clear();

            DestroyAllIndicators();

            totalEnemySpawned = 0;
            killCount = 0;
        }

        public event System.Action eventVictory;
        /// <summary>
        /// Raises victory for an end-level event unless victory was already raised for this level.
        /// </summary>
        public void HandleOnEndLevel()
        {
            if (!endLevel)
            {
                endLevel = true;

                eventVictory?.Invoke();
            }
        }

        /// <summary>
        /// Handler for the manager's own victory event: removes all indicators so no further
        /// enemies appear, then hands the result to the game state.
        /// </summary>
        public void HandleOnVictory()
        {
            DestroyAllIndicators();

            _gameStateProvider.ProceedToVictory(false);
        }

        public event System.Action<EnemyData, Entity> eventSpawnBoss;

        /// <summary>
        /// Handles only Summon commands, queuing count enemies through the summon indicator path.
        /// Points are kept inside the level layout rectangle, whose xy is its corner and zw its
        /// size.
        /// </summary>
        public void ExecuteSummonCommand(AbilityCommand summonCommand)
        {
            if (summonCommand.commandType == AbilityCommand.AbilityCommandID.Summon)
            {
                var count = summonCommand.amount;
                var enemyID = (EnemyID)summonCommand.entityID;
                var center = (Vector3)summonCommand.position;
                var lifetime = summonCommand.duration;
                var scatterRange = summonCommand.value.y;
                var rotation = (Quaternion)summonCommand.rotation;
                var isRotationLock = summonCommand.isRotationLock;
                // Packs the summon's stats: x is unused downstream, y is speed, and z is health.
                // The per-level and difficulty health scaling is applied to the health term in
                // SpawnEnemy.
                var statsModifier = new Unity.Mathematics.float3(summonCommand.value.x, summonCommand.value.z, summonCommand.value.w);

                // Raising totalEnemy keeps victory from triggering until the summons are killed as
                // well.
                totalEnemy += count;

                var boundingRect = _levelLayoutProvider.GetLevelLayoutRect();
                var bounds = new LevelLayoutBound()
                {
                    min = boundingRect.xy,
                    max = boundingRect.xy + boundingRect.zw
                };
                
                var spawnPoints = new List<Vector3>();
                for (int i = 0; i < count; i++)
                {
                    // With a positive scatter and locked rotation every summon goes to the same
                    // point scatterRange ahead along the rotation; otherwise each gets its own
                    // random point near the centre. Points outside the layout are clamped onto it.
                    var spawnPoint = scatterRange > 0f && isRotationLock  ? center + rotation * Vector3.forward * scatterRange
                        : RGUtility.RandomPositionNearby(center, scatterRange);
                    if (!bounds.Contains(spawnPoint))
                    {
                        spawnPoint = bounds.Clamp(spawnPoint);
                    }
                    spawnPoints.Add(spawnPoint);


                    // Registers data and prefab for enemy types the level did not load, so
                    // SpawnEnemy can look them up later.
                    if (!currentEnemiesDataDict.ContainsKey(enemyID))
                    {
                        currentEnemiesDataDict[enemyID] = TAGameManager.Instance.enemiesDataDict[enemyID];
                        currentEnemiesEntityDict[enemyID] = TAGameManager.Instance.enemiesEntityDict[enemyID];
                    }

                    SpawnIndicator(spawnPoints[i], enemyID, lifetime, statsModifier, summonCommand.hasIndicator, canMarkEnemy: false);
                }
            }
        }

        public Entity ExecuteSpawnCommand(EnemyID enemyID, float3 position)
        {
            return Entity.Null;
        }

        public void LoadTransformPoints(NativeList<Unity.Mathematics.float3> list)
        {
        }

        /// <summary>
        /// Applies one batch of death records: each death lowers its type's alive count, elites add
        /// to the elite tally, and succubus deaths are counted only when elite. The tracker is
        /// called only for non-zero tallies.
        /// </summary>
        public void UpdateCounting(NativeList<EnemyDeathData> deathCollector)
        {
            var eliteCount = 0;
            var succubusCount = 0;
            for (var i = 0; i < deathCollector.Length; i++)
            {
                if(deathCollector[i].isElite)
                {
                    eliteCount++;
                    if(deathCollector[i].enemyID == EnemyID.Succubus_Melee || deathCollector[i].enemyID == EnemyID.Succubus_Range)
                    {
                        succubusCount++;
                    }
                }

                _aliveEnemiesCountArray[(int)deathCollector[i].enemyID]--;
            }

            if (eliteCount > 0)
            {
                _statisticTracker.AddEliteKillCount(eliteCount);
            }

            if (succubusCount > 0)
            {
                _statisticTracker.AddSuccubusKillCount(succubusCount);
            }
        }

        /// <summary>
        /// Returns the type's base speed without any modifiers, or 1 for a type the level has not
        /// registered.
        /// </summary>
        public float GetCurrentEnemySpeed(EnemyID enemyID)
        {
            if (!currentEnemiesDataDict.ContainsKey(enemyID))
            {
                return 1;
            }

            return currentEnemiesDataDict[enemyID].speed;
        }

        /// <summary>
        /// Returns the type's hit distance, with the same fallback of 1 for unregistered types.
        /// </summary>
        public float GetEnemyHitDistance(EnemyID enemyID)
        {
            if (!currentEnemiesDataDict.ContainsKey(enemyID))
            {
                return 1;
            }
            
            return currentEnemiesDataDict[enemyID].hitDistance;
        }
        
        /// <summary>
        /// No-spawn zones tested by CanGetSpawnPosition; the elevator zone is the only one this
        /// class adds.
        /// </summary>
        private List<PositionAvoidSpawnEnemy> _positionAvoidSpawnEnemy = new List<PositionAvoidSpawnEnemy>();
        public List<PositionAvoidSpawnEnemy> PositionAvoidSpawnEnemy => _positionAvoidSpawnEnemy;


        /// <summary>
        /// Rejects a point strictly inside any zone's box on the x and z axes, ignoring y; a point
        /// exactly on an edge passes, and with no zones every point passes.
        /// </summary>
        public bool CanGetSpawnPosition(Vector3 position)
        {
            if (this.PositionAvoidSpawnEnemy.Count > 0)
            {
                foreach (var condition in this.PositionAvoidSpawnEnemy)
                {
                    PositionAvoidSpawnEnemy t = condition;
                    if (position.x > t.position.x - t.size.x / 2 &&
                        position.x < t.position.x + t.size.x / 2 &&
                        position.z > t.position.z - t.size.z / 2 &&
                        position.z < t.position.z + t.size.z / 2)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        
        /// <summary>
        /// <para>
        /// Spawn point are generated here first. They are actual locations
        /// where a monster will spawn and this determines the nature of the
        /// overall spawn pattern of monsters around the level.
        /// </para>
        /// <para>
        /// Spawn point options available in the <see cref="EnemyConfig"/>
        /// include: <see cref="SpawnLocationMode.AroundHero"/>,
        /// <see cref="SpawnLocationMode.MapEdge"/>,
        /// <see cref="SpawnLocationMode.AroundHero_MapEdge"/>,
        /// <see cref="SpawnLocationMode.AroundPreviousPoint"/>,
        /// and <see cref="SpawnLocationMode.MapScatter"/>.
        /// </para> 
        /// </summary>
        private Vector3 GetSpawnPosition(EnemyConfig config)
        {
            // Every helper below samples points at y 0 and validates them against this pinned hero
            // position.
            var heroPos = _positionProvider.GetTargetPosition().ToPinnedY();

            // randomly scatter across the map
            Vector3 MapScatterPosition(Vector3 heroPosition)
            {
                // random upon the overall map layout
                // also ensures that they are placed at random but not too close to the character.
                var layout = levelManager.MapLayout;
                // Returns the first sample farther than minHeroDistance, otherwise the farthest of
                // all samples; dmax starts far below any distance so the first sample is always
                // recorded, and with zero iterations the result is the origin.
                var origin = Vector3.zero;
                var origin2 = origin;
                var dmax = -9990.0f;
                for (int i = 0; i < spawnPointIterations; i++)
                {
                    var x = layout.x + Random.Range(mapScatterConfig.mapEdgeInset, layout.z - mapScatterConfig.mapEdgeInset);
                    var z = layout.y + Random.Range(mapScatterConfig.mapEdgeInset, layout.w - mapScatterConfig.mapEdgeInset);
                    origin = new Vector3(x, 0f, z);
                    var d = Vector3.Distance(origin, heroPosition);
                    if (d > mapScatterConfig.minHeroDistance)
                    {
                        // Far enough from hero so OK
                        return origin;
                    }
                    if (d > dmax)
                    {
                        dmax = d;
                        origin2 = origin;
                    }
                }
                return origin2;
            }
            
            // randomly pick a direction and a location along that direction
            Vector3 RandomAround(Vector3 origin, float radius, float distance, Vector3 heroPosition)
            {
                // Each try widens the radius by 0.25 and must lie within the layout, stay 1.25
                // units clear of pending indicators when indicators are in use, and pass
                // IsValidSpawnPosition; after every try fails it falls back to PositionInMap.
                Vector3 spawnPoint = Vector3.zero;

                for (int i = 0; i < spawnPointIterations; ++i)
                {
                    spawnPoint = RGUtility.RandomPositionNearby(origin, radius + .25f * i, distance);

                    if (levelManager.IsWithinLevelLayout(spawnPoint))
                    {
                        if (spawnDelay > 0)
                        {
                            if (!IsIndicatorAreaClear(spawnPoint, 1.25f))
                            {
                                continue;
                            }
                        }

                        if (IsValidSpawnPosition(spawnPoint, heroPosition))
                        {
                            return spawnPoint;
                        }
                    }
                }
                return PositionInMap();
            }
            
            Vector3 MapEdgePosition(Vector3 heroPosition)
            {
                Vector3 spawnPoint = Vector3.zero;
                var layout = levelManager.MapLayout;

                int edge = 0;
                if (mapEdgeNearHero)
                {
                    // get edge position from closest edge
                    float2 p = (((new float2(heroPosition.x, heroPosition.z) - layout.xy)) / layout.zw);
                    // Weights for top, bottom, left and right are p.y, 1 minus p.y, 1 minus p.x
                    // and p.x, summing to 2, where p is the hero's position in layout units
                    // clamped by Lerp. A draw between 0 and 2 walks them: with p of 0.25 and 0.8
                    // the weights are 0.8, 0.2, 0.75 and 0.25, and a draw of 1.0 lands on bottom.
                    var weight = 1f;
                    float[] closeness = new float[]
                    {
                        Mathf.Lerp(0, weight, p.y),
                        weight - Mathf.Lerp(0, weight, p.y),
                        Mathf.Lerp(weight, 0, p.x),
                        weight - Mathf.Lerp(weight, 0, p.x)
                    };
                    float r = Random.Range(0, weight * 2);
                    for (int i = 0; i < 4; ++i)
                    {
                        r -= closeness[i];
                        if (r <= 0)
                        {
                            edge = i;
                            break;
                        }
                    }
                }
                else
                {
                    edge = Random.Range(0, 4);
                }

                // Each try samples inside the chosen edge's band, skips points near pending
                // indicators and returns the first valid one; after all tries PositionInMap is
                // used.
                for (int i = 0; i < spawnPointIterations; ++i)
                {
                    float x, z;
                    switch (edge)
                    {
                        case 0: // top
                            x = layout.x + Random.Range(mapEdgeDistance, layout.z - mapEdgeDistance);
                            z = layout.y + layout.w - mapEdgeDistance - Random.Range(0, mapEdgeRadius);
                            break;
                        case 1: // bot
                            x = layout.x + Random.Range(mapEdgeDistance, layout.z - mapEdgeDistance);
                            z = layout.y + mapEdgeDistance + Random.Range(0, mapEdgeRadius);
                            break;
                        case 2: // left
                            z = layout.y + Random.Range(mapEdgeDistance, layout.w - mapEdgeDistance);
                            x = layout.x + mapEdgeDistance + Random.Range(0, mapEdgeRadius);
                            break;
                        default: // right
                            z = layout.y + Random.Range(mapEdgeDistance, layout.w - mapEdgeDistance);
                            x = layout.x + layout.z - mapEdgeDistance - Random.Range(0, mapEdgeRadius);
                            break;
                    }

                    spawnPoint = new Vector3(x, 0, z);
                    
                    if (spawnDelay > 0)
                    {
                        if (!IsIndicatorAreaClear(spawnPoint, 1.25f))
                        {
                            continue;
                        }
                    }

                    if (IsValidSpawnPosition(spawnPoint, heroPosition))
                    {
                        return spawnPoint;
                    }
                }
                return PositionInMap();
            }
            
            // Samples anywhere inside the inset layout and stops at the first valid point; if none
            // is valid it returns the last sample unchecked. Validation uses the outer heroPos.
            Vector3 PositionInMap()
            {
                Vector3 spawnPoint = Vector3.zero;
                var layout = levelManager.MapLayout;

                // random upon the overall map layout
                // also ensures that they are placed at random but not too close to the character.
                for (int i = 0; i < spawnPointIterations; i++)
                {
                    var x = layout.x + Random.Range(mapEdgeDistance, layout.z - mapEdgeDistance);
                    var z = layout.y + Random.Range(mapEdgeDistance, layout.w - mapEdgeDistance);
                    spawnPoint = new Vector3(x, 0f, z);
                    if (IsValidSpawnPosition(spawnPoint, heroPos))
                    {
                        break;
                    }
                }

                return spawnPoint;
            }

            // A location mode not handled below leaves the position at the origin.
            Vector3 spawnPosition = Vector3.zero;
            
            switch (config.locationSpawnMode)
            {
                case SpawnLocationMode.AroundHero:
                    spawnPosition = RandomAround(heroPos, aroundHeroRadius, aroundHeroDistance, heroPos);
                    break;
                case SpawnLocationMode.AroundPreviousPoint:
                    // With the defaults the previous point is reused only while the hero is 6 to
                    // 18 units from it.
                    var dist = Vector3.Distance(heroPos, previousSpawnPosition);
                    if (dist < burstMinDistance || dist > burstMaxDistance)
                    {
                        spawnPosition = RandomAround(heroPos, aroundHeroRadius, aroundHeroDistance, heroPos);
                    }
                    else
                    {
                        spawnPosition = RandomAround(previousSpawnPosition, burstDistance, 0.6f, heroPos);
                    }
                    break;
                case SpawnLocationMode.MapEdge:
                    spawnPosition = MapEdgePosition(heroPos);
                    break;
                case SpawnLocationMode.AroundHero_MapEdge:
                    // Draws 0 to 4: 0 or 1 spawn around the hero, 3 or 4 on a map edge and 2 near
                    // the previous point, giving odds of 2/5, 2/5 and 1/5. This previous-point
                    // branch has no distance window.
                    var randChoice = Random.Range(0, 5);
                    if (randChoice <= 1)
                    {
                        spawnPosition = RandomAround(heroPos, aroundHeroRadius, aroundHeroDistance, heroPos);
                    }
                    else if (randChoice >= 3)
                    {
                        spawnPosition = MapEdgePosition(heroPos);
                    }
                    else
                    {
                        spawnPosition = RandomAround(previousSpawnPosition, burstDistance, 0.6f, heroPos);
                    }

                    break;
                case SpawnLocationMode.MapScatter:
                    spawnPosition = MapScatterPosition(heroPos);
                    break;
            }

            spawnPosition.y = 0;

            // Recording every result lets the next clustered spawn follow this one.
            previousSpawnPosition = spawnPosition;
            return spawnPosition;
        }

        /// <summary>
        /// A point is valid when ProximitySystem reports it blank, it lies farther than
        /// spawnMinimumDistanceToHero from the hero and it is outside all no-spawn zones.
        /// </summary>
        private bool IsValidSpawnPosition(Vector3 position, Vector3 heroPosition)
        {
            return (ProximitySystem.IsLocationBlank(position) && 
                    Vector3.Distance(position, heroPosition) > spawnMinimumDistanceToHero
                    && CanGetSpawnPosition(position));
        }

        /// <summary>
        /// Spawns one unmarked enemy with neutral config modifiers, registering the type's data
        /// first if the level lacks it.
        /// </summary>
        public Entity DevSpawnEnemy(EnemyID enemyID, bool isBoss)
        {
            if (!currentEnemiesDataDict.ContainsKey(enemyID))
            {
                currentEnemiesDataDict[enemyID] = TAGameManager.Instance.enemiesDataDict[enemyID];
                currentEnemiesEntityDict[enemyID] = TAGameManager.Instance.enemiesEntityDict[enemyID];
            }
            return SpawnEnemy(enemyID, isBoss, 0f, false, false, 0, false, new EnemyConfig
            {
                enemyID = enemyID,
                damageModifier = 0f,
                speedModifier = 0f,
                healthModifier = 0f,
                enemySpawnMode = SpawnMode.EvenlySpread
            }, false);
        }


        /// <summary>
        /// Forwards only enemyID, isBoss and the speed (y) and health (z) stats; the other
        /// parameters are replaced by fixed values before the main overload runs.
        /// </summary>
        public Entity SpawnEnemy(EnemyID enemyID, bool isBoss, float cullChance, bool relocate, bool isStationary, float lifetime, bool isLevelBoss, float3 statsModifier)
        {
            if (!currentEnemiesDataDict.ContainsKey(enemyID))
            {
                currentEnemiesDataDict[enemyID] = TAGameManager.Instance.enemiesDataDict[enemyID];
                currentEnemiesEntityDict[enemyID] = TAGameManager.Instance.enemiesEntityDict[enemyID];
            }
            return SpawnEnemy(enemyID, isBoss, 0f, false, false, 0f, false, new EnemyConfig
            {
                enemyID = enemyID,
                damageModifier = 0f,
                speedModifier = statsModifier.y,
                healthModifier = statsModifier.z,
                enemySpawnMode = SpawnMode.EvenlySpread
            }, false);
        }
        

        /// <summary>
        /// Instantiates the type's prefab entity and writes its gameplay components; enemyID must
        /// be in both current dictionaries and levelData must be set. The caller's isBoss drives
        /// the stat component, loot and the boss event, while the type data's boss and elite flags
        /// pick the difficulty multipliers. Callers that use indicators overwrite the position
        /// afterwards.
        /// </summary>
        public Entity SpawnEnemy(EnemyID enemyID, bool isBoss, float cullChance, bool relocate, bool isStationary, float lifetime, bool isLevelBoss, EnemyConfig enemyConfig, bool canMarkEnemy)
        {
            // Counted before anything else, so UpdateKillCount treats this entity as spawned.
            totalEnemySpawned++;
            var enemyData = currentEnemiesDataDict[enemyID];
            var monsterEntity = currentEnemiesEntityDict[enemyID];
            var monsterInstance = entityManager.Instantiate(monsterEntity);
            var targetPos = _positionProvider.GetTargetPosition();
            var spawnPos = GetSpawnPosition(enemyConfig);

            // The enemy faces the hero, then turns by a random yaw between x and y degrees: with
            // (-20, 20), up to 20 degrees either way.
            var rotation = Quaternion.LookRotation(targetPos - spawnPos, Vector3.up) * Quaternion.Euler(0, uRandom.NextFloat(enemyLookRange.x, enemyLookRange.y),0);

            // Translation, Rotation and LocalToWorld are all set from the same position and
            // rotation.
            entityManager.SetComponentData(monsterInstance, new Translation { Value = spawnPos });
            entityManager.SetComponentData(monsterInstance, new Rotation { Value = rotation });
            entityManager.SetComponentData(monsterInstance, new LocalToWorld
            {
                Value = new float4x4(new float3x3(rotation), spawnPos)
            });

            // Speed is 1 plus the mark bonus, the config modifier and the global modifier jittered
            // by 0.9 to 1.1, times the difficulty multiplier. With config 0.2, global 0.1 at
            // jitter 1.0 and difficulty 1.25, a base speed of 4 becomes 4 times 1.3 times 1.25,
            // which is 6.5 before the clamp.
            var spawnModifierFromMarked = canMarkEnemy ? _statProvider.MarkedEnemySpeedMod : 0f;
            
            var speedMod = (1f + spawnModifierFromMarked + enemyConfig.speedModifier + GlobalSpeedModifier(isBoss) * uRandom.NextFloat(0.9f, 1.1f)) * EnemySpeedModifier(enemyData.isBoss, enemyData.isElite);
            
            var speed = enemyData.speed * speedMod;

            // Apply difficulty speed clamps
            speed = DifficultyEnemySpeedClamp(speed, enemyData.isBoss, enemyData.isElite);
            // speed and defaultSpeed start equal; the wandering fields come from the type data and
            // may be overridden before the elevator is ready. The offset angle is a random radian
            // value within plus or minus directionOffset degrees.
            entityManager.SetComponentData(monsterInstance, new SeekTarget
            {
                speed = speed,
                defaultSpeed = speed,
                wanderingBehavior = enemyData.wanderingBehavior,
                wanderingRadius = enemyData.wanderingBehaviorConfig.wanderingRadius,
                wanderingActivationDistance = enemyData.wanderingBehaviorConfig.wanderingActivationDistance,
                wanderingBreakDistance = enemyData.wanderingBehaviorConfig.wanderingBreakDistance,
                keepDistance = enemyData.keepDistance,
                keepDistanceBehavior = enemyData.keepDistanceBehavior,
                directionOffsetAngle = enemyData.enableDirectionOffset ? Random.Range(enemyData.directionOffset * -1 * Mathf.Deg2Rad, enemyData.directionOffset * Mathf.Deg2Rad) : 0f,
                directionOffsetDampingDistance = enemyData.enableDirectionOffset ? enemyData.directionOffsetDampingDistance : 0f
            });
            
            // variantScale stays 0 when size variants are off and is still stored in the stat
            // component.
            var variantScale = 0f;
            if (enemyData.enableSizeVariants)
            {
                variantScale = uRandom.NextFloat(enemyData.sizeVariantRange.x, enemyData.sizeVariantRange.y);
                entityManager.SetComponentData(monsterInstance, new CompositeScale{Value = float4x4.Scale(variantScale, variantScale, variantScale)});
            }

            // Marked enemies get an extra health bonus, chosen by whether the type is elite.
            var spawnHealthModifierFromMarked = 0f;
            if (canMarkEnemy)
            {
                if (enemyData.isElite)
                    spawnHealthModifierFromMarked = _statProvider.MarkedEliteHealthMod;
                else
                    spawnHealthModifierFromMarked = _statProvider.MarkedEnemyHealthMod;
            }
            
            // note: enemyConfig.healthModifier is for Modifier of A Enemy type, GlobalHealthModifier is by level
            var healthMod = (1f + spawnHealthModifierFromMarked + enemyConfig.healthModifier + GlobalHealthModifier(isBoss)) * EnemyHealthModifier(enemyData.isBoss, enemyData.isElite);

            // Level 3 at 0.1 per level adds 0.3; with config 0.5 and difficulty 1.2 the multiplier
            // is 1.8 times 1.2, or 2.16, so 100 max health becomes 216.
            var hp = enemyData.maxHealth * healthMod;

            // Damage follows the same shape without a mark bonus; the factor is stored as
            // damageMod and applied to melee and projectile damage alike.
            var damageMod = (1f + enemyConfig.damageModifier + GlobalDamageModifier(isBoss)) * EnemyDamageModifier(enemyData.isBoss, enemyData.isElite);
            
            // Skill chance is scaled rather than added: a base of 0.2 with no config change and a
            // global 0.3 becomes 0.26.
            var attackChanceMod = enemyData.attackSkillChance * (1f + enemyConfig.attackChanceModifier + GlobalChanceAttackSkillModifier);

            // uRandom.Next includes its upper bound, so maxExp itself can be rolled.
            var exp = uRandom.Next(enemyData.exp.minExp, enemyData.exp.maxExp);
            

            // Reads the prefab's stat component and overwrites only the spawn-specific fields,
            // keeping the prefab's other values.
            var config = entityManager.GetComponentData<UnitStatComponent>(monsterInstance);
            config.enemyID = enemyID;
            config.isBoss = isBoss;
            config.experience = exp;
            // Gold is rolled with the type's chance times the level multiplier, and a failed roll
            // gives 0; only bosses carry loot.
            config.gold = uRandom.Chancef(enemyData.gold.chance * levelData.goldDropChanceMultiplier) ? uRandom.Next(enemyData.gold.range.min, enemyData.gold.range.max) : 0;
            config.material = 0;
            config.hasLoot = isBoss;
            config.relocate = relocate;
            config.attackSkillChance = attackChanceMod;
            config.health = hp;
            config.maxHealth = hp;
            config.damage = enemyData.damage * damageMod;
            config.damageProjectile = enemyData.damageProjectile * damageMod;
            config.discardExp = enemyData.discardExp;
            config.variantScale = variantScale;
            config.damageMod = damageMod;
            entityManager.SetComponentData(monsterInstance, config);


            var animTimeOffset = 0f;

            // Animation Related
            {
                // Types with animation data get their blob description and an uninitialised
                // animator; instant-mode spawns start in the ground spawn state, and other modes
                // give flying-spawn types a 0.2 second hitTimer start. Types without animation
                // data have their animator discarded.
                if (enemyData.animationData != null)
                {
                    var blobAsset = animatorSystem.GetAnimationDataDescription(enemyID);
                    entityManager.SetComponentData(monsterInstance, new AnimationDataComponent
                    {
                        animationDataRef = blobAsset
                    });
                    // initialized: false, needed in ExecuteAnimation for OnStart
                    entityManager.SetComponentData(monsterInstance, new AnimatorComponent
                    {
                        init = false,
                        isTriggering = false
                    });

                    // This write replaces the animator component set just above, adding the
                    // initial-state override.
                    if (enemyConfig.enemySpawnMode == SpawnMode.Instantly)
                    {
                        entityManager.SetComponentData(monsterInstance, new AnimatorComponent
                        {
                            init = false,
                            isTriggering = false,
                            overrideInitialState = true,
                            initialState = AnimStateID.Spawn_Ground
                        });
                    }
                    // Maybe there is monster cant spawn instantly
                    else
                    {
                        animTimeOffset = enemyData.animationData.initialState == AnimStateID.Spawn_Flying
                            ? 0.2f
                            : 0f;
                    }
                }
                else
                {
                    entityManager.SetComponentData(monsterInstance, new AnimatorComponent
                    {
                        discard = true
                    });
                }
            }

            // Movement is built fresh: speedMod starts at 1 while levelSpeedMod keeps the spawn
            // multiplier, and a positive lifetime turns on expiry.
            var unitMoveConfig = new UnitMoveComponent();
            unitMoveConfig.enemyID = enemyID;

            unitMoveConfig.avoidanceDistance = enemyData.avoidanceDistance;
            unitMoveConfig.avoidanceSpeed = enemyData.avoidanceSpeed;
            unitMoveConfig.knockbackDamping = enemyData.knockbackResist;
            unitMoveConfig.isStationary = isStationary;
            unitMoveConfig.chargeDirection = Vector3.zero;
            unitMoveConfig.charging = false;
            unitMoveConfig.chargingForce = 0f;
            unitMoveConfig.hitDistance = enemyData.hitDistance;
            unitMoveConfig.hitTimer = animTimeOffset;
            unitMoveConfig.hasLifetime = lifetime > 0f;
            unitMoveConfig.lifetime = lifetime;
            unitMoveConfig.isBoss = isBoss;
            unitMoveConfig.isElite = enemyData.isElite;
            unitMoveConfig.isBuffType = enemyData.isBuffType;
            unitMoveConfig.speedMod = 1f;
            unitMoveConfig.levelSpeedMod = speedMod;
            unitMoveConfig.isMarked = canMarkEnemy;


            entityManager.SetComponentData(monsterInstance, unitMoveConfig);

            // A marked enemy gets a MarkEnemy status with duration 999 and becomes the tracked
            // marked enemy, replacing any earlier one.
            if (canMarkEnemy)
            {
                var statusBuffer = entityManager.GetBuffer<StatusEffectComponent>(monsterInstance, false);
                statusBuffer.Add(new StatusEffectComponent
                {
                    statusID = StatusEffectID.MarkEnemy,
                    isEnemy = true,
                    duration = 999f
                });
                _enemyMarked = monsterInstance;
            }

            if (enemyData.isBuffType)
            {
                entityManager.SetComponentData(monsterInstance, new BuffDomainComponent()
                {
                    buffType = enemyData.buffDomainType,
                    radius = enemyData.buffDomainRange
                });
            }

            // Types without a fixed display frame start at a random frame value between 0 and 360.
            if (!enemyData.fixedDisplayFrame)
            {
                var frame = UnityEngine.Random.Range(0f, 360f);
                entityManager.SetComponentData(monsterInstance, new DisplayFrame
                {
                    Value = frame
                });
            }

            // Elite VFX
            if (enemyConfig.isElite && useEliteVFX)
            {
                // The aura follows the config's elite flag, not the type data's. The VFX entity
                // starts at the enemy's transform, is linked back to it as host, and is recorded
                // in an EliteStatus entry of the enemy's status buffer.
                var instantiateVFX = entityManager.Instantiate(_vfxEliteEntityConvert);
                entityManager.SetComponentData(instantiateVFX, new Translation
                {
                    Value = spawnPos
                });
                entityManager.SetComponentData(instantiateVFX, new LocalToWorld
                {
                    Value = new float4x4(new float3x3(rotation), spawnPos)
                });
                entityManager.AddComponentData(instantiateVFX, new StatusIndicatorTargetComponent()
                {
                    hostEntity = monsterInstance,
                    isEnemy = true,
                    isBreakle = false,
                });
                entityManager.AddComponentData(instantiateVFX, new StatusIndicatorComponent()
                {
                    isCleaning = false,
                    timer = 0f
                });

                var statusBuffer = entityManager.GetBuffer<StatusEffectComponent>(monsterInstance, false);
                statusBuffer.Add(new StatusEffectComponent
                {
                    statusID = StatusEffectID.EliteStatus,
                    vfxEntity = instantiateVFX,
                });
            }
            // ---

            // post process
            {
                // The alive count feeds type-based rate limits, and a boss spawn raises
                // eventSpawnBoss, handled by HandleOnSpawnBoss.
                _aliveEnemiesCountArray[(int) enemyID]++;
                _statisticTracker.AddEnemySpawn(enemyID, exp);
                
                if (isBoss)
                {
                    eventSpawnBoss?.Invoke(enemyData, monsterInstance);
                }


                return monsterInstance;
            }
        }

        public Entity SpawnBossEnemy(EnemyID enemyID, bool keepAlive)
        {
            return Entity.Null;
        }

        public Entity SpawnEliteEnemy(EnemyID enemyID, bool keepAlive)
        {
            return Entity.Null;
        }

        /// <summary>
        /// Returns the enemy speed mod cached at level load; isBoss is not consulted.
        /// </summary>
        public float GlobalSpeedModifier(bool isBoss)
        {
            return _globalSpeedModifier;
        }

        /// <summary>
        /// Adds a per-level health term: level 4 at 0.05 per level gives 0.2.
        /// </summary>
        public float GlobalHealthModifier(bool isBoss)
        {
            return CurrentDifficultyModifierLevel * levelManager.LevelDataManifest.protoHealthModPerLevel;
        }

        /// <summary>
        /// Picks the difficulty multiplier by tier, boss before elite before regular, so a boss
        /// that is also elite uses the boss value; the damage and speed pickers below use the same
        /// order.
        /// </summary>
        public float EnemyHealthModifier(bool isBoss, bool isElite)
        {
            if (isBoss)
            {
                return _bossHealthDifficultyModifier;
            }

            if (isElite)
            {
                return _eliteHealthDifficultyModifier;
            }

            return _enemyHealthDifficultyModifier;
        }

        public float EnemyDamageModifier(bool isBoss, bool isElite)
        {
            if (isBoss)
            {
                return _bossDamageDifficultyModifier;
            }

            if (isElite)
            {
                return _eliteDamageDifficultyModifier;
            }
            return _enemyDamageDifficultyModifier;
        }

        public float EnemySpeedModifier(bool isBoss, bool isElite)
        {
            if (isBoss)
            {
                return _bossSpeedDifficultyModifier;
            }

            if (isElite)
            {
                return _eliteSpeedDifficultyModifier;
            }
            return _enemySpeedDifficultyModifier;
        }

        public float GlobalDamageModifier(bool isBoss)
        {
            return CurrentDifficultyModifierLevel * levelManager.LevelDataManifest.protoDamageModPerLevel;
        }

        /// <summary>
        /// Additive skill-chance term: the modifier level times the manifest's per-level value.
        /// </summary>
        public float GlobalChanceAttackSkillModifier => CurrentDifficultyModifierLevel * levelManager.LevelDataManifest.protoChanceAttackSkillModPerLevel;

        /// <summary>
        /// Level used for per-level scaling: the manifest's override value when enabled, otherwise
        /// the current level.
        /// </summary>
        public int CurrentDifficultyModifierLevel
        {
            get
            {
                // this is for before stage A-1  ( levelManager.CurrentLevel == 0)
                if (levelManager.LevelDataManifest.overrideLevelModifier)
                {
                    return levelManager.LevelDataManifest.overrideLevelModififerValue;
                }
                return levelManager.CurrentLevel;
            }
        }

        /// <summary>
        /// Caps regular enemies' speed by the difficulty's per-level table; bosses, elites,
        /// disabled clamping, a null table and levels outside the table leave speed unchanged. With
        /// clamps 3, 3.5 and 4 at level 1, a speed of 5 becomes 3.5. The table is indexed by
        /// CurrentLevel, not the override level.
        /// </summary>
        public float DifficultyEnemySpeedClamp(float speed, bool isBoss, bool isElite)
        {
            // only applies to regular ground enemies
            if (isBoss || isElite) { return speed; }

            DifficultyModifierData difficulty = _gameStateProvider.CurrentDifficultyModifier;
            if (!difficulty.clampEnemieSpeed || difficulty.enemySpeedClampValue == null)
            {
                return speed;
            }

            float[] clamps = difficulty.enemySpeedClampValue.stream;
            if (levelManager.CurrentLevel >= 0 && levelManager.CurrentLevel < clamps.Length)
            {
                return math.min(speed, clamps[levelManager.CurrentLevel]);
            }

            return speed;
        }


        #region BOSS Related
        [SerializeField] private GameObject bossHealthBarPrefab;
        [HeaderAttribute("Setting Boss Spawn")]
        [SerializeField] private Transform canvasOverlayTransform;
        #endregion

        /// <summary>
        /// Marks the boss keep-alive, places a health bar as the first child of the overlay canvas
        /// at the boss's world position, and creates the boss controller under this object; its
        /// data, entity and slider are assigned before SetUp is called.
        /// </summary>
        private void HandleOnSpawnBoss(EnemyData bossData, Entity bossEntity)
        {
            if (entityManager.HasComponent<UnitMoveComponent>(bossEntity))
            {
                var move = entityManager.GetComponentData<UnitMoveComponent>(bossEntity);
                move.keepAlive = true;
                entityManager.SetComponentData(bossEntity, move);
            }

            var bossControllerPrefab = DataManager.Instance.AssetService.GetBossControllerPrefab(bossData.enemyID);
            var healthBarPrefab = Instantiate(bossHealthBarPrefab, canvasOverlayTransform);
            healthBarPrefab.transform.SetSiblingIndex(0);
            var spawnPos = entityManager.GetComponentData<Translation>(bossEntity).Value;
            healthBarPrefab.transform.position = spawnPos;
            Slider sliderControl = healthBarPrefab.GetComponentInChildren<Slider>();
            
            var controller = Instantiate(bossControllerPrefab, transform).GetComponent<BossControllerBase>();
            controller.BossData = bossData;
            controller.BossEntity = bossEntity;
            controller.SliderProgressBar = sliderControl;

            controller.SetUp();
        }

        #region  MarkedEnemy
        [Header("Marked Enemy Set Up")]
        private bool _canMarkedEnemy;
        /// <summary>
        /// Read on level load to decide whether a config is marked; changing it later does not
        /// affect waves already loaded.
        /// </summary>
        public bool CanMarkedEnemy
        {
            get => _canMarkedEnemy;
            set => _canMarkedEnemy = value;
        }

        private bool _hadMarkedElite;
        private bool _hadMarkedEnemy;
        
        /// <summary>
        /// True while the most recently marked entity still exists.
        /// </summary>
        public bool MarkedEnemy {
            get => _enemyMarked != Entity.Null && entityManager.Exists(_enemyMarked);
        }
        
        private Entity _enemyMarked;
        private float _enemyMarkedSpeedDefault;
        private float _enemyMarkedMaxHealthDefault;
        private PositionAvoidSpawnEnemy _elevatorPosition;
        private int _currentNumberMarkEnemy;
        
        /// <summary>
        /// Marks granted per level load when marking is enabled.
        /// </summary>
        private int NumberMarkEnemy = 1;
        /// <summary>
        /// Debug text with the marked enemy's type and entity index, or a null notice.
        /// </summary>
        public string DebugEnemyMarked {
            get {
                var text = "";
                if (MarkedEnemy)
                {
                    UnitMoveComponent enemyData = entityManager.GetComponentData<UnitMoveComponent>(_enemyMarked);
                    var monsterID = enemyData.enemyID.ToString();
                    text = $"Marked Enemy: {monsterID} {_enemyMarked.Index}";
                }
                else
                    text =  $"Marked Enemy Null";

                return text;
            }
        }
        
        #endregion
        
        
        #region <VFXEliteEnemy>
        
        [HeaderAttribute("VFX Elite Enemy")]
        [SerializeField] private bool useEliteVFX;
        [SerializeField] private GameObject vfxEliteEnemyPrefab;
        private Entity _vfxEliteEntityConvert;
        #endregion

        [System.Serializable]
        private struct PotionIncreaseMeleePowerData
        {
            public GameObject potionObj;
            public Entity potionEntity;
        }
    }
}
