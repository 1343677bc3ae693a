using System;

namespace NORDEVEX
{
    /// <summary>
    /// One enemy type inside a wave: how many, how they are released over spawnDuration, where
    /// they appear, and the stat modifiers added on spawn (0 means unchanged). A class, so
    /// AutoSpawnManager's isMarked flag is written on the shared level data.
    /// </summary>
    [Serializable]
    public class EnemyConfig
    {
        public EnemyID enemyID;
        public int maxNumbers;
        public SpawnMode enemySpawnMode;
        public SpawnLocationMode locationSpawnMode;
        /// <summary>
        /// Seconds over which maxNumbers enemies are released.
        /// </summary>
        public float spawnDuration;
        public float burstInterval;
        public float burstIntervalJitter;

        public float damageModifier;
        public float speedModifier;
        public float healthModifier;
        public float attackChanceModifier;

        public bool isElite;
        public bool isMarked;

        public bool enableRateLimit;
        public RateLimitControl rateLimitControl;

        /// <summary>
        /// Enemies released per second, e.g. 10 over 4 s is 2.5. With no duration the whole
        /// count is due within the first second.
        /// </summary>
        public float MonsterPerSec => spawnDuration > 0f ? maxNumbers / spawnDuration : maxNumbers;

        public bool IsBurstMode => enemySpawnMode == SpawnMode.Burst;

        /// <summary>
        /// Pauses spawning while the alive count (all enemies, or this type only) is at or above
        /// stopSpawnThreshold.
        /// </summary>
        [Serializable]
        public class RateLimitControl
        {
            public RateLimitType rateLimitType;
            public float stopSpawnThreshold;
        }
    }
}
