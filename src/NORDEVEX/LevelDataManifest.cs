using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The floors of a run and the per-level enemy scaling.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/LevelDataManifest")]
    public class LevelDataManifest : ScriptableObject
    {
        [SerializeField] private List<LevelData> levelDatas = new List<LevelData>();

        /// <summary>
        /// Multiplier on an enemy's score for wave generation, one entry per level; the last entry
        /// serves the levels past the list.
        /// </summary>
        [SerializeField] private List<float> scaleFactors = new List<float>();

        /// <summary>
        /// Build each floor with the game master instead of taking the listed data as it is.
        /// </summary>
        public bool useGameMaster;

        /// <summary>
        /// The cap on chests present at once.
        /// </summary>
        public int maxNumberChestInScene;

        public float protoHealthModPerLevel;
        public float protoDamageModPerLevel;
        public float protoChanceAttackSkillModPerLevel;

        /// <summary>
        /// When set, overrideLevelModififerValue replaces the level index in all per-level stat
        /// scaling.
        /// </summary>
        public bool overrideLevelModifier;
        public int overrideLevelModififerValue;

        /// <summary>
        /// The data whose level is this one; past the last listed level, the last entry. Null for a
        /// negative level (the menu) or an empty list.
        /// </summary>
        public LevelData GetLevelData(int level)
        {
            if (level < 0 || levelDatas.Count == 0)
            {
                return null;
            }

            LevelData levelData = levelDatas.Find(x => x != null && x.level == level);
            if (levelData != null)
            {
                return levelData;
            }

            return levelDatas[Mathf.Min(level, levelDatas.Count - 1)];
        }

        /// <summary>
        /// The health and damage scaling that enemies get on this level; speed is not scaled per
        /// level.
        /// </summary>
        public EnemyStatMod GetStatMod(int level)
        {
            int modifierLevel = overrideLevelModifier ? overrideLevelModififerValue : level;
            return new EnemyStatMod
            {
                healthMod = modifierLevel * protoHealthModPerLevel,
                damageMod = modifierLevel * protoDamageModPerLevel,
                speedMod  = 0f
            };
        }

        /// <summary>
        /// 1 when no scale factors are listed.
        /// </summary>
        public float GetScaleFactor(int level)
        {
            if (scaleFactors.Count == 0)
            {
                return 1f;
            }

            return scaleFactors[Mathf.Clamp(level, 0, scaleFactors.Count - 1)];
        }
    }
}
