/*
 * Asset holding the level-10 boss's tuning: skill chances, distance ranges, waits after attacks,
 * charge settings and ranged patterns. SetBossLevel10Data and the attack actions read it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/BossData/BossLevel10Data")]
    public class BossLevel10Data : BossData_SO
    {
        [Header("Set Chance Attack Skill")]
        public float chanceAttackMelee;
        public float chanceAttackCharge;
        public float chanceAttackRanged;

        [Header("Set Range Attack Skill")]
        public float attackMeleeRangeMin;
        public float attackMeleeRangeMax;

        public float attackChargeRangeMin;
        public float attackChargeRangeMax;

        public float attackRangedRangeMin;
        public float attackRangedRangeMax;

        [Header("Set Time Wait After Attack")]
        public float timeAfterAttackMelee;
        public float timeAfterAttackCharge;
        public float timeAfterAttackRanged;

        [Header("Skill Attack Charge")]
        public float durationCharge;
        public float speedWhileCharge;
        public float angleRangeCanAttack;
        /// <summary>
        /// AttackCharge packs speed, angle range and hit distance into its ability parameter, and
        /// uses durationCharge as the ability duration.
        /// </summary>
        public float hitDistanceWhileCharge;

        [Header("Skill Attack Ranged")]
        public List<AttackRangedPattern> attackRangedPatterns;

        [Header("Test Skill")]
        public bool testBossAttackRangedRandomPattern;
    }
}
