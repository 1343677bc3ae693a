/*
 * Asset holding the final boss's sword-weapon skill tuning for one difficulty: damage scaling,
 * chances, ranges, timings, dash and the four attack setups.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/BossData/FinalBossData/FinalBossSkillConfig",
        fileName = "FinalBoss_SwordWeapon_SkillConfig_Difficult")]
    public class FinalBoss_SwordWeapon_SkillConfig : ScriptableObject
    {
        [Header("Set Skill Damage Scaling")]
        public SkillDamageScaling skillDamageScaling;
        
        [Header("Set Chance Attack Skill")]
        public ChanceAttackSkill chanceAttackSkill;

        [Header("Set Range Attack Skill")]
        public RangeAttackSkill rangeAttackSkill;

        [Header("Set Time Attack Skill")]
        public TimeAttackSkill timeAttackSkill;
        [Tooltip("Min Duration Of Each Skill")]
        public TimeAttackSkill timeAttackSkillDefault;
        
        [Header("Setup Dash")] 
        public DashData dashData;

        [Header("Setup Attack 1: Sword Thrust")]
        public FinalBossSwordAttack1Data attack1Data;
        
        [Header("Setup Attack 2: Sword Wave")]
        public FinalBossSwordAttack2Data attack2Data;
        
        [Header("Setup Attack 3: Gyrate Sword")]
        public FinalBossSwordAttack3Data attack3Data;
        
        [Header("Setup Attack 4: Charge Forward")]
        public FinalBossSwordAttack4Data attack4Data;

        /// <summary>
        /// Assigns the current timeAttackSkill to timeAttackSkillDefault.
        /// </summary>
        private void CopyTimeAttackToDefault()
        {
            timeAttackSkillDefault = timeAttackSkill;
        }
    }
}
