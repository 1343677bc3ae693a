/*
 * Defines a template entry that sets one wave's spawn mode, location mode, enemy meta type, start
 * time and share of the power budget. A template asset groups these entries for an inclusive level
 * range. UpdateBucketValue rescales the shares so they sum to 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public class WaveConstruct
    {
        public bool randomSpawnMode;
        public SpawnMode spawnMode;

        public bool randomSpawnLocationMode;
        public SpawnLocationMode spawnLocationMode;

        public bool randomEnemyMetaType;
        public EnemyMetaType enemyMetaType;

        /// <summary>
        /// Fraction of the level duration, clamped to 0 to 1, used only when autoStartTime is
        /// false.
        /// </summary>
        public float normalizedStartTime;
        public bool autoStartTime = true;
        /// <summary>
        /// Fraction of the power left after scripted and power-mode staple waves.
        /// </summary>
        public float bucketValue;
    }

    [CreateAssetMenu(menuName = "Database/WaveTemplate")]
    public class WaveTemplate : ScriptableObject
    {
        public List<WaveConstruct> waveConstructs;
        public Vector2Int levelSelector;


        /// <summary>
        /// Divides each bucket by the total, so 2, 1, 1 becomes 0.5, 0.25, 0.25. If all are zero,
        /// each gets an equal share, so 4 entries get 0.25. An empty list is left untouched.
        /// </summary>
        public void UpdateBucketValue()
        {
            if (waveConstructs.Count == 0)
            {
                return;
            }
            var totalBucket = waveConstructs.ConvertAll(x => x.bucketValue).Sum();
            if (totalBucket == 0)
            {
                waveConstructs.ForEach(x =>
                {
                    x.bucketValue = 1.0f / waveConstructs.Count;
                });
            }
            else
            {
                waveConstructs.ForEach(x =>
                {
                    x.bucketValue /= totalBucket;
                });
            }
        }
    }
}
