/*
 * Serializable state records for enemy spawning: per-enemy timers and counters, each EnemyConfig
 * paired with that state, and a wave with its start time and list of such pairs. The file also
 * holds an Indicator, which keeps an entity along with the config, time, position and flags it was
 * built with.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public class EnemySpawnProcess
    {
        public float burstTimer;
        public float burstEnemyCounter;
        public int spawnedCount;
        public float timeCounterSpawnBySeconds;
        public float timeCounterSpawnByCurve;
    }

    [Serializable]
    public class SpawnEnemyEachWaveProcess
    {
        public EnemyConfig enemyConfig;
        public EnemySpawnProcess enemySpawnProcess;
    }

    [Serializable]
    public class SpawnWaveProcess
    {
        public WaveConfig waveConfig;
        public float timeStart;
        public List<SpawnEnemyEachWaveProcess> spawnEnemyProcess;
    }

    /// <summary>
    /// Not marked Serializable, unlike the process classes, so Unity's serializer does not store
    /// it.
    /// </summary>
    public class Indicator
    {
        public Unity.Entities.Entity indicatorEntity;
        public float time;
        public EnemyConfig config;
        public bool isBoss;
        public Vector3 position;
        public bool canMarkEnemy;
        public bool isSummonEntity;

        /// <summary>
        /// Arguments are copied into the fields of the same name; note that config comes before
        /// time in the parameter order.
        /// </summary>
        public Indicator(Unity.Entities.Entity indicatorEntity, EnemyConfig config, float time, Vector3 position, bool isBoss, bool canMarkEnemy, bool isSummonEntity)
        {
            this.indicatorEntity = indicatorEntity;
            this.config = config;
            this.time = time;
            this.position = position;
            this.isBoss = isBoss;
            this.canMarkEnemy = canMarkEnemy;
            this.isSummonEntity = isSummonEntity;
        }
    }
}
