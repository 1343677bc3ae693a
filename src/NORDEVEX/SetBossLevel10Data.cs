/*
 * Behaviour-tree condition that copies the level-10 boss's tuning into blackboard parameters once
 * at init, so other tasks can read chances, ranges and waits from the blackboard. Its check always
 * passes. The agent must have a BossLevel10Controller whose BossDataSO is a BossLevel10Data. The
 * explicit cast throws an InvalidCastException for any other data type.
 */
using System;
using UnityEngine;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
    public class SetBossLevel10Data : ConditionTask
    {
        public BBParameter<float> attackMeleeChance;
        public BBParameter<float> attackChargeChance;
        public BBParameter<float> attackRangedChance;

        public BBParameter<float> attackMeleeRangedMin;
        public BBParameter<float> attackMeleeRangedMax;
        public BBParameter<float> attackChargeRangedMin;
        public BBParameter<float> attackChargeRangedMax;
        public BBParameter<float> attackRangedRangedMin;
        public BBParameter<float> attackRangedRangedMax;

        public BBParameter<float> timeWaitAfterAttackMelee;
        public BBParameter<float> timeWaitAfterAttackCharge;
        public BBParameter<float> timeWaitAfterAttackRanged;

        BossLevel10Controller bossController;
        BossLevel10Data bossData;

        protected override string OnInit()
        {
            bossController = agent.GetComponent<BossLevel10Controller>();
            if (!bossController)
            {
                Debug.Log($"Set Boss Level 10 Data : bossController Null");
            }

            // Cached once. Later edits to the asset reach the blackboard only when the task
            // initialises again.
            bossData = (BossLevel10Data)bossController.BossDataSO;

            // Set Data
            SetData();

            return base.OnInit();
        }

        protected override bool OnCheck()
        {
            // Do nothing, it just for get skill params data improve performance
            // Change in here when anything happened

            return true;
        }

        /// <summary>
        /// Each blackboard parameter gets the matching asset field. The min and max parameters take
        /// the Range fields of the same skill.
        /// </summary>
        void SetData()
        {
            // Set Time Wait After Attack
            timeWaitAfterAttackMelee.value = bossData.timeAfterAttackMelee;
            timeWaitAfterAttackCharge.value = bossData.timeAfterAttackCharge;
            timeWaitAfterAttackRanged.value = bossData.timeAfterAttackRanged;

            // Set Chance For Skills
            attackMeleeChance.value = bossData.chanceAttackMelee;
            attackChargeChance.value = bossData.chanceAttackCharge;
            attackRangedChance.value = bossData.chanceAttackRanged;

            // Set Range For Skills
            attackMeleeRangedMin.value = bossData.attackMeleeRangeMin;
            attackMeleeRangedMax.value = bossData.attackMeleeRangeMax;

            attackChargeRangedMin.value = bossData.attackChargeRangeMin;
            attackChargeRangedMax.value = bossData.attackChargeRangeMax;

            attackRangedRangedMin.value = bossData.attackRangedRangeMin;
            attackRangedRangedMax.value = bossData.attackRangedRangeMax;
        }
    }
}
