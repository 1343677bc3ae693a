/*
 * Runs a boss charge attack as a NodeCanvas behaviour-tree action. It swaps the boss entity's
 * AbilityComponent for a charge ability and watches the animator until the attack finishes or a
 * timeout passes, then puts the original component back. OnInit caches the entity manager and the
 * boss's AbilityComponent as it was at that moment, and builds the charge component once from
 * blackboard values and BossLevel10Data. OnExecute writes that component and resets the timers.
 * OnUpdate reads AbilityComponent and AnimatorComponent each frame to decide when to end. OnStop
 * zeroes knockback, may trigger an animation, and writes the saved component back.
 */
using Unity.Mathematics;
using NodeCanvas.BehaviourTrees;
using Unity.Entities;
using UnityEngine;
using NodeCanvas.DialogueTrees;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using NodeCanvas.Tasks.Actions;
using Unity.VisualScripting;
using Animator = UnityEngine.Animator;
using Sequence = NodeCanvas.Composites.Sequence;
using Vector3 = UnityEngine.Vector3;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
    public class AttackCharge : ActionTask
    {
        // <Skill Config>
        public BBParameter<UnitAbilityActivationType> activationType;
        public BBParameter<UnitAbilityActivationCondition> activationCondition;
        public BBParameter<UnitAbilityType> abilityType;
        public BBParameter<float> cooldownTime;
        public BBParameter<int> withinRadius;
        public BBParameter<AbilityActionID> actionID;
        public BBParameter<AnimStateID> sourceAnimStateID;
        public BBParameter<AnimStateID> targetAnimStateID;
        public BBParameter<AnimStateID> additionalTargetAnimStateID;
        public BBParameter<int> targetTrackId;
        public BBParameter<bool> smoothWrapAnimation;
        public BBParameter<float> targetFrame;
        public BBParameter<bool> useSeekFrame;

        // <Component>
        float abilityDuration;
        /// <summary>
        /// Packed from boss data as (speedWhileCharge, 0, angleRangeCanAttack,
        /// hitDistanceWhileCharge) and copied into the charge ability.
        /// </summary>
        float4 abilityParameter;

        BossLevel10Data bossData;
        BossControllerBase bossController;
        EntityManager entityManager;
        AbilityComponent abilityComponentOrigin;

        AbilityComponent attackChargeAbilityComponent;

        bool setAbility;
        float timeCountAfterExecute;
        /// <summary>
        /// Measured in seconds, because both timers add up Time.deltaTime. It is used as two
        /// separate budgets: one before the charge animation starts and one after.
        /// </summary>
        private float maxTimeBehaviour = 5;
        
        /// <summary>
        /// Becomes true the first frame the animator shows a charge state. From then on the timeout
        /// counts from that moment instead of from OnExecute.
        /// </summary>
        bool startCountAfterStartCharge;
        float timeCountAfterStartCharge;
        
        protected override string OnInit()
        {
            bossController = agent.GetComponent<BossControllerBase>();
            if (!bossController)
            {
                Debug.Log($"Attack Charge : bossController Null");
            }
            
            entityManager = bossController.EntityManager;
            // Captured only once, at init, so OnStop restores the ability the boss had when the
            // tree started, not the one it had just before each execute.
            abilityComponentOrigin = entityManager.GetComponentData<AbilityComponent>(bossController.BossEntity);
            GetBossData();
            return base.OnInit();
        }

        void GetBossData()
        {
            bossData = (BossLevel10Data)bossController.BossDataSO;
            abilityDuration = bossData.durationCharge;
            abilityParameter = new float4(bossData.speedWhileCharge, 0, bossData.angleRangeCanAttack,
                bossData.hitDistanceWhileCharge);
            // Built once here, so blackboard changes made after init do not reach the charge
            // ability.
            attackChargeAbilityComponent = CreateAttackChargeAbility();
        }

        protected override void OnExecute()
        {
            // If the boss is not ready, the action counts as a success straight away and nothing
            // is written to the entity.
            if (!bossController.IsReady)
            {
                EndAction(true);
                return;
            }

            startCountAfterStartCharge = false;
            timeCountAfterExecute = 0;
            timeCountAfterStartCharge = 0;
            setAbility = false;
            // Replaces the whole AbilityComponent on the boss. setAbility then enables the
            // animation checks in OnUpdate.
            entityManager.SetComponentData(bossController.BossEntity, attackChargeAbilityComponent);
            setAbility = true;
        }

        protected override void OnUpdate()
        {
            // Counts even while the boss is not ready, so those frames still use up the pre-charge
            // timeout.
            timeCountAfterExecute += Time.deltaTime;

            if (!bossController.IsReady)
            {
                return;
            }
            
            AbilityComponent abilityComponent = entityManager.GetComponentData<AbilityComponent>(bossController.BossEntity);
            AnimatorComponent animatorComponent = entityManager.GetComponentData<AnimatorComponent>(bossController.BossEntity);

            // timeout setting
            if (timeCountAfterExecute >= maxTimeBehaviour && !startCountAfterStartCharge)
            {
                // Example: if no charge state is reached, the action ends on the first ready frame
                // after 5 seconds have built up since OnExecute.
                EndAction(true);
                return;
            }

            // After the charge starts, a new 5-second budget runs from zero. If the charge begins
            // 2 seconds in, the action can last until about 7 seconds.
            if (startCountAfterStartCharge)
            {
                timeCountAfterStartCharge += Time.deltaTime;
                if (timeCountAfterStartCharge >= maxTimeBehaviour)
                {
                    EndAction(true);
                    return;
                }
            }

            if (setAbility)
            {
                // The normal end: ATTACK1 is moving to IDLE and the ability has fired at least
                // once.
                if (animatorComponent.currentState == AnimStateID.ATTACK1 &&
                    animatorComponent.nextState == AnimStateID.IDLE &&
                    abilityComponent.activationCount > 0)
                {
                    EndAction(true);
                }// end ability

                // Any of these three states marks the charge as started.
                if (animatorComponent.currentState == AnimStateID.CHARGE_START ||
                    animatorComponent.currentState == AnimStateID.CHARGE_LOOP ||
                    animatorComponent.currentState == AnimStateID.Boss_ATTACK1)
                {
                    if (startCountAfterStartCharge == false)
                    {
                        startCountAfterStartCharge = true;
                    }
                }
            }
        }

        protected override void OnStop()
        {
            // Skips all cleanup if the boss entity no longer exists, so none of the components
            // below are read.
            if (!entityManager.Exists(bossController.BossEntity)) return;

            UnitMoveComponent unitMoveComponent =
                entityManager.GetComponentData<UnitMoveComponent>(bossController.BossEntity);
            unitMoveComponent.knockbackForce = 0;
            entityManager.SetComponentData(bossController.BossEntity, unitMoveComponent);
            
            AnimatorComponent animatorComponent = entityManager.GetComponentData<AnimatorComponent>(bossController.BossEntity);
            // Unless the boss is already in ATTACK1, requests Boss_ATTACK1 through the animator
            // component's trigger fields.
            if (animatorComponent.currentState != AnimStateID.ATTACK1)
            {
                animatorComponent.triggerState = AnimStateID.Boss_ATTACK1;
                animatorComponent.isTriggering = true;
                entityManager.SetComponentData(bossController.BossEntity, animatorComponent);
            }

            // Written last so the boss gets back the ability captured in OnInit after the
            // knockback and animator changes.
            entityManager.SetComponentData(bossController.BossEntity, abilityComponentOrigin);
        }

        AbilityComponent CreateAttackChargeAbility()
        {
            // Reads the blackboard values at call time, plus abilityDuration and abilityParameter,
            // which GetBossData must set before this runs.
            AbilityComponent abilityComponent = new()
            {
                activationType = activationType.value,
                activationCondition = activationCondition.value,
                abilityType = abilityType.value,
                cooldownTime = cooldownTime.value,
                withinRadius = withinRadius.value,
                actionID = actionID.value,
                sourceAnimStateID = sourceAnimStateID.value,
                targetAnimStateID = targetAnimStateID.value,
                additionalTargetAnimStateID = additionalTargetAnimStateID.value,
                targetTrackId = targetTrackId.value,
                smoothWrapAnimation = smoothWrapAnimation.value,
                targetFrame = targetFrame.value,
                useSeekFrame = useSeekFrame.value,
                abilityDuration = abilityDuration,
                abilityParameter = abilityParameter
            };
            
            return abilityComponent;
        }
    }
}
