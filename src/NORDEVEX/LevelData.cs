using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// One floor: its number, time limit, chest schedule, map layout, reward multipliers and enemy
    /// waves.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/LevelData")]
    public class LevelData : ScriptableObject
    {
        public int level;
        /// <summary>
        /// Seconds the floor lasts; zero or less means no time limit.
        /// </summary>
        public float levelDuration;
        public ChestConfig chestData;
        public MapConfig mapData;
        public float goldDropChanceMultiplier = 1f;
        public float expMultiplier = 1f;
        public List<WaveConfig> waves = new List<WaveConfig>();

        /// <summary>
        /// Each enemy ID of the floor's waves once, in order of first appearance.
        /// </summary>
        public List<EnemyID> GetAllEnemyIDsCurrentLevel()
        {
            List<EnemyID> enemyIDs = new List<EnemyID>();
            foreach (WaveConfig wave in waves)
            {
                foreach (EnemyConfig enemyConfig in wave.enemyConfigs)
                {
                    if (!enemyIDs.Contains(enemyConfig.enemyID))
                    {
                        enemyIDs.Add(enemyConfig.enemyID);
                    }
                }
            }

            return enemyIDs;
        }

        /// <summary>
        /// The enemies of all waves together.
        /// </summary>
        public int TotalEnemy()
        {
            int total = 0;
            foreach (WaveConfig wave in waves)
            {
                foreach (EnemyConfig enemyConfig in wave.enemyConfigs)
                {
                    total += enemyConfig.maxNumbers;
                }
            }

            return total;
        }
    }
}
