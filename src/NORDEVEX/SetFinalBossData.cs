/*
 * Condition that copies the final boss's tuning values from its data asset and sword skill config
 * into bound blackboard parameters. The copy happens once, during OnInit, after which every check
 * passes. Other graph tasks reading these parameters therefore see the values from init time, and
 * config changes made after init are not picked up. The deltaTime parameter is likewise a single
 * snapshot taken at init rather than a per-frame value.
 */
using NORDEVEX.FSM;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NORDEVEX
{
    public class SetFinalBossData : ConditionTask
    {
        /// <summary>
        /// Filled from the data asset's phase2Setup, not from the sword skill config.
        /// </summary>
        public BBParameter<float> healthThresholdStartPhase2;

        public BBParameter<float> chanceDash;
        public BBParameter<float> dashCooldown;
        public BBParameter<float> deltaTime;
        public BBParameter<float> chanceAttackSkill1;
        public BBParameter<float> chanceAttackSkill2;
        public BBParameter<float> chanceAttackSkill3;
        public BBParameter<float> chanceAttackSkill4;
        /// <summary>
        /// Each min/max pair comes from one Vector2 in rangeAttackSkill: x becomes the min and y
        /// the max. For example, (2, 6) gives 2 and 6.
        /// </summary>
        public BBParameter<float> attack1RangeMin;
        public BBParameter<float> attack1RangeMax;
        public BBParameter<float> attack2RangeMin;
        public BBParameter<float> attack2RangeMax;
        public BBParameter<float> attack3RangeMin;
        public BBParameter<float> attack3RangeMax;
        public BBParameter<float> attack4RangeMin;
        public BBParameter<float> attack4RangeMax;

        //Cache
        private FinalBossController _bossController;
        private FinalBossData bossData;


        protected override string OnInit()
        {
            _bossController = agent.GetComponent<FinalBossController>();

            if (!_bossController)
            {
                Debug.Log("Set Final Boss Data : bossController Null");
            }
            
            // An explicit cast, so it throws InvalidCastException if BossDataSO is not a
            // FinalBossData.
            bossData = (FinalBossData)_bossController.BossDataSO;
            // Called from OnInit, so the blackboard holds these values before the first check
            // runs.
            SetData();
            return base.OnInit();
        }

        protected override bool OnCheck()
        {
            // Always passes. The task's only effect is the write done at init.
            return true;
        }

        private void SetData()
        {
            healthThresholdStartPhase2.value = bossData.phase2Setup.healthThresholdStartPhase2;
            
            chanceDash.value = _bossController.GetSwordSkillConfig().chanceAttackSkill.chanceDash;

            dashCooldown.value = _bossController.GetSwordSkillConfig().dashData.dashCooldown;
            // Captures one frame's delta at init time. For example, about 0.0167 at 60 fps, and it
            // stays fixed afterwards.
            deltaTime.value = Time.deltaTime;
            chanceAttackSkill1.value = _bossController.GetSwordSkillConfig().chanceAttackSkill.chanceAttackSkill1;
            chanceAttackSkill2.value = _bossController.GetSwordSkillConfig().chanceAttackSkill.chanceAttackSkill2;
            chanceAttackSkill3.value = _bossController.GetSwordSkillConfig().chanceAttackSkill.chanceAttackSkill3;
            chanceAttackSkill4.value = _bossController.GetSwordSkillConfig().chanceAttackSkill.chanceAttackSkill4;
            // Skill 1's range read from minMaxAttackRangeSkill1. The same x-to-min, y-to-max
            // mapping follows for skills 2 to 4.
            attack1RangeMin.value =
                _bossController.GetSwordSkillConfig().rangeAttackSkill.minMaxAttackRangeSkill1.x;
            attack1RangeMax.value =
                _bossController.GetSwordSkillConfig().rangeAttackSkill.minMaxAttackRangeSkill1.y;
            attack2RangeMin.value =
                _bossController.GetSwordSkillConfig().rangeAttackSkill.minMaxAttackRangeSkill2.x;
            attack2RangeMax.value =
                _bossController.GetSwordSkillConfig().rangeAttackSkill.minMaxAttackRangeSkill2.y;
            attack3RangeMin.value =
                _bossController.GetSwordSkillConfig().rangeAttackSkill.minMaxAttackRangeSkill3.x;
            attack3RangeMax.value =
                _bossController.GetSwordSkillConfig().rangeAttackSkill.minMaxAttackRangeSkill3.y;
            attack4RangeMin.value =
                _bossController.GetSwordSkillConfig().rangeAttackSkill.minMaxAttackRangeSkill4.x;
            attack4RangeMax.value =
                _bossController.GetSwordSkillConfig().rangeAttackSkill.minMaxAttackRangeSkill4.y;

        }
    }
}
