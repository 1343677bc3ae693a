/*
 * Runs a boss ranged attack as a behaviour-tree action that fires projectiles in several waves
 * while the boss turns. At init it rolls an AttackRangedPattern from the boss data, preferring
 * patterns listed for the current level, and builds the ability component from it. OnExecute
 * writes that ability, works out how many animation frames each wave gets, and launches the first
 * wave: it writes a ChargeComponent with a rotated direction and sets the charging flags on
 * UnitMoveComponent. Each update it sets the animation track speed once the attack state starts.
 * When another system clears both charging flags, it either queues the next wave or, after the
 * last one, zeroes knockback and ends. OnStop restores the AbilityComponent captured at init.
 */
using System;
using System.Collections.Generic;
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
    public class AttackRanged : ActionTask
    {
        // <Skill Config>
        public BBParameter<UnitChargePattern> chargePattern;
        public BBParameter<UnitChargeBehaviour> chargeBehaviour;
        public BBParameter<UnitAbilityActivationType> activationType;
        public BBParameter<UnitAbilityActivationCondition> activationCondition;
        public BBParameter<UnitAbilityType> abilityType;
        public BBParameter<float> cooldownTime;
        public BBParameter<int> withinRadius;

        public BBParameter<AbilitySpawnID> spawnIDProjectileDefault;
        public BBParameter<AbilitySpawnID> spawnIDProjectileHoming;
        AbilitySpawnID spawnID;

        public BBParameter<AnimStateID> sourceAnimStateID;
        public BBParameter<AnimStateID> targetAnimStateID;
        public BBParameter<AnimStateID> attackAnimStateID;
        public BBParameter<int> targetTrackId;
        public BBParameter<bool> smoothWrapAnimation;
        public BBParameter<float> targetFrame;

        // <Component>
        BossLevel10Data bossData;
        BossControllerBase bossController;
        EntityManager entityManager;
        AbilityComponent abilityComponentOrigin;

        AbilityComponent attackRangedAbilityComponent;

        FrameAnimationData bossAnimData;

        /// <summary>
        /// -1 means no attack animation state was found, and totalFrame then stays at 1.
        /// </summary>
        int attackStateID = -1;
        float totalFrame = 1f;

        AttackRangedPattern attackRangedPattern;

        // Test Attack Ranged Pattern
        int numberProjectile;

        float rotateAngle;

        /// <summary>
        /// numbersWave comes from the pattern. currentNumberWave counts the waves launched so far
        /// in this run.
        /// </summary>
        int numbersWave;
        int currentNumberWave;
        float totalFramePerWave;

        bool setTracksSpeed;
        float tracksSpeed;

        AttackRangedType attackRangedType;
        ProjectileType projectileType;

        SideAttack rotateSide;

        /// <summary>
        /// True while a wave is in flight. CheckWaveAttack clears it when the movement flags drop,
        /// and OnUpdate then launches the next wave.
        /// </summary>
        bool setAttack;
        float intervalTimeBetweenSpawnProjectile;

        // Phase 2
        float currentTargetFrame;

        // Services
        ICharacterStatProvider characterStatProvider;
        ILevelSpawner levelSpawner;

        protected override string OnInit()
        {
            bossController = agent.GetComponent<BossControllerBase>();
            if (!bossController)
            {
                Debug.Log($"Attack Ranged : bossController Null");
            }

            InitData();
            return base.OnInit();
        }

        void InitData()
        {
            characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            entityManager = bossController.EntityManager;
            abilityComponentOrigin = entityManager.GetComponentData<AbilityComponent>(bossController.BossEntity);
            bossAnimData = bossController.BossData.animationData;
            // SetData checks this index against -1 before reading frame ranges from the animation
            // data.
            attackStateID = bossAnimData.GetStateIndex(attackAnimStateID.value);
            // Left is the default. GetBossData replaces it only for Circular patterns.
            rotateSide = SideAttack.Left;
            GetBossData();
            currentTargetFrame = targetFrame.value;
        }

        void GetBossData()
        {
            // Get Data, We can random Skill pattern from bossData here
            bossData = (BossLevel10Data)bossController.BossDataSO;

            // A pattern is a candidate only when it is flagged for permanent levels and its
            // non-empty levels list holds the current level. If no pattern matches, the roll uses
            // the whole list.
            if (bossData.attackRangedPatterns.Count > 0)
            {
                List<AttackRangedPattern> attackConditional = new();
                foreach (var pattern in bossData.attackRangedPatterns)
                {
                    if (pattern.usePatternAtPermanentLevel)
                    {
                        if (pattern.levels.Count > 0)
                        {
                            var currentLevel = levelSpawner.CurrentLevel;
                            if (pattern.levels.Contains(currentLevel))
                            {
                                attackConditional.Add(pattern);
                            }
                        }
                    }
                }

                if (attackConditional.Count > 0)
                {
                    attackRangedPattern = GetAttackPattern(attackConditional);
                }
                else
                {
                    attackRangedPattern = GetAttackPattern(bossData.attackRangedPatterns);
                }
            }
            else
            {
                // An empty pattern list makes GetAttackPattern return its built-in default
                // pattern.
                attackRangedPattern = GetAttackPattern(bossData.attackRangedPatterns);
            }

            numberProjectile = attackRangedPattern.numberProjectilePerWave;
            rotateAngle = attackRangedPattern.rotateAngle;
            numbersWave = attackRangedPattern.numbersWave;
            tracksSpeed = attackRangedPattern.playBackSpeed;
            attackRangedType = attackRangedPattern.attackRangedType;
            projectileType = attackRangedPattern.projectileType;

            // Set Projectile
            switch (projectileType)
            {
                // Any other projectile type leaves spawnID as it was.
                case ProjectileType.DefaultProjectile:
                    spawnID = spawnIDProjectileDefault.value;
                    break;
                case ProjectileType.HomingProjectile:
                    spawnID = spawnIDProjectileHoming.value;
                    break;
            }

            // Call Component
            attackRangedAbilityComponent = CreateAbilityComponent();

            // Set Rotate Last Time
            if (attackRangedType == AttackRangedType.Circular)
            {
                // Circular patterns fix their turning side here, once, from where the hero stands
                // at init. RotateFollowHero works out the side again on every wave.
                var angle = CalculateSignedAngleToHero();
                rotateSide = angle < 0 ? SideAttack.Left : SideAttack.Right;
            }
        }
        AttackRangedPattern GetAttackPattern(List<AttackRangedPattern> attackRangedPatterns)
        {
            // Tests the boss's own list, not the argument. The fallback is 3 waves of 15
            // projectiles, turning 120 degrees at playback speed 0.1.
            if (bossData.attackRangedPatterns.Count <= 0)
            {
                Debug.Log($"Boss Attack Ranged : Get Pattern Attack Default");
                return new AttackRangedPattern()
                {
                    playBackSpeed = 0.1f,
                    chance = 100,
                    numberProjectilePerWave = 15,
                    numbersWave = 3,
                    rotateAngle = 120,
                    attackRangedType = AttackRangedType.RotateFollowHero,
                };
            }

            URandom random = URandom.CreateSeeded();

            ChanceTable<int> chanceTable = new ChanceTable<int>();
            foreach (var pattern in attackRangedPatterns)
            {
                // Each pattern goes in with its chance and its index in the full boss list. The
                // rolled number therefore indexes bossData.attackRangedPatterns even when only a
                // filtered subset was passed in.
                chanceTable.AddRange(pattern.chance, bossData.attackRangedPatterns.IndexOf(pattern));
            }

            int attackPatternResult = chanceTable.Roll(random);
            Debug.Log(
                $"Attack Pattern : {attackPatternResult} - {bossData.attackRangedPatterns[attackPatternResult].attackRangedType} {bossData.attackRangedPatterns[attackPatternResult].projectileType}");
            return bossData.attackRangedPatterns[attackPatternResult];
        }

        protected override void OnExecute()
        {
            if (!bossController.IsReady)
            {
                EndAction(true);
                return;
            }

            // Written before SetData, so the ability is in place before the first ChargeComponent
            // goes out.
            entityManager.SetComponentData(bossController.BossEntity, attackRangedAbilityComponent);

            // Setting data per 1 skill
            SetData();
            // Boss Rotate to target before do projectile skill
            var rotateAngle = CalculateSideAttack();
            // The first wave starts here. currentNumberWave then reads 1, and setAttack stays true
            // until the movement flags drop.
            SetAttack(rotateAngle);
            currentNumberWave += 1;
            setAttack = true;
        }

        void SetData()
        {
            // Setting data
            currentNumberWave = 0;
            currentTargetFrame = targetFrame.value;
            if (attackStateID != -1)
            {
                // totalFrame is the attack state's frame span, frameEnd minus frameStart. Example:
                // frames 20 to 110 give 90.
                int endFrame = bossAnimData.animationStates[attackStateID].frameEnd;
                int startFrame = bossAnimData.animationStates[attackStateID].frameStart;
                totalFrame = endFrame - startFrame;
            }

            // Fix anim attack boss
            setTracksSpeed = false;

            // Example: 90 frames over 3 waves gives 30 frames per wave, and 15 projectiles give 2
            // frames between spawns. With zero waves or zero projectiles the float division gives
            // infinity or NaN and does not throw.
            totalFramePerWave = totalFrame / (numbersWave * 1f);

            intervalTimeBetweenSpawnProjectile = (totalFramePerWave) / (numberProjectile);
        }

        protected override void OnUpdate()
        {
            if (!bossController.IsReady)
            {
                EndAction(true);
                return;
            }

            // Order per frame: apply the track speed, check whether the current wave has finished,
            // then launch the next wave in the same frame if one was queued.
            SetTracksSpeedAnim(); //set atk speed

            // Check wave attack
            CheckWaveAttack();

            if (!setAttack)
            {
                setAttack = true;
                // Each later wave starts one wave-length after the one before. Example:
                // targetFrame 10 and 30 frames per wave give start frames 10, 40 and 70.
                currentTargetFrame += totalFramePerWave;
                float rotateAngle = CalculateSideAttack();
                SetAttack(rotateAngle);
                currentNumberWave += 1;
            }
        }

        void SetTracksSpeedAnim()
        {
            // Applies only while the animator is in the attack state. The flag is set only when
            // the speed actually changes, so a speed that already matches is checked again each
            // frame.
            if (!setTracksSpeed && entityManager.GetComponentData<AnimatorComponent>(bossController.BossEntity)
                    .currentState == attackAnimStateID.value)
            {
                FrameControlComponent frameControlComponent =
                    entityManager.GetComponentData<FrameControlComponent>(bossController.BossEntity);
                if (frameControlComponent.trackSpeeds[1] != tracksSpeed)
                {
                    frameControlComponent.trackSpeeds = new float3(tracksSpeed, tracksSpeed,
                        0.0f); // Track 0 & 1 & 2    (Master, SkillTrack, UpperBodyTrack)
                    entityManager.SetComponentData(bossController.BossEntity, frameControlComponent);
                    setTracksSpeed = true;
                }
            }
        }

        void CheckWaveAttack()
        {
            UnitMoveComponent unitMoveComponent =
                entityManager.GetComponentData<UnitMoveComponent>(bossController.BossEntity);
            // Both charging flags, set in SetAttack, must be cleared before the wave counts as
            // finished.
            if (!unitMoveComponent.charging)
            {
                if (!unitMoveComponent.chargeSystem)
                {
                    // Clearing setAttack queues the next wave for OnUpdate. Once currentNumberWave
                    // reaches numbersWave, the branch below ends the action instead.
                    if (currentNumberWave < numbersWave && setAttack)
                    {
                        setAttack = false;
                    }
                    else if (currentNumberWave >= numbersWave)
                    {
                        unitMoveComponent.knockbackForce = 0;
                        entityManager.SetComponentData(bossController.BossEntity, unitMoveComponent);
                        //Comment: end task
                        EndAction(true);
                    }
                }
            }
        }

        protected override void OnStop()
        {
            // When the boss is not ready, the original ability is not written back.
            if (!bossController.IsReady)
            {
                return;
            }
            
            entityManager.SetComponentData(bossController.BossEntity, abilityComponentOrigin);
        }

        void SetAttack(float angle)
        {
            // Rotate the direction vector by this euler angle
            Vector3 direction = bossController.BossRotation * Quaternion.Euler(0, angle, 0) * math.forward();

            // The direction is the boss's rotation, turned by angle degrees about Y, applied to
            // forward. Example: 120 turns 120 degrees one way; 240 is the same as 120 degrees the
            // other way.
            ChargeComponent chargeComponent = CreateChargeComponent(bossController.BossRotation, direction,
                totalFramePerWave, currentTargetFrame, intervalTimeBetweenSpawnProjectile);
            entityManager.SetComponentData(bossController.BossEntity, chargeComponent);

            UnitMoveComponent unitMoveComponent =
                entityManager.GetComponentData<UnitMoveComponent>(bossController.BossEntity);
            // Sets the two flags that CheckWaveAttack waits on before it queues another wave.
            unitMoveComponent.charging = true;
            unitMoveComponent.chargeSystem = true;
            entityManager.SetComponentData(bossController.BossEntity, unitMoveComponent);
        }

        /// <summary>
        /// Returns the turn for the wave about to launch. Hero on the right gives rotateAngle; hero
        /// on the left gives 360 minus rotateAngle. Example with 60: right gives 60. If the hero
        /// switches to the left on wave 2, 300 doubles to 600 and is clamped to 179.
        /// </summary>
        float CalculateSideAttack()
        {
            var signedAngle = CalculateSignedAngleToHero();
            float tempRotateAngle = rotateAngle;
            switch (attackRangedType)
            {
                case AttackRangedType.RotateFollowHero:
                    var lastSide = rotateSide;
                    rotateSide = signedAngle < 0 ? SideAttack.Left : SideAttack.Right;

                    tempRotateAngle = rotateSide == SideAttack.Right
                        ? rotateAngle
                        : 360 - rotateAngle;

                    // but case current wave is even number and boss need roll direction then
                    // change rotate direction, rotate angle will double
                    if ((currentNumberWave + 1) % 2 == 0 && rotateSide != lastSide)
                    {
                        tempRotateAngle *= 2;
                        // limit clockwise rotate angle = 179
                        if (tempRotateAngle >= 180) tempRotateAngle = 179;
                        // limit anticlockwise rotate angle = -179
                        else if (tempRotateAngle <= -180) tempRotateAngle = -179;
                    }

                    break;
                // Uses the side fixed at init, so every wave turns the same way.
                case AttackRangedType.Circular:
                    tempRotateAngle = rotateSide == SideAttack.Right
                        ? rotateAngle
                        : 360 - rotateAngle;
                    break;
            }


            return tempRotateAngle;
        }

        float CalculateSignedAngleToHero()
        {
            Vector3 bossPosition = bossController.BossPosition;
            Vector3 heroPosition = characterStatProvider.HeroPosition;
            Vector3 vectorToTarget = Vector3.Normalize(heroPosition - bossPosition);


            // compare value of left or right case
            var angle = Vector3.SignedAngle(bossController.BossRotation * Vector3.forward, vectorToTarget, Vector3.up);
            return angle;
        }

        ChargeComponent CreateChargeComponent(Quaternion currentQuaternion, Vector3 directionTarget, float totalFrame,
            float frameStartRotate, float intervalTime)
        {
            ChargeComponent chargeComponent = new ChargeComponent()
            {
                chargePattern = chargePattern.value,
                chargeBehaviour = chargeBehaviour.value,
                chargeDirection = directionTarget,
                currentQuaternion = currentQuaternion,
                parameters = new float4(rotateAngle, 0, totalFrame, frameStartRotate),
                additionalParameters = new float4(intervalTime, 0, 0, 0),
                boolParameter = false
            };
            return chargeComponent;
        }

        AbilityComponent CreateAbilityComponent()
        {
            // spawnID here comes from the pattern's projectile type, which is set in GetBossData
            // before this is called.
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
                targetFrame = targetFrame.value
            };

            return abilityComponent;
        }
    }
}
