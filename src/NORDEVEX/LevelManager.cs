/*
 * Runs one level's lifecycle. LoadLevel picks the level data, rolls how many chests to spawn and
 * when, builds the map and the play-area rectangle, and raises eventLoadLevel; StartLevel starts
 * the elevator and the clock; ClearLevel tears everything down. While a level is started and the
 * game state is LevelInGame, Update advances elapsed time, raises eventEndLevel once a time limit
 * passes, and spawns chests as elapsed time crosses the rolled progress thresholds. Leaving the
 * LevelPlay master state clears the level and resets the level index to -1. It also provides the
 * play-area rectangle and position clamping to other systems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using NORDEVEX.FSM;
using Unity.Entities;
using UnityEngine.SceneManagement;
using VContainer;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
    public class LevelManager : MonoBehaviour, ILevelSpawner, ILevelLayoutProvider
    {
        public static LevelManager Instance;
        LevelDataManifest levelDataManifest;
        public LevelDataManifest LevelDataManifest => levelDataManifest;

        private IMapGenerator mapGenerator;
        private IChestSpawner _chestSpawner;
        private IBreakablePropManager _breakablePropManager;
        private IGameMaster _gameMaster;
        private IStageController _elevatorController;
        private ISpawnPropManager _spawnPropManager;
        private MasterGameStateMachine _masterStateMachine;
        private ICharacterStatProvider _characterStatProvider;
        private ICharacterActor _characterActor;
        #region PrototypeData

        /// <summary>
        /// Play area, with the x/z of the min corner in x,y and the width/depth in z,w; set by
        /// LoadMap or SetLevelLayoutRect.
        /// </summary>
        private float4 _protoMapLayout;
        private float elapsedTime;

        #endregion
        public float4 MapLayout => _protoMapLayout;
        public float ElapsedTime
        {
            get => elapsedTime;
            set => elapsedTime = value;
        }
        private bool startedLevel = false;
        private Transform mapTransform;
        public event Action eventStartLevel;
        public event Action eventLoadLevel;
        public event Action eventEndLevel;
        public event Action eventClearLevel;
        URandom _uRandom;
        /// <summary>
        /// Chests to spawn over the level's spawn window; currentNumberChest counts those actually
        /// spawned.
        /// </summary>
        int numberChest;
        int currentNumberChest;
        LevelData _currentLevelData;

        /// <summary>
        /// Progress thresholds in the 0–1 range, sorted descending; each threshold crossed is
        /// consumed and may spawn a chest.
        /// </summary>
        List<float> _spawnProgress = new List<float>();
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            // TAGameManager.Instance must already exist when this Awake runs.
            levelDataManifest = TAGameManager.Instance.LevelDataManifest;
            mapTransform = new GameObject("Map Transform").transform;
            mapTransform.SetParent(transform);
            mapGenerator = CoreLifetimeScope.SharedContainer.Resolve<IMapGenerator>();
            _chestSpawner = CoreLifetimeScope.SharedContainer.Resolve<IChestSpawner>();
            _breakablePropManager = CoreLifetimeScope.SharedContainer.Resolve<IBreakablePropManager>();
            _gameMaster = CoreLifetimeScope.SharedContainer.Resolve<IGameMaster>();
            _elevatorController = CoreLifetimeScope.SharedContainer.Resolve<IStageController>();
            _spawnPropManager = CoreLifetimeScope.SharedContainer.Resolve<ISpawnPropManager>();
            _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            currentLevel = -1;
            _gameMaster.Initialize();
            _masterStateMachine = CoreLifetimeScope.SharedContainer.Resolve<MasterGameStateMachine>();
            _masterStateMachine.OnStateChange += HandleMasterStateChange;
        }
        /// <summary>
        /// Only a transition out of LevelPlay clears the level; changes between any other states do
        /// nothing.
        /// </summary>
        void HandleMasterStateChange(MasterGameState state)
        {
            if (_masterStateMachine.PreviousState == MasterGameState.LevelPlay &&
                state != MasterGameState.LevelPlay)
            {
                ClearLevel();
                currentLevel = -1;

            }
        }
        private void Update()
        {
            if (!startedLevel) return;

            if (GameStateMachine.Instance.IsState(StateID.LevelInGame))
            {
                //Get the reviving time (from the character provider) and consider it a "freeze time" (so we could buy a selection on breakout board without being killed).
                elapsedTime += _characterActor.IsReviving ? 0 : Time.deltaTime;
                // While the elevator is not ready, the clock is held at zero, so the time limit
                // and the chest window count from when it becomes ready.
                if (_elevatorController.IsReady == false)
                {
                    elapsedTime = 0;
                }
                var xLevelData = CurrentLevelData;
                // With a positive duration, eventEndLevel is raised on each frame while elapsed
                // time stays at or past it, since nothing here clears startedLevel; a duration of
                // zero or less means no time limit.
                if (xLevelData.levelDuration > 0 && elapsedTime >= xLevelData.levelDuration)
                {
                    eventEndLevel?.Invoke();
                }
                CheckSpawnChest();
            }
        }
        /// <summary>
        /// The scene cap is the manifest maximum plus the unrounded barrel bonus. Inside the spawn
        /// window, progress is the fraction of the window elapsed. Example: start 10, duration 20
        /// and elapsed 15 give 0.25, which consumes a 0.1 threshold but not 0.4. A consumed
        /// threshold spawns one chest in the main room unless the scene already holds the cap; in
        /// that case that chest is skipped for good.
        /// </summary>
        void CheckSpawnChest()
        {
            var xChestConfig = CurrentLevelData.chestData;
            float totalNumberChestInScene = LevelDataManifest.maxNumberChestInScene + _characterStatProvider.BarrelBonus;
            if (elapsedTime > xChestConfig.timeStartSpawnChest && elapsedTime < (xChestConfig.timeStartSpawnChest + xChestConfig.durationSpawnChest) && currentNumberChest < numberChest)
            {
                float currentPercentProgress = (elapsedTime - xChestConfig.timeStartSpawnChest) / xChestConfig.durationSpawnChest;
                // Because the list is sorted descending, walking from the end visits the smallest
                // thresholds first.
                for (int i = _spawnProgress.Count - 1; i >= 0; i--)
                {
                    float valuemax = _spawnProgress[i];
                    if (currentPercentProgress > valuemax)
                    {
                        _spawnProgress.Remove(_spawnProgress[i]);
                        if (_chestSpawner.CurrentNumberChest >= totalNumberChestInScene)
                        {
                            continue;
                        }
                        _chestSpawner.SpawnChestInMainRoom(1, MapLayout);
                        currentNumberChest++;
                    }
                }
            }
        }
        /// <summary>
        /// Samples the chest curve at 0.00, 0.01 … 0.99, starting from currentProgress percent, and
        /// adds each positive sample to a chance table with its curve value and point. It then
        /// draws number points using the seeded random. If no sample is positive, the list is empty
        /// and no timed chests spawn. Results are sorted largest first for CheckSpawnChest.
        /// </summary>
        List<float> CreateDataSpawnChest(URandom uRandom, int number, int currentProgress = 0)
        {
            var curve = CurrentLevelData.chestData.animationCurve;
            var chancefTable = new ChancefTable<float>();
            List<float> result = new List<float>();
            for (int i = currentProgress; i < 100; i++)
            {
                float point = i / 100f;
                float value = curve.Evaluate(point);
                if (value > 0)
                {
                    chancefTable.AddRange(value, point);

                }
            }
            if (chancefTable.CanRoll)
            {
                for (int i = 0; i < number; i++)
                {
                    var item = chancefTable.RollWithinMaxRange(uRandom);
                    result.Add(item);
                }
                result.Sort((float a, float b) => { return b.CompareTo(a); });
            }
            return result;
        }
        /// <summary>
        /// Spawns a chest at a random spot within 5 units of the hero without touching the chest
        /// counters or the cap.
        /// </summary>
        public void SpawnChestTest(Vector3 heroPosition)
        {
            var positionSpawn = RGUtility.RandomPositionNearby(heroPosition, 5);
            _chestSpawner.SpawnChest(positionSpawn, Quaternion.identity);
        }

        #region IStageSpawner

        /// <summary>
        /// Both read CurrentLevelData, so they fall back to the manifest when no level data has
        /// been loaded.
        /// </summary>
        public bool IsTimeLimitLevel => CurrentLevelData != null && CurrentLevelData.levelDuration > 0;
        public float GetTimeLimit => CurrentLevelData == null ? 0 : CurrentLevelData.levelDuration;
        public bool IsLevelStarted => startedLevel;
        /// <summary>
        /// Level data is chosen first because the chest rolls and LoadMap read it; eventLoadLevel
        /// fires last, once the map exists.
        /// </summary>
        public void LoadLevel(int level)
        {
            currentLevel = level;
            elapsedTime = 0;
            if (levelDataManifest.useGameMaster)
            {
                _currentLevelData = _gameMaster.GenerateLevelData(currentLevel);
            }
            else
            {
                _currentLevelData = levelDataManifest.GetLevelData(currentLevel);
            }
            // The integer Random.Range excludes the upper bound, so (2, 5) yields 2 to 4; the
            // rounded barrel bonus is added afterwards.
            numberChest = UnityEngine.Random.Range(_currentLevelData.chestData.numbersChest.x,
                _currentLevelData.chestData.numbersChest.y);
            currentNumberChest = 0;
            // A freshly seeded generator for each level drives the chest timing rolls.
            _uRandom = URandom.CreateSeeded();
            int barrelBonus = Mathf.RoundToInt(_characterStatProvider.BarrelBonus);
            numberChest += barrelBonus;
            _spawnProgress = CreateDataSpawnChest(_uRandom, numberChest, 0);
            LoadMap();
            eventLoadLevel?.Invoke();
        }

        /// <summary>
        /// startedLevel is set first so Update begins counting, but the clock stays at zero until
        /// the elevator reports ready.
        /// </summary>
        public void StartLevel()
        {
            startedLevel = true;
            StartElevator();
            eventStartLevel?.Invoke();
        }
        /// <summary>
        /// Resets the clock and chest counters and tears down props, map, chests and breakables
        /// before raising eventClearLevel; currentLevel is left unchanged here.
        /// </summary>
        public void ClearLevel()
        {
            elapsedTime = 0;
            startedLevel = false;
            _spawnPropManager.ClearProp();
            mapGenerator.ClearMap(mapTransform);
            _chestSpawner.HandleOnClearMap();
            _breakablePropManager.HandleOnClearMap();
            numberChest = 0;
            currentNumberChest = 0;
            eventClearLevel?.Invoke();
        }

        private int currentLevel = -1;//starts at Menu
        public int CurrentLevel
        {
            get { return currentLevel; }
            set { currentLevel = value; }
        }

        /// <summary>
        /// Falls back to the manifest entry for currentLevel when no level data has been loaded,
        /// for example before the first LoadLevel.
        /// </summary>
        public LevelData CurrentLevelData
        {
            get
            {
                if (!_currentLevelData)
                { return levelDataManifest.GetLevelData(currentLevel); }
                else
                    return _currentLevelData;
            }
        }

        /// <summary>
        /// Builds a new dictionary on every read from the loaded level's enemy ids; unlike
        /// CurrentLevelData, it reads _currentLevelData directly with no manifest fallback.
        /// </summary>
        public Dictionary<EnemyID, EnemyData> CurrentEnemiesDataDict
        {
            get
            {
                var levelEnemies = _currentLevelData.GetAllEnemyIDsCurrentLevel();
                var allEnemyEntityConfigs = TAGameManager.Instance.enemiesDataDict;
                var returnValue = new Dictionary<EnemyID, EnemyData>();
                foreach (var enemyId in levelEnemies)
                {
                    returnValue[enemyId] = allEnemyEntityConfigs[enemyId];
                }
                return returnValue;
            }
        }

        public Dictionary<EnemyID, Entity> CurrentEnemiesEntityDict
        {
            get
            {
                var levelEnemies = _currentLevelData.GetAllEnemyIDsCurrentLevel();
                var allEnemyEntityConfigs = TAGameManager.Instance.enemiesEntityDict;
                var returnValue = new Dictionary<EnemyID, Entity>();
                foreach (var enemyId in levelEnemies)
                {
                    returnValue[enemyId] = allEnemyEntityConfigs[enemyId];
                }
                return returnValue;
            }
        }
        public int TotalEnemyInLevel => _currentLevelData.TotalEnemy();
        #endregion

        public void SpawnChest(Vector3 position)
        {
            _chestSpawner.SpawnChest(position, Quaternion.identity);
        }
        #region ILevelLayoutProvider

        public float4 GetLevelLayoutRect()
        {
            return _protoMapLayout;
        }

        public void SetLevelLayoutRect(float4 rect)
        {
            _protoMapLayout = rect;
        }

        /// <summary>
        /// Bounds are inclusive on x and z, and y is ignored. With the rect (0, 0, 10, 20), (10, y,
        /// 20) is inside and (10.1, y, 0) is not.
        /// </summary>
        public bool IsWithinLevelLayout(float3 position)
        {
            var xProto = _protoMapLayout;
            return position.x >= xProto.x && position.z >= xProto.y
                                          && position.x <= xProto.x + xProto.z
                                          && position.z <= xProto.y + xProto.w;
        }

        /// <summary>
        /// Clamps only x and z into the rect; y passes through unchanged.
        /// </summary>
        public float3 ClampPosition(float3 position)
        {
            var xProto = _protoMapLayout;
            position.x = math.clamp(position.x, xProto.x, xProto.x + xProto.z);
            position.z = math.clamp(position.z, xProto.y, xProto.y + xProto.w);
            return position;
        }



        #endregion

        #region Other (Gameplay code)

        /// <summary>
        /// The play area is the room inset by the hero jitter clamp on each side. Example: offset
        /// (5, 0, 5), room size (40, 30) and jitter (2, 3) give x 7, y 8, width 36 and depth 24.
        /// Props are spread using this rect together with the full room size.
        /// </summary>
        void LoadMap()
        {
            var levelData = CurrentLevelData;
            _protoMapLayout.x = levelData.mapData.offsetPosition.x + levelData.mapData.jitterClampHeroPos.x;
            _protoMapLayout.y = levelData.mapData.offsetPosition.z + levelData.mapData.jitterClampHeroPos.y;
            _protoMapLayout.z = levelData.mapData.roomSize.x - (levelData.mapData.jitterClampHeroPos.x * 2);
            _protoMapLayout.w = levelData.mapData.roomSize.y - (levelData.mapData.jitterClampHeroPos.y * 2);
            mapGenerator.GenerateMap(levelData, mapTransform);
            _spawnPropManager.SpawnPropRandomInMap(_protoMapLayout,
                new Vector2(_currentLevelData.mapData.roomSize.x, _currentLevelData.mapData.roomSize.y));
        }

        void StartElevator()
        {
            _elevatorController.SetMove();
        }


        #endregion
        /// <summary>
        /// Draws the play area in the editor as a green box centered on the rect, 4 units tall at y
        /// 0, once both width and depth are positive.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (_protoMapLayout.z > 0 && _protoMapLayout.w > 0)
            {
                Gizmos.color = Color.green;
                var xPos = _protoMapLayout.xy + _protoMapLayout.zw * 0.5f;
                Gizmos.DrawWireCube(new Vector3(xPos.x, 0, xPos.y),
                    new Vector3(_protoMapLayout.z, 4, _protoMapLayout.w));
            }

        }
    }
}
