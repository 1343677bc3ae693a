/*
 * Holds the data that wave generation reads: enemy and level manifests, templates, tier ranges,
 * boss, elite and scripted enemy lists, and per-difficulty enemy filters. GetEnemiesByDifficulty
 * applies the first filter whose difficulty matches. It returns the whole manifest when no filter
 * matches or the mode is All.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/WaveGenerationProfile")]
    public class WaveGenerationProfile : ScriptableObject
    {
        public EnemyManifest enemyManifest;
        public LevelDataManifest levelDataManifest;
        public List<WaveTemplate> waveTemplates;
        /// <summary>
        /// Inclusive floor range per tier; a tier with no entry is never valid for a level during
        /// wave generation.
        /// </summary>
        public List<TierSelector> tierSelectors;
        public float prespawnEnemyChance;
        public EnemyID fallbackEnemyID;
        public List<EnemyID> miniBossIDs;
        public List<EnemyID> finalBossIDs;
        public List<EnemyID> eliteIDs;
        public DefaultEliteModifier defaultEliteModifier;
        public List<EnemyID> scriptedIDs;
        public List<EnemyDifficultySelector> enemyByDifficulties;
        /// <summary>
        /// x is the low and y the high bound for burst intervals; both default to 1.
        /// </summary>
        public Vector2 burstIntervalRange = Vector2.one;

        public IEnumerable<EnemyData> GetEnemiesByDifficulty(DifficultyID difficultyID)
        {
            // The first selector for the difficulty wins, and later duplicates are ignored.
            EnemyDifficultySelector selector = enemyByDifficulties.Find(x => x.difficulty == difficultyID);
            if (selector == null)
            {
                return enemyManifest.list;
            }
            switch (selector.selectorMode)
            {
                case SelectorMode.All:
                    return enemyManifest.list;
                case SelectorMode.Only:
                    // Only and EverythingExcepts return lazy LINQ filters, which are evaluated
                    // when the caller enumerates them and read the selector's list at that time.
                    return enemyManifest.list.Where(x => selector.enemies.Contains(x.enemyID));
                case SelectorMode.EverythingExcepts:
                    return enemyManifest.list.Where(x => !selector.enemies.Contains(x.enemyID));
                default:
                    break;
            }
            return enemyManifest.list;
        }
        private List<EnemyData> InspectEnemies(DifficultyID difficultyID)
        {
            return GetEnemiesByDifficulty(difficultyID).ToList();
        }

        public enum SelectorMode
        {
            All,
            EverythingExcepts,
            Only
        }
        [System.Serializable]
        public class TierSelector
        {
            public int tier;
            public int floorMin;
            public int floorMax;
        }

        [System.Serializable]
        public class EnemyDifficultySelector
        {
            public DifficultyID difficulty;
            public SelectorMode selectorMode;
            public List<EnemyID> enemies;
        }
    }
}
