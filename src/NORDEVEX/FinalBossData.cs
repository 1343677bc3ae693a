/*
 * Asset for the final boss. It holds an attack set, an audio bundle, per-difficulty skill configs
 * and Phase 2 setup, and it can pick the skill config for a given difficulty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/BossData/FinalBossData")]
    public class FinalBossData : BossData_SO
    {
        [Header("Attack Set")]
        public AttackSetData attackSetData;
        [Header("Audio Bundle")]
        public FinalBossSwordAudioBundle audioBundle;

        [Header("Skill Config By Difficult")]
        public List<SkillConfigByDifficult> skillConfig;
        
        [HideInInspector] public bool usePhase2;
        [Header("Phase 2")] 
        public Phase2Data phase2Setup;
        
        /// <summary>
        /// Returns the first entry that matches the difficulty and has a non-null config. Otherwise
        /// it falls back to the last entry's config, which may be null. An empty list gives null.
        /// </summary>
        public FinalBoss_SwordWeapon_SkillConfig GetSkillConfigByDifficult(DifficultyID difficultyID)
        {
            if (skillConfig.Count > 0)
            {
                var setupByDifficult = skillConfig.FindIndex(config => 
                    config.difficultyID == difficultyID && config.configData != null);
                if (setupByDifficult != -1)
                {
                    return skillConfig[setupByDifficult].configData;
                }
                else
                {
                    var defaultConfig = skillConfig[^1];
                    return defaultConfig.configData;
                }
            }
            
            return null;
        }
    }
}
