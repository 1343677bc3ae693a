/*
 * Builds a LevelData for each level by cloning the manifest entry for that level. It fills in room
 * size, theme, drop and experience multipliers and, optionally, enemy waves. Initialize runs from
 * Awake, resolves the wave modifier and game state services from the shared container, and sets up
 * the ThematicController, which is themed again on every run start. GenerateLevelData takes its
 * score profile and staple waves from the current difficulty, scales the level score by the enemy
 * amount modifiers and passes it to EnemyWaveGenerator. Every clone it returns is kept in a list
 * and destroyed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using VContainer;

namespace NORDEVEX
{
    [AutoContainerRegister]
    public class AutoGameMaster : MonoBehaviour, IGameMaster
    {
        [SerializeField] private LevelDataManifest              levelDataManifest;
        [SerializeField] private GameMasterConfiguration        gameMasterConfiguration;
        [SerializeField] private WaveGenerationProfile          waveProfile;
        [SerializeField] private LevelScores                    scoreProfile;

        /// <summary>
        /// When false, GenerateLevelData leaves waves and levelDuration as they were on the cloned
        /// asset.
        /// </summary>
        [SerializeField] private bool                           generateWaves = true;
        
        [Header("Debug")]
        [SerializeField] private bool                           testSpawnElite;
        [SerializeField] private int                            numberElite;

        
        /// <summary>
        /// Wrapper stored for each generated level so its clone can be found and destroyed later.
        /// </summary>
        public class LevelGenInfo
        {
            public LevelData levelData;
        }
        
        /// <summary>
        /// Every LevelData clone returned by GenerateLevelData is added here and destroyed in
        /// OnDestroy, so the returned objects do not outlive this component.
        /// </summary>
        private List<LevelGenInfo> _generatedData = new List<LevelGenInfo>();
        
        #region Properties
        private IWaveGenenerationModifier _waveGenenerationModifier;
        private IGameStateProvider _gameStateProvider;

        private ThematicController _thematicController;

        private bool _initialized = false;

        #endregion
        
        #region MonoBehaviour

        /// <summary>
        /// Seeded once in Initialize.
        /// </summary>
        private URandom   _rand;
        
        /// <summary>
        /// The _initialized guard means setup runs once, whether Initialize is first called by
        /// another object or by Awake. Both services must be registered in
        /// CoreLifetimeScope.SharedContainer, and a ThematicController must be on the same
        /// GameObject, or the calls below fail.
        /// </summary>
        public void Initialize()
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;          
            _rand = URandom.CreateSeeded();
            
            _waveGenenerationModifier = CoreLifetimeScope.SharedContainer.Resolve<IWaveGenenerationModifier>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();

            
            _thematicController = GetComponent<ThematicController>();
            _thematicController.Initialialize();
            _thematicController.InitThematic();

            // Removed again in OnDestroy; each run start re-runs InitThematic, so maps generated
            // afterwards are themed from a fresh InitThematic.
            _gameStateProvider.OnRunStart += HandleOnRunStart;

        }

        private void HandleOnRunStart()
        {
            _thematicController.InitThematic();
        }

        private void Awake()
        {
            Initialize();
        }

        /// <summary>
        /// Reads the manifest entry for the level, edits a clone of it and records the clone in
        /// _generatedData; genericLevelData itself is only logged.
        /// </summary>
        public LevelData GenerateLevelData(int level)
        {
            LevelData genericLevelData = levelDataManifest.GetLevelData(level);
            
            // Instantiate makes a runtime copy, so the assignments below do not alter the
            // manifest's asset.
            LevelData levelData = Instantiate(genericLevelData);

            int roomBaseSize = gameMasterConfiguration.GetRoomBaseSize(level);
            
            List<Vector2Int> validRoomDimensions = gameMasterConfiguration.GetAllValidRoomDimensions(roomBaseSize, level);
            
            DifficultyModifierData difficulty = _gameStateProvider.CurrentDifficultyModifier;
            // A score profile set on the current difficulty overrides the serialized scoreProfile.
            LevelScores scoreProfileRef = difficulty.scoreProfile != null ? difficulty.scoreProfile : scoreProfile;
            
            // Fallback for when the configuration returns no valid dimensions; otherwise one entry
            // is picked at random from the list.
            Vector2Int roomDimension = new Vector2Int(4, 4);
            if (validRoomDimensions.Count > 0)
            {
                roomDimension = validRoomDimensions.Pick();
            }

            // Dimensions are scaled by 4: a picked (3, 5) gives a 12 x 20 room, and the fallback
            // (4, 4) gives 16 x 16.
            int roomX = roomDimension.x * 4;
            int roomZ = roomDimension.y * 4;

            LevelScores.Score score = scoreProfileRef.GetLevelScore(level);
                
            // Staple waves and filler waves for this level are merged into one list. With no
            // template on the difficulty, both lists stay empty and the generator gets an empty
            // list.
            List<StapleWave> stapleWaves = difficulty.stapleWaveTemplate != null ? difficulty.stapleWaveTemplate.waves.FindAll(x=>x.level ==level) : new List<StapleWave>();
            List<StapleWave> stapleFillerWaves = difficulty.stapleWaveTemplate != null ? difficulty.stapleWaveTemplate.fillerWaves.FindAll(x=>x.level ==level) : new List<StapleWave>();
            stapleWaves.AddRange(stapleFillerWaves);

            Debug.Log($"Generate Level Data {genericLevelData} -> {roomX}x{roomZ}, scoreProfile: {scoreProfileRef}" +
                      $" dropChanceMod {score.dropChanceMultiplier}" +
                      $"stapleWave:{stapleWaves.Count}");
                      
            MapConfig clone = levelData.mapData;
            clone.roomSize = new Vector2Int(roomX, roomZ);
            // Offsetting by half the size centres the room on the origin, so a 12 x 20 room gets
            // an offset of (-6, 0, -10).
            clone.offsetPosition = new Vector3(-roomX / 2f, 0f, -roomZ / 2f);
            // The theme is applied by ref to the local copy, which is then assigned back to
            // mapData.
            _thematicController.ApplyTheme(ref clone);
            levelData.mapData = clone;

            levelData.goldDropChanceMultiplier = score.dropChanceMultiplier; 

            levelData.expMultiplier = difficulty.GetExpMod(level);
                
            if(generateWaves)
            {
                EnemyWaveGenerator waveGenerator =
                    new EnemyWaveGenerator(waveProfile, URandom.GenSeed(), difficulty, difficulty.stapleWaveTemplate);
                
                // Looks up the level score again, to serve as the wave budget.
                LevelScores.Score score2 = scoreProfileRef.GetLevelScore(level);
                float enemyAmountModifierGPM = _gameStateProvider.CurrentDifficultyModifier.enemyAmountModifier;
                    
                // Each modifier multiplies the score only when it is positive; zero or negative
                // values leave it unchanged. A score of 100 with 0.2 here and 0.5 below becomes
                // 100 × 1.2 × 1.5 = 180.
                if (enemyAmountModifierGPM > 0f)
                {
                    score2.score *= (1 + enemyAmountModifierGPM);
                }
                
                float enemyAmountModifier = _waveGenenerationModifier.EnemyAmountModifier;

                if (enemyAmountModifier > 0f)
                {
                    score2.score *= (1 + enemyAmountModifier);
                }

                float levelDuration = scoreProfileRef.GetLevelDuration(level);
                // The elite count combines the modifier's bonus with the template's elite entry
                // for this level.
                levelData.waves = waveGenerator.GenerateWaves(score2, level, levelDuration, GetEliteCount(level, difficulty.stapleWaveTemplate), stapleWaves);
                levelData.levelDuration = levelDuration;
            } 

                     
            _generatedData.Add(new LevelGenInfo() {levelData = levelData});
            
            return levelData;
        }
        
        /// <summary>
        /// Unsubscribes from run start and destroys every LevelData clone listed in _generatedData.
        /// </summary>
        private void OnDestroy()
        {
            if (_gameStateProvider != null)
            {
                _gameStateProvider.OnRunStart -= HandleOnRunStart;
            }

            foreach (LevelGenInfo levelGenInfo in _generatedData)
            {
                Destroy(levelGenInfo.levelData);
            }
            _generatedData.Clear();
        }

        /// <summary>
        /// Adds EliteCountBonus to the eliteCount of the first elite wave whose level matches; a
        /// null template or no match adds nothing. A bonus of 1 plus a level-5 entry of 2 gives 3
        /// for level 5.
        /// </summary>
        public int GetEliteCount(int level, StapleWaveTemplate stapleWaveTemplate)
        {
            int count = 0;
            
            count += _waveGenenerationModifier.EliteCountBonus;

            if (stapleWaveTemplate != null)
            {
                int eliteWaveIndex = stapleWaveTemplate.eliteWaves.FindIndex(x => x.level == level);
                            
                if (eliteWaveIndex != -1)
                {
                    count += stapleWaveTemplate.eliteWaves[eliteWaveIndex].eliteCount;
                }
            }

            return count;
        }

        /// <summary>
        /// Debug helper: builds one Score with the given target and a speedMod of 0, and generates
        /// waves with an empty staple list and only the modifier's elite bonus. It then logs each
        /// wave as JSON.
        /// </summary>
        private void GenerateWave(float targetScore, int targetLevel, float duration, DifficultyModifierData difficultyModifierData, StapleWaveTemplate stapleWaveTemplate)
        {
            EnemyWaveGenerator waveGenerator = new EnemyWaveGenerator(waveProfile, URandom.GenSeed(), difficultyModifierData, stapleWaveTemplate);
            List<LevelScores.Score> scores = new List<LevelScores.Score>()
            {
                new LevelScores.Score()
                {
                    level = targetLevel,
                    score = targetScore,
                    speedMod = 0f
                }
            };
            
            List<WaveConfig> generateResults = waveGenerator.GenerateWaves(scores[0], targetLevel, duration, GetEliteCount(targetLevel, null), new List<StapleWave>());

            Debug.Log("Generated Results: ----------------");
            foreach (WaveConfig genResult in generateResults)
            {
                Debug.Log("Wave = " + JsonUtility.ToJson(genResult));
            }
        }
        
        /// <summary>
        /// Debug helper: applies the difficulty through DataManager and generates levels 0 to 19.
        /// It totals maxNumbers over all enemies and per metaTier, destroys the generated levels
        /// and logs the counts.
        /// </summary>
        private void SimulateWaveData(DifficultyModifierData difficultyModifierData)
        {
            EnemyManifest enemyManifest = Resources.Load<EnemyManifest>("Manifests/EnemyDataManifest");
            
            DataManager.Instance.UpdateDifficultyModifier(difficultyModifierData, false);
            
            List<LevelData> levelDatas = new List<LevelData>();
            
            for (int i = 0; i < 20; i++)
            {
                LevelData levelData = GenerateLevelData(i);
                levelDatas.Add(levelData);
            }

            int enemyTotalCount = 0;
            // Has five slots, so every enemy's metaTier must be 0 to 4, or the indexing below
            // throws.
            int[] tierCount = new int[5];
            
            foreach (LevelData levelData in levelDatas)
            {
                foreach (WaveConfig waveConfig in levelData.waves)
                {
                    foreach (EnemyConfig enemyConfig in waveConfig.enemyConfigs)
                    {
                        enemyTotalCount += enemyConfig.maxNumbers;

                        EnemyData data = enemyManifest.GetData(enemyConfig.enemyID);

                        tierCount[data.metaTier] += enemyConfig.maxNumbers;
                    }
                }
            }
            
            levelDatas.ForEach(Destroy);
            
            Debug.Log($"TotalCount = {enemyTotalCount}");

            for (int i = 0; i <5; i++)
            {
                Debug.Log($"Tier {i} count = {tierCount[i]}");
            }
        }
        #endregion
    }
}
