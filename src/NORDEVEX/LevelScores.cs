using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The enemy power budget and modifiers of each level, for wave generation.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/LevelScores")]
    public class LevelScores : ScriptableObject
    {
        /// <summary>
        /// One level's targets. A struct, so a fetched score can be scaled without touching the
        /// asset.
        /// </summary>
        [Serializable]
        public struct Score
        {
            public int level;
            /// <summary>
            /// Enemy power per second of the level.
            /// </summary>
            public float score;
            public float speedMod;
            public float healthMod;
            public float dropChanceMultiplier;
            /// <summary>
            /// Seconds the level lasts.
            /// </summary>
            public float duration;
        }

        [SerializeField] private List<Score> scores = new List<Score>();

        /// <summary>
        /// The entry of the highest listed level not above this one, so a level between two
        /// entries uses the lower; the first entry for a level below them all.
        /// </summary>
        public Score GetLevelScore(int level)
        {
            int best = -1;
            for (int i = 0; i < scores.Count; i++)
            {
                if (scores[i].level <= level && (best == -1 || scores[i].level > scores[best].level))
                {
                    best = i;
                }
            }

            return scores[best != -1 ? best : 0];
        }

        public float GetLevelDuration(int level)
        {
            return GetLevelScore(level).duration;
        }
    }
}
