/*
 * Runs a boss melee swing as a behaviour-tree action. It picks the left or right swing from the
 * hero's side and ends once the ability has fired. On execute it measures the signed angle from
 * the boss's facing to the hero, picks that side's spawn ID, animation state and target frame, and
 * writes the result to the boss entity as an AbilityComponent. OnUpdate ends the action when the
 * entity's activationCount goes above zero, or when the boss is not ready. OnStop writes back the
 * AbilityComponent captured at init.
 */
using System;
using Unity.Mathematics;
using NodeCanvas.BehaviourTrees;
using Unity.Entities;
using UnityEngine;
using NodeCanvas.DialogueTrees;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using VContainer;
using Animator = UnityEngine.Animator;
using Sequence = NodeCanvas.Composites.Sequence;
using Vector3 = UnityEngine.Vector3;

namespace NORDEVEX
{
    public class AttackMelee : ActionTask
    {
        // <Skill Config>
        public BBParameter<UnitAbilityActivationType> activationType;
        public BBParameter<UnitAbilityActivationCondition> activationCondition;
        public BBParameter<UnitAbilityType> abilityType;
        public BBParameter<float> cooldownTime;
        public BBParameter<float> withinRadius;

        public BBParameter<AbilitySpawnID> spawnAttackLeftID;
        public BBParameter<AbilitySpawnID> spawnAttackRightID;
        /// <summary>
        /// Starts as the left spawn ID and is overwritten by CalculateSideAttack on each execute.
        /// </summary>
        AbilitySpawnID spawnID;

        public BBParameter<AnimStateID> sourceAnimStateID;
        public BBParameter<AnimStateID> targetAnimStateID;

        public BBParameter<int> targetTrackId;
        public BBParameter<bool> smoothWrapAnimation;
        public BBParameter<float> targetFrameAttackLeft;
        public BBParameter<float> targetFrameAttackRight;
        /// <summary>
        /// Set only by CalculateSideAttack, so it is 0 until a swing side has been picked.
        /// </summary>
        float targetFrame;

        // <Component>
        BossControllerBase bossController;
        EntityManager entityManager;
        AbilityComponent abilityComponentOrigin;

        AbilityComponent attackMeleeAbilityComponent;

        // Services
        ICharacterStatProvider characterStatProvider;

        // Current State Attack
        SideAttack sideAttack;

        protected override string OnInit()
        {
            bossController = agent.GetComponent<BossControllerBase>();
            if (!bossController)
            {
                Debug.Log($"Attack Melee : bossController Null");
            }

            // Supplies HeroPosition for the side calculation, resolved from the shared dependency
            // container.
            characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            entityManager = bossController.EntityManager;
            abilityComponentOrigin = entityManager.GetComponentData<AbilityComponent>(bossController.BossEntity);
            spawnID = spawnAttackLeftID.value;
            return base.OnInit();
        }


        protected override void OnExecute()
        {
            if (!bossController.IsReady)
            {
                EndAction(true);
                return;
            }
            
            // Must run before CreateAttackMeleeAbility, because it sets spawnID, targetFrame and
            // targetAnimStateID, which the component copies.
            CalculateSideAttack();
            // Call Component
            attackMeleeAbilityComponent = CreateAttackMeleeAbility();

            // Set Component
            entityManager.SetComponentData(bossController.BossEntity, attackMeleeAbilityComponent);
        }

        protected override void OnUpdate()
        {
            // Unlike the charge action, losing readiness mid-swing ends the action, and OnStop
            // then restores the original ability.
            if (!bossController.IsReady)
            {
                EndAction(true);
                return;
            }
            
            // Read fresh each frame. Any activation counted on the melee ability ends the swing.
            if (entityManager.GetComponentData<AbilityComponent>(bossController.BossEntity).activationCount > 0)
            {
                //Comment: end task
                EndAction(true);
            }
        }

        protected override void OnStop()
        {
            entityManager.SetComponentData(bossController.BossEntity, abilityComponentOrigin);
        }

        void CalculateSideAttack()
        {
            Vector3 m_BossPosition = bossController.BossPosition;
            Vector3 m_HeroPosition = characterStatProvider.HeroPosition;
            Vector3 vectorToTarget = Vector3.Normalize(m_HeroPosition - m_BossPosition);

            // compare value of left or right case
            float angle = Vector3.SignedAngle(bossController.BossRotation * Vector3.forward, vectorToTarget,
                Vector3.up);
            // SignedAngle around up is negative when the hero is to the boss's left. If the angle
            // is exactly 0, neither branch runs and the side, spawn ID and frame keep their values
            // from the last execute (the left spawn ID and frame 0 the first time).
            if ((angle) < 0)
            {
                sideAttack = SideAttack.Left;
                // Written into the BBParameter, so a bound blackboard variable keeps this side's
                // state after the action ends.
                targetAnimStateID.value = AnimStateID.Boss_ATTACK2_LEFT;
                spawnID = spawnAttackLeftID.value;
                targetFrame = targetFrameAttackLeft.value;
            }
            else if ((angle) > 0)
            {
                sideAttack = SideAttack.Right;
                targetAnimStateID.value = AnimStateID.Boss_ATTACK2_RIGHT;
                spawnID = spawnAttackRightID.value;
                targetFrame = targetFrameAttackRight.value;
            }
        }

        AbilityComponent CreateAttackMeleeAbility()
        {
            // Uses the side-specific spawnID and targetFrame fields rather than any blackboard
            // value.
            AbilityComponent abilityComponent = new()
            {
                activationType = activationType.value,
                activationCondition = activationCondition.value,
                abilityType = abilityType.value,
                cooldownTime = cooldownTime.value,
                withinRadius = withinRadius.value,
                spawnID = spawnID,
                sourceAnimStateID = sourceAnimStateID.value,
                targetAnimStateID = targetAnimStateID.value,
                targetTrackId = targetTrackId.value,
                smoothWrapAnimation = smoothWrapAnimation.value,
                targetFrame = targetFrame,
            };

            return abilityComponent;
        }
    }
}
