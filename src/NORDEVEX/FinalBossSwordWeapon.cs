/*
 * Drives the final boss's sword as a detached copy of the weapon that leaves its mount slot, plays
 * one of several scripted attacks built as DOTween sequences, and blends back to the mount.
 * SetAttack picks the attack by pattern. Most attacks first stop any running sequence through
 * EndSequence, reset the child transforms and call BeginAction, which hides the mounted item and
 * arms the hit collider. They then place the instance and append appear, attack and disappear
 * steps, and most end with a callback that hides the instance, shows the mounted item and clears
 * _sequence. Start must create the instance first, because every attack reads _attackTransform and
 * _weaponMaterial, and SetAttack ignores calls made before then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Unity.Entities;
using Unity.Mathematics;
using Unity.VisualScripting;
using UnityEngine;
using VContainer;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
    /// <summary>
    /// Sword weapon of the final boss based on StandardMeleeWeapon
    /// </summary>
    public class FinalBossSwordWeapon : StandardMeleeWeapon
    {
        /// <summary>
        /// Set by the owner before Start, since CreateWeaponInstance registers the instance with
        /// it. It supplies the sword skill config and the boss position and rotation that the
        /// thrust, gyrate and charge attacks read on every update.
        /// </summary>
        private FinalBossController _bossController;
        /// <summary>
        /// Gives the mount slot that each ItemTransformBlend blends against. It also hides and
        /// shows the mounted copy of the item while the detached instance is out.
        /// </summary>
        private FinalBossMountingManager _mountingManager;
        /// <summary>
        /// Source of the top anchor that both boss thrust variants start from.
        /// </summary>
        private FinalBossAnchoringManager _anchoringManager;
        /// <summary>
        /// Helper added in CreateWeaponInstance to the first child renderer that has a Collider.
        /// Attacks raise its Damage and switch CheckCollider on and off. It stays null when no such
        /// renderer exists, which is why every use checks it first.
        /// </summary>
        private FinalBossCheckWeaponCollider _checkWeaponCollider;
        /// <summary>
        /// Base damage. Skill attacks multiply it by 1 plus a scaling factor (100 with a scaling of
        /// 0.5 gives 150), and their closing callbacks write the base value back.
        /// </summary>
        private float _damage;
        private static int EmissionIntensityID = Shader.PropertyToID("_EmissionIntensity");
        /// <summary>
        /// Local scale captured before a ScaleDecrease or Both disappear shrinks the instance to
        /// zero, so the closing callback can put it back for the next use.
        /// </summary>
        private Vector3 _scaleOrigin;
        /// <summary>
        /// Passed to HideItem and ShowItem on the mounting manager. Every attack that calls
        /// BeginAction sets it to false first. Only the closing callbacks of
        /// BossThrustFollowDirection and BossThrustFollowDirection2End set it to true, just before
        /// EndAction.
        /// </summary>
        private bool _useTween = false;
        /// <summary>
        /// Set to true by SetWeaponFallDown and to false by ResetWeaponFallDown.
        /// </summary>
        private bool _weaponFall = false;
        
        /// <summary>
        /// Resolved from CoreLifetimeScope.SharedContainer the first time BossThrustFollowDirection
        /// runs, then reused.
        /// </summary>
        private ILevelLayoutProvider _levelLayoutProvider;
        private IHeroPositionProvider _heroPositionProvider;
        /// <summary>
        /// Local position of this component's own transform, saved before the charge attack moves
        /// it. The end of the charge and EndSequence both write it back.
        /// </summary>
        private Vector3 _localPositionOrigin;
        /// <summary>
        /// Local position, rotation and scale of the prefab's first child, read in
        /// CreateWeaponInstance. ResetDataChild reapplies them, because the thrust shake rotates
        /// that child of the instance.
        /// </summary>
        private Vector3 _localPositionChildDefault;
        private Vector3 _localScaleChildDefault;
        private Quaternion _localRotationChildDefault;
        /// <summary>
        /// Local position of the instance's first grandchild, saved when one exists and reapplied
        /// by ResetDataChild.
        /// </summary>
        private Vector3 _localChildChildPositionOrigin;
        /// <summary>
        /// Instance scale at creation. It is reapplied when the weapon falls while no sequence is
        /// running, since a disappear step may have left the scale at zero.
        /// </summary>
        private Vector3 _attackTransformLocalScale;
        /// <summary>
        /// Emission level read from the material at creation. Only the data-driven slash restores
        /// it; the other skill attacks leave emission at 1.
        /// </summary>
        private float _emissionIntensityOrigin;

        public FinalBossController BossController { set => _bossController = value; }

        /// <summary>
        /// Null when no controller is set. Otherwise BossDataSO is cast to FinalBossData, and that
        /// cast throws if the asset is of another type.
        /// </summary>
        private FinalBossData BossData => _bossController != null ? (FinalBossData)_bossController.BossDataSO : null;
        public FinalBossMountingManager MountingManager { set => _mountingManager = value; }
        public FinalBossAnchoringManager AnchoringManager { set => _anchoringManager = value; }
        public float Damage { set => _damage = value; }
        /// <summary>
        /// Exposes the inherited attackPattern field as a read-only property.
        /// </summary>
        public AttackPattern AttackPattern => attackPattern;

        /// <summary>
        /// Routes one attack request to its builder, after saving the mirror mode so that the
        /// slash's DetermineMirrorState sees it. The call returns without effect until
        /// CreateWeaponInstance has set _attackTransform. Thrust uses only the position, gyrate and
        /// charge use only the attack data, and any pattern not listed does nothing.
        /// </summary>
        public void SetAttack(Vector3 position, AttackPattern attackPattern, FinalBossSwordWeaponAttackData attackData, SlashMirrorMode slashMirrorMode = SlashMirrorMode.NoMirror)
        {
            if (_attackTransform == null)
            {
                return;
            }

            this.mirrorMode = slashMirrorMode;
            switch (attackPattern)
            {
                case AttackPattern.Slash:
                    SlashAttack(attackData, position);
                    break;
                case AttackPattern.Thrust:
                    ThrustAttack(position);
                    break;
                
                case AttackPattern.BossThrustFollowDirection:
                    BossThrustFollowDirection(position, attackData);
                    break;
                
                case AttackPattern.BossThrustFollowDirection2Start:
                    BossThrustFollowDirection2Start(position, attackData);
                    break;
                
                case AttackPattern.BossThrustFollowDirection2End:
                    BossThrustFollowDirection2End(position, attackData);
                    break;
                
                case AttackPattern.BossGyrate:
                    BossGyrateAttack(attackData);
                    break;
                
                case AttackPattern.BossChargeAtHero:
                    BossChargeWithWeapon(attackData);
                    break;
                
            }
        }

        /// <summary>
        /// Passes the data straight through to the base class.
        /// </summary>
        public override void SetData(InstancedItem data)
        {
            base.SetData(data);
        }

        /// <summary>
        /// Builds the detached instance that every attack animates, and caches the defaults later
        /// attacks reset to. It also registers the instance with the boss controller for the fall
        /// handling.
        /// </summary>
        protected override void CreateWeaponInstance()
        {
            var obj = Instantiate(protoPrefab);
            obj.name += "_Instance Obj";

            // Kept so that slash, gyrate and charge can restore full size after a ScaleDecrease
            // disappear has shrunk the instance to zero.
            _defaultScale = obj.transform.localScale;
            
            // These defaults come from the prefab, not from the instance, so they stay untouched
            // by any later shake. The prefab needs at least one child.
            _localPositionChildDefault = protoPrefab.transform.GetChild(0).localPosition;
            _localRotationChildDefault = protoPrefab.transform.GetChild(0).localRotation;
            _localScaleChildDefault = protoPrefab.transform.GetChild(0).localScale;
            
            MeshRenderer meshRenderer = obj.GetComponentInChildren<MeshRenderer>();
            // Renderer.material gives this renderer its own material copy. Dissolve and emission
            // changes therefore affect only the instance, and DestroyLater below frees that copy.
            _weaponMaterial = meshRenderer.material;
            
            var childMeshRendererComponent = obj.transform.GetComponentsInChildren<MeshRenderer>();

            if(childMeshRendererComponent.Length > 0)
            {
                // Only a renderer whose own GameObject has a Collider qualifies. The first match
                // in GetComponentsInChildren order gets the hit-check helper.
                var checkMesh = childMeshRendererComponent.ToList().Find(tf => tf.transform.GetComponent<Collider>() != null);
                
                if (checkMesh != null)
                {
                    _checkWeaponCollider = checkMesh.AddComponent<FinalBossCheckWeaponCollider>();
                    // Uses whatever Damage the owner set before Start. Skill attacks later
                    // overwrite this value and restore it.
                    _checkWeaponCollider.Damage = _damage;
                }
            }

            _bossController.AddWeaponFallData(obj, this);

            _attackTransform = obj.transform;
            // Instantiate without a parent puts the instance at the scene root, so this local
            // position is in world space.
            _attackTransform.localPosition = ContainerTransform.TransformPoint(AnchoredPosition);
            _attackTransformLocalScale = obj.transform.localScale;
            
            // Guarded because ResetDataChild only restores the grandchild when it exists.
            if(_attackTransform.childCount > 0 && _attackTransform.GetChild(0).childCount > 0)
            {
                _localChildChildPositionOrigin = _attackTransform.GetChild(0).GetChild(0).localPosition;
            }

            // The instance starts hidden until an attack shows it.
            TurnOffEntities(true, true);
            ConfigureTrails(_attackTransform.gameObject);
            ConfigureMaterial(_weaponMaterial);
            DestroyLater(_weaponMaterial);

            // The starting emission level, which the data-driven slash writes back when it ends.
            if (_weaponMaterial != null)
            {
                _emissionIntensityOrigin = _weaponMaterial.GetFloat(EmissionIntensityID);
            }
        }

        /// <summary>
        /// Sets the anchor and creates the instance, then falls back to a MeleeWeaponBehavior on
        /// the same GameObject when none was assigned. Setup runs only if a behaviour was found.
        /// RandomizeOnBegin picks the mirror state once, with even odds.
        /// </summary>
        protected override void Start()
        {
            AnchoredPosition = initAnchoredPosition;
            CreateWeaponInstance();
            if (attackBehavior == null)
            {
                var meleeWeapon = GetComponent<MeleeWeaponBehavior>();
                if (meleeWeapon)
                {
                    attackBehavior = meleeWeapon;
                }
            }

            if (attackBehavior != null)
            {
                attackBehavior.Setup(this);
            }
            
            if (mirrorMode == SlashMirrorMode.RandomizeOnBegin)
            {
                _currentMirrorState = Random.Range(0f, 1f) < 0.5f;
            }
        }

        /// <summary>
        /// Left empty, so nothing runs when this component is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
        }

        /// <summary>
        /// Left empty, so this weapon does no per-frame work of its own; all motion comes from the
        /// tweens.
        /// </summary>
        protected override void Update()
        {
        }

        public override bool Activate()
        {
            // Melee weapons are not activated by input
            return false;
        }

        /// <summary>
        /// Disables this component's GameObject and marks the weapon as shut down. Kill(false)
        /// drops the sequence without running its appended callbacks, so EndAction is called here
        /// to restore the mounted item and clear the collider flag. The instance is then destroyed.
        /// </summary>
        public override void Shutdown()
        {
            gameObject.SetActive(false);
            _isShutdown = true;

            if (_isInAction && _sequence != null)
            {
                _sequence.Kill(false);
                EndAction();
            }
            
            Destroy(_attackTransform.gameObject);
        }

        /// <summary>
        /// Proc points are ignored by this weapon.
        /// </summary>
        public override void HandleProc(ProcPoint procPoint)
        {
        }

        /// <summary>
        /// Calls to this inside the sequences have no effect for this weapon.
        /// </summary>
        protected override void TurnOnCastingEntity()
        {
            //Do nothing
            return;
        }

        /// <summary>
        /// Only the first flag is used, so calls with (false, true) leave the instance as it is.
        /// </summary>
        protected override void TurnOffEntities(bool turnOffGameObject, bool turnOffCastingEntity)
        {
            if (turnOffGameObject)
            {
                _attackTransform.gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// Stops an attack still in progress before a new one starts. The complete flag goes
        /// straight to Kill: gyrate and charge pass true, the other attacks pass false. Afterwards
        /// the trails stop, the instance is hidden, this transform's saved local position is
        /// restored, and the mounted item is shown again. When no sequence is held it does nothing,
        /// because a finished attack has already cleared _sequence.
        /// </summary>
        private void EndSequence(bool complete)
        {
            if (_sequence != null)
            {
                _sequence.Kill(complete);
                StopTrails();
                BeginState(AttackState.DisappearAfter);
                TurnOffEntities(true, true);

                transform.localPosition = _localPositionOrigin;
            
                EndAction(false, 0f);
                _sequence = null;
            }
        }

        /// <summary>
        /// Undoes leftover child transforms, such as the rotation from the thrust shake. The
        /// grandchild rotation is always set back to 90 degrees about X, and its position to the
        /// value saved at creation.
        /// </summary>
        private void ResetDataChild()
        {
            if (_attackTransform.childCount > 0)
            {
                _attackTransform.GetChild(0).localPosition = _localPositionChildDefault;
                _attackTransform.GetChild(0).localRotation = _localRotationChildDefault;
                _attackTransform.GetChild(0).localScale = _localScaleChildDefault;

                if(_attackTransform.GetChild(0).childCount > 0)
                {
                    _attackTransform.GetChild(0).GetChild(0).localRotation = Quaternion.Euler(90, 0, 0);
                    _attackTransform.GetChild(0).GetChild(0).localPosition = _localChildChildPositionOrigin;
                }
            }
        }

        /// <summary>
        /// Slash driven by this component's own curve, timing and targeting fields; the data-driven
        /// overload below uses the attack data instead. The sweep is laid along the horizontal
        /// direction from Origin to the target. Its phases are: anticipate with appear blend,
        /// attack with trails, a disappear chosen by profile, and cleanup.
        /// </summary>
        protected override void SlashAttack(Vector3 position, Entity attackEntity)
        {
            _useTween = false;
            EndSequence(false);
            
            ResetDataChild();
            
            _activeTriggers.Clear();
            _activeTriggers.AddRange(triggers);
            
            // Only the horizontal part sets the direction; the height is then replaced with
            // attackYPosition.
            var dir = (position.ToPinnedY() - Origin.ToPinnedY()).normalized;
            position.y = attackYPosition;

            var targetPosition = position;
            if(targetingConfiguration.enableYPinning)
            {
                targetPosition.y = targetingConfiguration.pinYPosition;
            }

            var lookAtMirrorState = DetermineMirrorState();
            
            // Update mirror state
            _currentMirrorState = lookAtMirrorState;

            // Setup attack
            _attackPosGizmo = targetPosition;
            _followOrigin = Origin;
            _followTranslation = Vector3.zero;
            BeginAction();

            // Pulls the target back toward the attacker by the handle distance before the anchor
            // correction.
            targetPosition += -dir * curveConfiguration.handleAdjustmentDistance;
            
            // Random roll about the slash axis. Mirroring negates it and adds a half turn, so
            // mirrored slashes sweep from the other side.
            var rotationAngle = Random.Range(curveConfiguration.rotationRandomRange.x, curveConfiguration.rotationRandomRange.y);
            if (lookAtMirrorState)
            {
                rotationAngle *= -1;
            }
            
            var rotationRandomAngle = Quaternion.Euler(0, 0, rotationAngle);
            var additionalMirrorRotation = Quaternion.Euler(0,0,180);
            
            var finalMirrorRotation = lookAtMirrorState ? additionalMirrorRotation * rotationRandomAngle : rotationRandomAngle;
            
            // This first matrix has no roll and is used only to measure how far the curve's anchor
            // sample lands from the target on the ground plane. The target is then moved back by
            // that distance: if the anchor maps 2 units from the target, the target moves 2 units
            // along -dir.
            var xTrans = Matrix4x4.TRS(targetPosition + curveConfiguration.pivotTranslation, Quaternion.LookRotation(dir), Vector3.one);
            var anchor = slashCurve.Sample(curveConfiguration.anchorValue);
            var distanceToAnchor = Vector3.Distance(xTrans.MultiplyPoint3x4(anchor).ToPinnedY(), targetPosition.ToPinnedY());
            
            targetPosition += -dir * distanceToAnchor;
            var slashRot = Quaternion.LookRotation(dir) * finalMirrorRotation;
            
            // Rebuilt with the roll applied. Every later curve sample goes through this matrix.
            xTrans = Matrix4x4.TRS(targetPosition + curveConfiguration.pivotTranslation, slashRot, Vector3.one);
            var sourcePos = slashCurve.Sample(slashTimingProfile.anticipateStart);
            var lookTargetPos = slashLookAtCurve.Sample(slashTimingProfile.anticipateStart);
            var sourceWorldPos = xTrans.MultiplyPoint3x4(sourcePos);
            var lookSourceWorldPos = xTrans.MultiplyPoint3x4(lookTargetPos);
            // Initial facing points from the look-at sample toward the blade sample, then applies
            // the weapon's Z twist.
            var sourceRot = Quaternion.LookRotation(sourceWorldPos - lookSourceWorldPos) * Quaternion.Euler(0, 0, rotationWeaponAxisZ);
            
            _trailInfo = new WeaponTrailInfo
            {
                position = targetPosition,
                direction = dir,
                rotation = slashRot,
                pattern = TrailPattern.Curve
            };
            
            // The instance is shown at the start of the curve before the sequence runs.
            _attackTransform.position = sourceWorldPos;
            _attackTransform.rotation = sourceRot;
            _attackTransform.localScale = _defaultScale;
            _attackTransform.gameObject.SetActive(true);
            
            // The 0 set while the sequence is built below runs in this same call, so the material
            // is at 0 when the sequence starts.
            _weaponMaterial.SetFloat(DissolveIntensityID, 1);
            // Setup animation
            var slot = _mountingManager.GetSlot(_instancedItem);
            // Weight 1 is applied now and tweened to 0 during appear; a Fade disappear tweens it
            // back to 1.
            var blender = new ItemTransformBlend(_attackTransform, slot)
            {
                UpdateTarget = true
            };
            blender.Rebuild();
            blender.ApplyWeight(1);

            var anticipateSpeed = slashTimingProfile.anticipateSpeed;
            var attackSpeed = slashTimingProfile.attackSpeed;
            var disappearSpeed = slashTimingProfile.disappearSpeed;

            // Places the blade at curve parameter x. The up vector comes from a look-at sample
            // 0.05 away, taken behind instead of ahead once x reaches 0.95 so it stays inside the
            // curve. The subtraction order flips with it, so both cases give earlier minus later:
            // at x = 0.5 it is look(0.5) - look(0.55), at x = 0.97 it is look(0.92) - look(0.97).
            void UpdateAttackObjectPosition(float x)
            {
                var sourcePos = slashCurve.Sample(x);
                var sourceWorldPos = xTrans.MultiplyPoint3x4(sourcePos);

                var lookTargetPos = slashLookAtCurve.Sample(x);
                var lookAtSourceWorldPos = xTrans.MultiplyPoint3x4(lookTargetPos);

                var shiftTime = 0.05f;
                var lookShiftTargetPos = x >= 0.95f ? x - shiftTime : x + shiftTime;

                var nextLookTargetPos = slashLookAtCurve.Sample(lookShiftTargetPos);
                var nextLookAtSourceWorldPos = xTrans.MultiplyPoint3x4(nextLookTargetPos);
                var nextLookDirection = x >= 0.95f ? nextLookAtSourceWorldPos - lookAtSourceWorldPos : lookAtSourceWorldPos - nextLookAtSourceWorldPos;

                // The follow offset tracks Origin's drift only while anticipating. Once the attack
                // state begins it is frozen for the rest of the slash.
                if (slashFollowHero)
                {
                    if (_attackState == AttackState.Anticipate)
                    {
                        _followTranslation = Origin - _followOrigin;
                    }
                }

                _attackTransform.position = sourceWorldPos + _followTranslation;
                var sourceRot = Quaternion.LookRotation(sourceWorldPos - lookAtSourceWorldPos, nextLookDirection) * Quaternion.Euler(0, 0, rotationWeaponAxisZ);

                _attackTransform.rotation = sourceRot;
            }
            
            _sequence = DOTween.Sequence();

            // Tween mode eases the curve parameter from anticipateStart down to 0 without firing
            // triggers. Curve mode drives t from 0 to 1, fires time triggers and maps t through
            // anticipateCurve.
            if (slashTimingProfile.anticipateMode == TimingProfile.TimingMode.Tween)
            {
                _sequence.Append(DOTween.To(() => slashTimingProfile.anticipateStart, 
                    UpdateAttackObjectPosition, 
                    0f,
                    anticipateSpeed).SetEase(slashTimingProfile.anticipateEase));
            }
            else
            {
                _sequence.Append(DOTween.To(() => 0f, 
                    t =>
                    {
                        // Takes the first time trigger whose value lies in [t - 0.1, t]. Removing
                        // it makes it fire once; a trigger that falls more than 0.1 behind t
                        // without being picked is not fired in this phase.
                        var allTriggers = _activeTriggers.Find(x => x.triggerMode == AttackTrigger.AttackTriggerMode.Time && x.triggerNormalizedValue <= t && x.triggerNormalizedValue >= t - 0.1f);

                        if (allTriggers != null)
                        {
                            _activeTriggers.Remove(allTriggers);
                            if (attackBehavior != null && attackBehavior.IsBehaviorDefined(AttackBehaviorID.Trigger))
                            {
                                if (attackBehavior is FinalBossSwordWaveProjectileTriggerWeaponBehavior myAttack2)
                                {
                                    // The wave behaviour takes its duration and speed from the
                                    // boss's sword config before it fires, and keeps its own
                                    // values when no controller is set.
                                    myAttack2.Duration = _bossController != null ? _bossController.GetSwordSkillConfig().attack2Data.swordWaveSetup.duration : myAttack2.Duration;
                                    myAttack2.Speed = _bossController != null ? _bossController.GetSwordSkillConfig().attack2Data.swordWaveSetup.speed : myAttack2.Speed;
                                }
                    
                                attackBehavior.AttackTrigger(
                                    allTriggers,
                                    new AttackTriggerData
                                    {
                                        attackPosition = position + _followTranslation,
                                        attackDirection = dir,
                                        slashRotation = slashRot
                                    }
                                );
                            }
                        }
                        
                        UpdateAnimationCurveProgress(t);
                        
                        var expectedSourcePos = slashTimingProfile.anticipateCurve.Evaluate(t);

                        UpdateAttackObjectPosition(expectedSourcePos);
                    }, 
                    1,
                    anticipateSpeed));
            }

            var customAppearTime = slashTimingProfile.hasAppearFadeTime ? slashTimingProfile.appearFadeSpeed : slashTimingProfile.anticipateSpeed;
            _weaponMaterial.SetFloat(DissolveIntensityID, 0);
            // Join makes the appear blend run in parallel with the anticipate tween instead of
            // after it.
            _sequence.Join(blender.DoBlendWeight(1, 0, customAppearTime)
                .SetEase(slashTimingProfile.anticipateEase));
            // Runs between anticipate and attack. The trail origin is shifted by the follow offset
            // gathered during anticipation.
            _sequence.AppendCallback(() =>
            {
                BeginState(AttackState.Attack);
                _trailInfo.position += _followTranslation;
                TurnOnCastingEntity();
                ActivateTrails();
                PlayAttackSFX();
            });
            
            // The attack phase runs the curve parameter from 0 to 1. Curve mode also fires
            // triggers, through the same lookup as anticipation.
            if (slashTimingProfile.attackMode == TimingProfile.TimingMode.Tween)
            {
                _sequence.Append(DOTween.To(() => 0f, 
                    x =>
                    {
                        UpdateAttackObjectPosition(x);
                    }, 
                    1, 
                    attackSpeed)
                    .SetEase(slashTimingProfile.attackEase));
            }
            else
            {
                _sequence.Append(DOTween.To(() => 0f, t =>
                {
                    // This window has no lower bound, so any trigger already passed fires, though
                    // at most one per update.
                    var allTriggers = _activeTriggers.Find(x => x.triggerMode == AttackTrigger.AttackTriggerMode.Time && x.triggerNormalizedValue <= t);

                    if (allTriggers != null)
                    {
                        _activeTriggers.Remove(allTriggers);
                        if (attackBehavior != null && attackBehavior.IsBehaviorDefined(AttackBehaviorID.Trigger))
                        {
                            attackBehavior.AttackTrigger(
                                allTriggers,
                                new AttackTriggerData
                                {
                                    attackPosition = position + _followTranslation,
                                    attackDirection = dir,
                                    slashRotation = slashRot
                                }
                            );
                        }
                    }
                    
                    UpdateAnimationCurveProgress(t);
                    UpdateAttackObjectPosition(slashTimingProfile.attackCurve.Evaluate(t));
                }, 1, attackSpeed));
            }

            // Marks the attack state and moves straight on to DisappearAfter as the trails stop.
            _sequence.AppendCallback(() =>
            {
                BeginState(AttackState.Attack);
                StopTrails();
                BeginState(AttackState.DisappearAfter);
            });
            
            // ScaleDecrease and Both shrink the instance to zero, Dissolve tweens dissolve to 1,
            // and Fade blends back toward the slot. Any other type appends no disappear step.
            if(slashTimingProfile.disappearType == TimingProfile.EffectType.ScaleDecrease || slashTimingProfile.disappearType == TimingProfile.EffectType.Both)
            {
                _sequence.Append(_attackTransform.DOScale(Vector3.zero, slashTimingProfile.disappearSpeed)
                    .SetEase(slashTimingProfile.disappearEase));
            }
            else
            {
                if (slashTimingProfile.disappearType == TimingProfile.EffectType.Dissolve || slashTimingProfile.disappearType == TimingProfile.EffectType.ScaleDecrease)
                {
                    _sequence.Append(
                        _weaponMaterial.DOFloat(1, DissolveIntensityID, slashTimingProfile.disappearSpeed)
                            .SetEase(slashTimingProfile.disappearEase));
                }
                else if (slashTimingProfile.disappearType == TimingProfile.EffectType.Fade)
                {
                    _sequence.Append(
                        blender.DoBlendWeight(0, 1, slashTimingProfile.disappearSpeed)
                            .SetEase(slashTimingProfile.disappearEase));
                }
            }
            
            // Cleanup: hides the instance, zeroes the blend, restores the mounted item, and clears
            // _sequence so EndSequence sees no running attack.
            _sequence.AppendCallback(() =>
            {
                TurnOffEntities(true, true);
                blender.ApplyWeight(0);
                
                EndAction();

                _sequence = null;
            });
        }

        /// <summary>
        /// Data-driven slash that launches the sword wave. It follows the same steps as the slash
        /// above but reads curves and timing from attackData.swordWaveConfigure. It also raises
        /// collider damage and emission, plays the wave sound, aims wave triggers from the boss
        /// position, and restores damage and emission at the end.
        /// </summary>
        private void SlashAttack(FinalBossSwordWeaponAttackData attackData, Vector3 position)
        {
            _useTween = false;

            var profile = attackData.swordWaveConfigure.slashTimingProfile;
            var showItemDissolve = profile.disappearType == TimingProfile.EffectType.Dissolve;
            // Nonzero only for a Dissolve disappear. This value both shows the dissolve on the
            // mounted item and tells EndAction to skip the plain ShowItem.
            var duration = showItemDissolve ? profile.disappearSpeed : 0f;
            
            // Same wave setup as in the trigger callback of the other slash, but looked up on this
            // GameObject once, before the sequence is built.
            var myAttack2 = GetComponent<FinalBossSwordWaveProjectileTriggerWeaponBehavior>();
            if (myAttack2)
            {
                myAttack2.Duration = _bossController != null ? _bossController.GetSwordSkillConfig().attack2Data.swordWaveSetup.duration : myAttack2.Duration;
                myAttack2.Speed = _bossController != null ? _bossController.GetSwordSkillConfig().attack2Data.swordWaveSetup.speed : myAttack2.Speed;
            }
            
            if (_checkWeaponCollider != null)
            {
                // Skill 2 scaling: base 100 with a scaling of 0.25 gives 125 until the closing
                // callback restores 100.
                _checkWeaponCollider.Damage = _damage * (1f + _bossController.GetSwordSkillConfig().skillDamageScaling.skill2);
            }
            
            SetWeaponEmissionIntensity(1f);
            
            EndSequence(false);
            
            ResetDataChild();
            
            _activeTriggers.Clear();
            _activeTriggers.AddRange(triggers);
            
            var dir = (position.ToPinnedY() - Origin.ToPinnedY()).normalized;
            position.y = attackYPosition;

            var targetPosition = position;
            if(attackData.swordWaveConfigure.targetingConfiguration.enableYPinning)
            {
                targetPosition.y = attackData.swordWaveConfigure.targetingConfiguration.pinYPosition;
            }

            var lookAtMirrorState = DetermineMirrorState();
            
            // Update mirror state
            _currentMirrorState = lookAtMirrorState;

            // Setup attack
            _attackPosGizmo = targetPosition;
            _followOrigin = Origin;
            _followTranslation = Vector3.zero;
            BeginAction();
            // Resolved from the shared container on first use and reused afterwards.
            if (_soundPlayer == null)
                _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();    
            
            // Plays only when the boss data and its wave clip are present; the player may throttle
            // repeated plays.
            if (BossData != null && BossData.audioBundle.swordSlashWave != null)
            {
               _soundPlayer.PlayThrottledSFXSound(BossData.audioBundle.swordSlashWave);
            }
            
            targetPosition += -dir * attackData.swordWaveConfigure.curveConfiguration.handleAdjustmentDistance;
            
            var rotationAngle = Random.Range(attackData.swordWaveConfigure.curveConfiguration.rotationRandomRange.x, attackData.swordWaveConfigure.curveConfiguration.rotationRandomRange.y);
            if (lookAtMirrorState)
            {
                rotationAngle *= -1;
            }
            
            var rotationRandomAngle = Quaternion.Euler(0, 0, rotationAngle);
            var additionalMirrorRotation = Quaternion.Euler(0,0,180);
            
            var finalMirrorRotation = lookAtMirrorState ? additionalMirrorRotation * rotationRandomAngle : rotationRandomAngle;
            
            var xTrans = Matrix4x4.TRS(targetPosition + attackData.swordWaveConfigure.curveConfiguration.pivotTranslation, Quaternion.LookRotation(dir), Vector3.one);
            // The anchor is sampled from the component's slashCurve, while the motion below
            // samples the attack data's slashCurve.
            var anchor = slashCurve.Sample(attackData.swordWaveConfigure.curveConfiguration.anchorValue);
            var distanceToAnchor = Vector3.Distance(xTrans.MultiplyPoint3x4(anchor).ToPinnedY(), targetPosition.ToPinnedY());
            
            targetPosition += -dir * distanceToAnchor;
            var slashRot = Quaternion.LookRotation(dir) * finalMirrorRotation;
            
            xTrans = Matrix4x4.TRS(targetPosition + attackData.swordWaveConfigure.curveConfiguration.pivotTranslation, slashRot, Vector3.one);
            var sourcePos = attackData.swordWaveConfigure.slashCurve.Sample(profile.anticipateStart);
            var lookTargetPos = attackData.swordWaveConfigure.slashLookAtCurve.Sample(profile.anticipateStart);
            var sourceWorldPos = xTrans.MultiplyPoint3x4(sourcePos);
            var lookSourceWorldPos = xTrans.MultiplyPoint3x4(lookTargetPos);
            var sourceRot = Quaternion.LookRotation(sourceWorldPos - lookSourceWorldPos) * Quaternion.Euler(0, 0, attackData.swordWaveConfigure.rotationWeaponAxisZ);
            
            _trailInfo = new WeaponTrailInfo
            {
                position = targetPosition,
                direction = dir,
                rotation = slashRot,
                pattern = TrailPattern.Curve
            };
            
            _attackTransform.position = sourceWorldPos;
            _attackTransform.rotation = sourceRot;
            _attackTransform.localScale = _defaultScale;
            _attackTransform.gameObject.SetActive(true);
            
            _weaponMaterial.SetFloat(DissolveIntensityID, 1);
            
            // Setup animation
            var slot = _mountingManager.GetSlot(_instancedItem);
            var blender = new ItemTransformBlend(_attackTransform, slot)
            {
                UpdateTarget = true
            };
            blender.Rebuild();
            blender.ApplyWeight(1);

            var anticipateSpeed = attackData.swordWaveConfigure.slashTimingProfile.anticipateSpeed;
            var attackSpeed = attackData.swordWaveConfigure.slashTimingProfile.attackSpeed;
            var disappearSpeed = attackData.swordWaveConfigure.slashTimingProfile.disappearSpeed;

            void UpdateAttackObjectPosition(float x)
            {
                var sourcePos = attackData.swordWaveConfigure.slashCurve.Sample(x);
                var sourceWorldPos = xTrans.MultiplyPoint3x4(sourcePos);

                var lookTargetPos = attackData.swordWaveConfigure.slashLookAtCurve.Sample(x);
                var lookAtSourceWorldPos = xTrans.MultiplyPoint3x4(lookTargetPos);

                var shiftTime = 0.05f;
                var lookShiftTargetPos = x >= 0.95f ? x - shiftTime : x + shiftTime;

                var nextLookTargetPos = attackData.swordWaveConfigure.slashLookAtCurve.Sample(lookShiftTargetPos);
                var nextLookAtSourceWorldPos = xTrans.MultiplyPoint3x4(nextLookTargetPos);
                var nextLookDirection = x >= 0.95f ? nextLookAtSourceWorldPos - lookAtSourceWorldPos : lookAtSourceWorldPos - nextLookAtSourceWorldPos;

                if (attackData.swordWaveConfigure.slashFollowHero)
                {
                    if (_attackState == AttackState.Anticipate)
                    {
                        _followTranslation = Origin - _followOrigin;
                    }
                }

                _attackTransform.position = sourceWorldPos + _followTranslation;
                var sourceRot = Quaternion.LookRotation(sourceWorldPos - lookAtSourceWorldPos, nextLookDirection) * Quaternion.Euler(0, 0, attackData.swordWaveConfigure.rotationWeaponAxisZ);

                _attackTransform.rotation = sourceRot;
            }
            
            _sequence = DOTween.Sequence();

            if (profile.anticipateMode == TimingProfile.TimingMode.Tween)
            {
                _sequence.Append(DOTween.To(() => profile.anticipateStart, 
                    UpdateAttackObjectPosition, 
                    0f,
                    anticipateSpeed).SetEase(profile.anticipateEase));
            }
            else
            {
                _sequence.Append(DOTween.To(() => 0f, 
                    t =>
                    {
                        var allTriggers = _activeTriggers.Find(x => x.triggerMode == AttackTrigger.AttackTriggerMode.Time && x.triggerNormalizedValue <= t && x.triggerNormalizedValue >= t - 0.1f);

                        if (allTriggers != null)
                        {
                            _activeTriggers.Remove(allTriggers);
                            if (attackBehavior != null && attackBehavior.IsBehaviorDefined(AttackBehaviorID.Trigger))
                            {
                                // For the wave behaviour, this local dir and targetPosition shadow
                                // the outer ones. The wave is aimed along the ground-plane
                                // direction from the boss to the target and starts at ground
                                // height, with no follow offset applied.
                                if(attackBehavior is FinalBossSwordWaveProjectileTriggerWeaponBehavior)
                                {
                                   var dir = Vector3.Normalize(position.ToPinnedY() - _bossController.BossPosition.ToPinnedY());
                                   var targetPosition = new Vector3(position.x, 0, position.z);
                                   
                                    attackBehavior.AttackTrigger(
                                        allTriggers,
                                        new AttackTriggerData
                                        {
                                            attackPosition = targetPosition,
                                            attackDirection = dir,
                                            slashRotation = slashRot
                                        }
                                    ); 
                                }
                                else
                                {
                                    attackBehavior.AttackTrigger(
                                        allTriggers,
                                        new AttackTriggerData
                                        {
                                            attackPosition = position + _followTranslation,
                                            attackDirection = dir,
                                            slashRotation = slashRot
                                        }
                                    ); 
                                }
                               
                            }
                        }
                        
                        UpdateAnimationCurveProgress(t);
                        
                        var expectedSourcePos = attackData.swordWaveConfigure.slashTimingProfile.anticipateCurve.Evaluate(t);

                        UpdateAttackObjectPosition(expectedSourcePos);
                    }, 
                    1,
                    anticipateSpeed));
            }

            var customAppearTime = profile.hasAppearFadeTime ? profile.appearFadeSpeed : profile.anticipateSpeed;
            _weaponMaterial.SetFloat(DissolveIntensityID, 0);
            _sequence.Join(blender.DoBlendWeight(1, 0, customAppearTime)
                .SetEase(profile.anticipateEase));
            _sequence.AppendCallback(() =>
            {
                BeginState(AttackState.Attack);
                _trailInfo.position += _followTranslation;
                TurnOnCastingEntity();
                ActivateTrails();
                PlayAttackSFX();
            });
            
            if (profile.attackMode == TimingProfile.TimingMode.Tween)
            {
                _sequence.Append(DOTween.To(() => 0f, 
                    x =>
                    {
                        UpdateAttackObjectPosition(x);
                    }, 
                    1, 
                    attackSpeed)
                    .SetEase(profile.attackEase));
            }
            else
            {
                _sequence.Append(DOTween.To(() => 0f, t =>
                {
                    var allTriggers = _activeTriggers.Find(x => x.triggerMode == AttackTrigger.AttackTriggerMode.Time && x.triggerNormalizedValue <= t);

                    if (allTriggers != null)
                    {
                        _activeTriggers.Remove(allTriggers);
                        if (attackBehavior != null && attackBehavior.IsBehaviorDefined(AttackBehaviorID.Trigger))
                        {
                            if(attackBehavior is FinalBossSwordWaveProjectileTriggerWeaponBehavior)
                            {
                                var dir = Vector3.Normalize(position.ToPinnedY() - _bossController.BossPosition.ToPinnedY());
                                var targetPosition = new Vector3(position.x, 0, position.z);
                                   
                                attackBehavior.AttackTrigger(
                                    allTriggers,
                                    new AttackTriggerData
                                    {
                                        attackPosition = targetPosition,
                                        attackDirection = dir,
                                        slashRotation = slashRot
                                    }
                                ); 
                            }
                            else
                            {
                                attackBehavior.AttackTrigger(
                                    allTriggers,
                                    new AttackTriggerData
                                    {
                                        attackPosition = position + _followTranslation,
                                        attackDirection = dir,
                                        slashRotation = slashRot
                                    }
                                ); 
                            }
                        }
                    }
                    
                    UpdateAnimationCurveProgress(t);
                    UpdateAttackObjectPosition(profile.attackCurve.Evaluate(t));
                }, 1, attackSpeed));
            }

            _sequence.AppendCallback(() =>
            {
                BeginState(AttackState.Attack);
                StopTrails();
                BeginState(AttackState.DisappearAfter);
            });
            
            if(profile.disappearType == TimingProfile.EffectType.ScaleDecrease || profile.disappearType == TimingProfile.EffectType.Both)
            {
                _sequence.Append(_attackTransform.DOScale(Vector3.zero, profile.disappearSpeed)
                    .SetEase(profile.disappearEase));
            }
            else
            {
                if (profile.disappearType == TimingProfile.EffectType.Dissolve || profile.disappearType == TimingProfile.EffectType.ScaleDecrease)
                {
                    _sequence.Append(
                        _weaponMaterial.DOFloat(1, DissolveIntensityID, profile.disappearSpeed)
                            .SetEase(profile.disappearEase)
                            .OnStart(() =>
                            {
                                // Starts the dissolve on the mounted item together with the
                                // instance's dissolve. Because duration is positive here,
                                // EndAction skips the plain ShowItem.
                                if (showItemDissolve && duration > 0f)
                                {
                                    _mountingManager.ShowItemDissolve(_instancedItem, duration);
                                }
                            }));
                }
                else if (profile.disappearType == TimingProfile.EffectType.Fade)
                {
                    _sequence.Append(
                        blender.DoBlendWeight(0, 1, profile.disappearSpeed)
                            .SetEase(profile.disappearEase));
                }
            }
            
            // Restores the base damage and the emission level read at creation before handing back
            // to the mount.
            _sequence.AppendCallback(() =>
            {
                
                if (_checkWeaponCollider != null)
                {
                    _checkWeaponCollider.Damage = _damage;
                }
                
                SetWeaponEmissionIntensity(_emissionIntensityOrigin);

                TurnOffEntities(true, true);
                blender.ApplyWeight(0);
                
                EndAction(showItemDissolve, duration);

                _sequence = null;
            });
        }

        /// <summary>
        /// Straight thrust from the provider's temporary anchor to the given point, using the tween
        /// timing profile. The appear blend runs alongside the move to the anticipation point. A
        /// move to the target with trails follows, then a blend back to the slot. The base helper
        /// ThrustAttackPreparation gives the anticipation point.
        /// </summary>
        protected override void ThrustAttack(Vector3 position, float range = 0f)
        {
            _useTween = false;
            var profile = timingProfile.tween;
            var showItemDissolve = profile.disappearType == TimingProfile.EffectType.Dissolve;
            // A positive duration here makes EndAction leave the mounted item to its dissolve
            // instead of calling ShowItem.
            var duration = showItemDissolve ? timingProfile.tween.disappearSpeed : 0f;
            
            EndSequence(false);
            
            ResetDataChild();
            
            
            position.y = attackYPosition;

            // Setup attack
            _attackPosGizmo = position;
            _followOrigin = Origin;
            BeginAction();
            
            // Setup animation
            var sourcePos = _anchorProvider.GetTemporaryAnchor(1);
            var targetPosition = position;
            ThrustAttackPreparation(sourcePos, targetPosition, out var anticipatePos);

            _trailInfo = new WeaponTrailInfo
            {
                position = targetPosition,
                direction = targetPosition - sourcePos,
                rotation = _attackTransform.rotation,
                pattern = TrailPattern.Straight
            };
            
            _weaponMaterial.SetFloat(DissolveIntensityID, 0f);
            
            var slot = _mountingManager.GetSlot(_instancedItem);
            var blender = new ItemTransformBlend(_attackTransform, slot)
            {
                UpdateTarget = true
            };
            blender.Rebuild();
            blender.ApplyWeight(1);

            var appearSpeed = profile.appearSpeed;
            var attackSpeed = profile.attackSpeed;
            var disappearSpeed = profile.disappearSpeed;
            
            _sequence = DOTween.Sequence();

            // Appear
            _sequence.Append(blender.DoBlendWeight(1, 0, profile.appearSpeed).SetEase(profile.appearEase));
            // When following, both ends of the lerp are shifted by Origin's drift since
            // BeginAction, and the blade keeps aiming at the fixed target. The move lasts 0.02 s
            // less than the blend: an appearSpeed of 0.3 gives 0.28.
            if (_followHero)
            {
                _sequence.Join(DOTween.To(() => 0f, 
                    t =>
                    {
                        var tweenAnticipatePos = anticipatePos + (Origin - _followOrigin);
                        var tweenSourcePos = Vector3.Lerp(sourcePos + (Origin - _followOrigin), tweenAnticipatePos, t);
                        
                        _attackTransform.position = tweenSourcePos;
                        var dir = (targetPosition - tweenSourcePos).normalized;
                        _attackTransform.transform.rotation = Quaternion.LookRotation(dir, Vector3.up) * Quaternion.Euler(0,0,rotationWeaponAxisZ);
                        
                        _trailInfo.position = _attackTransform.position;
                        _trailInfo.rotation = _attackTransform.rotation;
                        _trailInfo.direction = dir;

                        UpdateAttackProgress(t);
                    }, 
                    1,
                    appearSpeed - 0.02f).SetEase(profile.anticipateEase));
            }
            else
            {
                _sequence.Join(_attackTransform.DOMove(anticipatePos, appearSpeed - 0.02f).SetEase(profile.anticipateEase));
            }
            // Callbacks on the attack move start the trails and sound, copy the blade pose into
            // the trail info on each update, and stop the trails when it ends.
            _sequence.Append(_attackTransform.DOMove(targetPosition, attackSpeed).OnStart(() =>
            {
                TurnOnCastingEntity();
                ActivateTrails();
                PlayAttackSFX();
            }).OnUpdate(() =>
            {
                _trailInfo.position = _attackTransform.position;
                _trailInfo.rotation = _attackTransform.rotation;
                UpdateAttackProgress(0);
            }).OnComplete(() =>
            {
                StopTrails();
                TurnOffEntities(false, true);
            }).SetEase(profile.attackEase));
            
            // Disappear
            _sequence.Append(blender.DoBlendWeight(0, 1, profile.disappearSpeed).SetEase(profile.disappearEase));
            // Hides the instance, passes the dissolve state to EndAction and releases _sequence.
            _sequence.AppendCallback(() =>
            {
                TurnOffEntities(true, true);
                blender.ApplyWeight(0);
                EndAction(showItemDissolve, duration);

                _sequence = null;
            });
        }

        /// <summary>
        /// Thrust aimed from the boss's top anchor toward the target, pushed on until the blade tip
        /// hits ground inside the level layout, where it stops and shakes. The aim point is 20
        /// units along that direction: from (0,5,0) toward (3,1,0) the unit vector is (0.6,-0.8,0),
        /// which gives (12,-11,0). The sequence appears, thrusts, disappears by profile, then
        /// restores scale.
        /// </summary>
        private void BossThrustFollowDirection(Vector3 targetPosition, FinalBossSwordWeaponAttackData attackData)
        {
            _useTween = false;
            var profile = attackData.swordThrustData.swordThrustTiming;
            var showItemDissolve = profile.disappearType == TimingProfile.EffectType.Dissolve;
            var duration = showItemDissolve ? profile.disappearSpeed : 0f;

            EndSequence(false);
            
            ResetDataChild();

            var sourcePos = _anchoringManager.GetTemporaryAnchorTop(1);

            var toTargetPosition = Vector3.Normalize(targetPosition - sourcePos);
            var position = sourcePos + (toTargetPosition * 20);
            _attackPosGizmo = position;
            _followOrigin = Origin;
            BeginAction();

            ThrustAttackPreparation(sourcePos, position, out Vector3 anticipatePos);

            _trailInfo = new WeaponTrailInfo
            {
                position = position,
                direction = position - sourcePos,
                rotation = _attackTransform.rotation,
                pattern = TrailPattern.Straight
            };
            
            _weaponMaterial.SetFloat(DissolveIntensityID, 0f);
            
            var slot = _mountingManager.GetSlot(_instancedItem);
            var blender = new ItemTransformBlend(_attackTransform, slot)
            {
                UpdateTarget = true
            };
            blender.Rebuild();
            blender.ApplyWeight(1);

            _sequence = DOTween.Sequence();

            // Appear
            _sequence.Append(blender.DoBlendWeight(1, 0, profile.appearSpeed).SetEase(profile.appearEase));
            if (_followHero)
            {
                _sequence.Join(DOTween.To(() => 0f, 
                    t =>
                    {
                        var tweenAnticipatePos = anticipatePos + (Origin - _followOrigin);
                        var tweenSourcePos = Vector3.Lerp(sourcePos + (Origin - _followOrigin), tweenAnticipatePos, t);
                        _attackTransform.position = tweenSourcePos;

                        var dir = (position - tweenSourcePos).normalized;
                        _attackTransform.transform.rotation = Quaternion.LookRotation(dir, Vector3.up) * Quaternion.Euler(0,0,rotationWeaponAxisZ);
                        
                        _trailInfo.position = _attackTransform.position;
                        _trailInfo.rotation = _attackTransform.rotation;
                        _trailInfo.direction = dir;

                        UpdateAttackProgress(t);
                    }, 
                    1,
                    profile.appearSpeed - 0.02f).SetEase(profile.anticipateEase));
            }
            else
            {
                _sequence.Join(_attackTransform.DOMove(anticipatePos, profile.appearSpeed - 0.02f).SetEase(profile.anticipateEase));
            }

            // Flags shared by the update and completion callbacks, so the shake and the trail stop
            // each happen once.
            var shakeSword = false;
            var activeTrail = false;

            // Reads shake settings from attack1Data and shakes the first child of the instance;
            // ResetDataChild undoes that rotation on the next attack.
            void ShakeSword()
            {
                var shakeDuration = _bossController.GetSwordSkillConfig().attack1Data.shakeDuration;
                var strength = _bossController.GetSwordSkillConfig().attack1Data.strength;
                var vibrato = _bossController.GetSwordSkillConfig().attack1Data.vibrato;
                var randomness = _bossController.GetSwordSkillConfig().attack1Data.randomness;
                var fadeOut = _bossController.GetSwordSkillConfig().attack1Data.fadeOut;

                // The shake runs as its own tween, because a sequence that is already playing
                // cannot take new tweens.
                _attackTransform.GetChild(0)
                    .DOShakeRotation(shakeDuration, strength, vibrato, randomness, fadeOut, ShakeRandomnessMode.Full)
                    .SetEase(_bossController.GetSwordSkillConfig().attack1Data.weaponShakeEase);
            }
            
            if (_levelLayoutProvider == null)
                _levelLayoutProvider = CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>();
            
            // Drives t from 0 to 1.5 over durationThrust with OutQuad. Each update adds toDir *
            // attackSpeed * t to the position, so the step grows as t grows: at speed 2 and t 0.5
            // each update moves 1 unit. While the tip is above ground or outside the layout it
            // keeps moving. Below ground inside the layout, the blade is snapped so the tip sits
            // at height 0, the case the last branch handles.
            _sequence.Append(DOTween.To(() => 0f, 
                    t =>
                    {
                        var toDir = _attackTransform.rotation * Vector3.forward;
                        var tipPosition = _attackTransform.position + toDir * _bossController.GetSwordSkillConfig().attack1Data.swordTipLenght;
                        
                        if (tipPosition.y > 0 || !_levelLayoutProvider.IsWithinLevelLayout(tipPosition))
                        {
                            _attackTransform.position += toDir * _bossController.GetSwordSkillConfig().attack1Data.attackSpeed * t;
                            
                            _trailInfo.position = _attackTransform.position;
                            _trailInfo.rotation = _attackTransform.rotation;

                            UpdateAttackProgress(0);
                        }
                        else if(tipPosition.y < 0 && _levelLayoutProvider.IsWithinLevelLayout(tipPosition))
                        {
                            _attackTransform.position =new Vector3(tipPosition.x, 0, tipPosition.z) - toDir * _bossController.GetSwordSkillConfig().attack1Data.swordTipLenght;
                        }
                        else if (tipPosition.y == 0 && _levelLayoutProvider.IsWithinLevelLayout(tipPosition))
                        {
                            // Tip at ground height: the blade is held in place, shaken once, its
                            // trail stopped and its hit check disabled.
                            _attackTransform.position = new Vector3(tipPosition.x, 0, tipPosition.z) - toDir * _bossController.GetSwordSkillConfig().attack1Data.swordTipLenght;
                            
                            if (!shakeSword)
                            {
                                ShakeSword();
                                shakeSword = true;
                            }
                            
                            if (activeTrail)
                            {
                                StopTrails();
                                activeTrail = false;
                            }

                            if (_checkWeaponCollider != null && _checkWeaponCollider.CheckCollider)
                            {
                                _checkWeaponCollider.CheckCollider = false;
                            }
                        }
                    }, 
                    1.5f,
                    _bossController.GetSwordSkillConfig().attack1Data.durationThrust).SetEase(Ease.OutQuad).OnStart(() =>
                {
                    _attackState = AttackState.Attack;
                    TurnOnCastingEntity();
                    ActivateTrails();
                    activeTrail = true;
                    PlayAttackSFX();
                    
                    if (_checkWeaponCollider != null && !_checkWeaponCollider.CheckCollider)
                    {
                        _checkWeaponCollider.CheckCollider = true;
                    }
                })
                .OnComplete(() =>
                {
                    
                    if (activeTrail)
                    {
                        StopTrails();
                        activeTrail = false;
                    }

                    if (!shakeSword)
                    {
                        ShakeSword();
                        shakeSword = true;
                    }
                    
                    if (_checkWeaponCollider != null && _checkWeaponCollider.CheckCollider)
                    {
                        _checkWeaponCollider.CheckCollider = false;
                    }
                    
                    
                    TurnOffEntities(false, true);
                }));

            // Captured while the sequence is being built, so the closing callback can undo a
            // ScaleDecrease or Both shrink.
            _scaleOrigin = _attackTransform.localScale;
            // Disappear
            if (profile.disappearType == TimingProfile.EffectType.ScaleDecrease || profile.disappearType == TimingProfile.EffectType.Both)
            {
                _scaleOrigin = _attackTransform.localScale;
                _sequence.Append(_attackTransform.DOScale(Vector3.zero, profile.disappearSpeed)
                    .SetEase(profile.disappearEase));
            }
            else
            {
                if (profile.disappearType == TimingProfile.EffectType.Dissolve || profile.disappearType == TimingProfile.EffectType.ScaleDecrease)
                {
                    _sequence.Append(
                        _weaponMaterial.DOFloat(1, DissolveIntensityID, profile.disappearSpeed)
                            .SetEase(profile.disappearEase)
                            .OnStart(() =>
                            {
                                if (showItemDissolve && duration > 0f)
                                {
                                    _mountingManager.ShowItemDissolve(_instancedItem, duration);
                                }
                            }));
                }
                else if (profile.disappearType == TimingProfile.EffectType.Fade)
                {
                    _sequence.Append(
                        blender.DoBlendWeight(0, 1, profile.disappearSpeed)
                            .SetEase(profile.disappearEase));
                }
            }
            
            _sequence.AppendCallback(() =>
            {
                _attackTransform.localScale = _scaleOrigin;
                TurnOffEntities(true, true);
                blender.ApplyWeight(0);
                // Set just before EndAction so ShowItem is called with the tween flag.
                _useTween = true;

                EndAction(showItemDissolve, duration);

                _sequence = null;
            });
        }
        
        /// <summary>
        /// First half of a split thrust: the same setup, aim and appear as
        /// BossThrustFollowDirection, with no attack or disappear step. When it ends, only
        /// _sequence is cleared. The instance stays out, the mounted item hidden and _isInAction
        /// true until BossThrustFollowDirection2End runs.
        /// </summary>
        private void BossThrustFollowDirection2Start(Vector3 targetPosition, FinalBossSwordWeaponAttackData attackData)
        {
            _useTween = false;
            var profile = attackData.swordThrustData.swordThrustTiming;


            EndSequence(false);

            ResetDataChild();

            var sourcePos = _anchoringManager.GetTemporaryAnchorTop(1);

            var toTargetPosition = Vector3.Normalize(targetPosition - sourcePos);
            var position = sourcePos + (toTargetPosition * 20);
            _attackPosGizmo = position;
            _followOrigin = Origin;
            BeginAction();

            ThrustAttackPreparation(sourcePos, position, out Vector3 anticipatePos);

            _trailInfo = new WeaponTrailInfo
            {
                position = position,
                direction = position - sourcePos,
                rotation = _attackTransform.rotation,
                pattern = TrailPattern.Straight
            };
            
            _weaponMaterial.SetFloat(DissolveIntensityID, 0f);
            
            var slot = _mountingManager.GetSlot(_instancedItem);
            var blender = new ItemTransformBlend(_attackTransform, slot)
            {
                UpdateTarget = true
            };
            blender.Rebuild();
            blender.ApplyWeight(1);

            _sequence = DOTween.Sequence();

            // Appear
            _sequence.Append(blender.DoBlendWeight(1, 0, profile.appearSpeed).SetEase(profile.appearEase));
            if (_followHero)
            {
                _sequence.Join(DOTween.To(() => 0f, 
                    t =>
                    {
                        var tweenAnticipatePos = anticipatePos + (Origin - _followOrigin);
                        var tweenSourcePos = Vector3.Lerp(sourcePos + (Origin - _followOrigin), tweenAnticipatePos, t);
                        _attackTransform.position = tweenSourcePos;

                        var dir = (position - tweenSourcePos).normalized;
                        _attackTransform.transform.rotation = Quaternion.LookRotation(dir, Vector3.up) * Quaternion.Euler(0,0,rotationWeaponAxisZ);
                        
                        _trailInfo.position = _attackTransform.position;
                        _trailInfo.rotation = _attackTransform.rotation;
                        _trailInfo.direction = dir;

                        UpdateAttackProgress(t);
                    }, 
                    1,
                    profile.appearSpeed - 0.02f).SetEase(profile.anticipateEase));
            }
            else
            {
                _sequence.Join(_attackTransform.DOMove(anticipatePos, profile.appearSpeed - 0.02f).SetEase(profile.anticipateEase));
            }
            
            _sequence.AppendCallback(() =>
            {
                _sequence = null;
            });
        }
        
        /// <summary>
        /// Second half of the split thrust. It calls neither EndSequence, ResetDataChild nor
        /// BeginAction, and plays only the disappear from wherever the instance was left. It then
        /// restores scale, sets _useTween and hands back to the mounted item.
        /// </summary>
        private void BossThrustFollowDirection2End(Vector3 targetPosition, FinalBossSwordWeaponAttackData attackData)
        {
            var profile = attackData.swordThrustData.swordThrustTiming;
            var showItemDissolve = profile.disappearType == TimingProfile.EffectType.Dissolve;
            var duration = showItemDissolve ? profile.disappearSpeed : 0f;
            
            var slot = _mountingManager.GetSlot(_instancedItem);
            var blender = new ItemTransformBlend(_attackTransform, slot)
            {
                UpdateTarget = true
            };
            // Rebuilt without applying a weight, so the instance keeps its current pose until a
            // Fade disappear starts blending.
            blender.Rebuild();
            
            _sequence = DOTween.Sequence();
            _scaleOrigin = _attackTransform.localScale;
            // Disappear
            if (profile.disappearType == TimingProfile.EffectType.ScaleDecrease || profile.disappearType == TimingProfile.EffectType.Both)
            {
                _scaleOrigin = _attackTransform.localScale;
                _sequence.Append(_attackTransform.DOScale(Vector3.zero, profile.disappearSpeed)
                    .SetEase(profile.disappearEase));
            }
            else
            {
                if (profile.disappearType == TimingProfile.EffectType.Dissolve || profile.disappearType == TimingProfile.EffectType.ScaleDecrease)
                {
                    _sequence.Append(
                        _weaponMaterial.DOFloat(1, DissolveIntensityID, profile.disappearSpeed)
                            .SetEase(profile.disappearEase)
                            .OnStart(() =>
                            {
                                if (showItemDissolve && duration > 0f)
                                {
                                    _mountingManager.ShowItemDissolve(_instancedItem, duration);
                                }
                            }));
                }
                else if (profile.disappearType == TimingProfile.EffectType.Fade)
                {
                    _sequence.Append(
                        blender.DoBlendWeight(0, 1, profile.disappearSpeed)
                            .SetEase(profile.disappearEase));
                }
            }
            
            _sequence.AppendCallback(() =>
            {
                _attackTransform.localScale = _scaleOrigin;
                TurnOffEntities(true, true);
                blender.ApplyWeight(0);
                _useTween = true;
                
                EndAction(showItemDissolve, duration);

                _sequence = null;
            });
        }
        
        
        /// <summary>
        /// Spins the sword around the boss. It starts at the boss's ground position raised to
        /// yPosition and offset by direction * radius: with the boss at (10,0,5), y 2, direction
        /// (1,0,0) and radius 3 it starts at (13,2,5). The sword then orbits the boss with a
        /// growing radius while its hit check is on, disappears by profile, and ends at base
        /// damage.
        /// </summary>
        private void BossGyrateAttack(FinalBossSwordWeaponAttackData attackData)
        {
            _useTween = false;
            var profile = attackData.gyrateTimingProfile;
            var showItemDissolve = profile.disappearType == TimingProfile.EffectType.Dissolve;
            var duration = showItemDissolve ? profile.disappearSpeed : 0f;

            // Passes true, so the earlier sequence is completed rather than dropped before the
            // spin starts.
            EndSequence(true);
            
            ResetDataChild();
            
            var targetPos = new Vector3(_bossController.BossPosition.x, attackData.yPosition, _bossController.BossPosition.z) + attackData.direction * attackData.radius;
            
            if (_checkWeaponCollider != null)
            {
                _checkWeaponCollider.Damage = _damage * (1f + _bossController.GetSwordSkillConfig().skillDamageScaling.skill3);
            }
            
            SetWeaponEmissionIntensity(1f);
            
            BeginAction();

            // Both points go through a rotation about the vertical axis, and they differ only in
            // height. The blade therefore points straight down whenever yPosition is above 0.
            var rot = Quaternion.LookRotation(Vector3.left);
            var xTrans = Matrix4x4.TRS(targetPos, rot, Vector3.one);
            
            var sourcePos2 = targetPos;
            var sourcePos3 = new Vector3(targetPos.x, 0, targetPos.z);

            var sourceWorldPos2 = xTrans.MultiplyPoint3x4(sourcePos2);
            var lookAtSourceWorldPos2 = xTrans.MultiplyPoint3x4(sourcePos3);
            var sourceRot2 = Quaternion.LookRotation(lookAtSourceWorldPos2 - sourceWorldPos2) * Quaternion.Euler(0, 0, rotationWeaponAxisZ);
            
            _attackTransform.position = sourcePos2;
            _attackTransform.rotation = sourceRot2;
            _attackTransform.localScale = _defaultScale;
            _attackTransform.gameObject.SetActive(true);
            
            _weaponMaterial.SetFloat(DissolveIntensityID, 1);
            
            var slot = _mountingManager.GetSlot(_instancedItem);
            var blender = new ItemTransformBlend(_attackTransform, slot)
            {
                UpdateTarget = true
            };
            blender.Rebuild();
            blender.ApplyWeight(1);
            
            
            _sequence = DOTween.Sequence();

            // The sequence is still empty here, so Join places the appear blend at time 0.
            var customAppearTime = profile.hasAppearFadeTime ? profile.appearFadeSpeed : profile.anticipateSpeed;
            _weaponMaterial.SetFloat(DissolveIntensityID, 0);
            _sequence.Join(blender.DoBlendWeight(1, 0, customAppearTime)
                .SetEase(profile.anticipateEase));
            
            // Orbit state shared with the update callback: the current ground-plane direction from
            // the boss, the extra radius gained so far, and the starting radius.
            var oldDirection = Vector3.Normalize(_attackTransform.position.ToPinnedY() - _bossController.BossPosition.ToPinnedY());
            var radiusAdd = 0f;
            var distanceOrigin = Vector3.Distance(_attackTransform.position.ToPinnedY(), _bossController.BossPosition.ToPinnedY());
            
            // The tween value is not used; this step only gives the spin a duration and an ease
            // for OnUpdate. Each update rotates the direction by speedRotate degrees about the
            // vertical axis, so the spin rate follows the frame rate: 5 degrees at 60 updates per
            // second is 300 degrees per second.
            _sequence.Append(DOTween.To(() => 0f, 
                    (value) =>
                    {
                        value = 0;
                    }, 
                    1, 
                    profile.durationRotate)
                .OnStart(() =>
                {
                    if (_checkWeaponCollider != null && !_checkWeaponCollider.CheckCollider)
                    {
                        _checkWeaponCollider.CheckCollider = true;
                    }
                    
                    // The child named GreatSword_AfterImage is enabled for the spin and disabled
                    // again in the closing callback, if it exists.
                    var firstTranslateWrapper = _attackTransform.FindDeepChild("GreatSword_AfterImage");
                    if (firstTranslateWrapper != null)
                    {
                        firstTranslateWrapper.gameObject.SetActive(true);
                    }
                })
                .OnUpdate(() =>
                    {
                        // The orbit centre follows the boss on every update at the starting
                        // height.
                        var targetPosition = new Vector3(_bossController.BossPosition.x, targetPos.y, _bossController.BossPosition.z);
                        var newDirection = Quaternion.Euler(0f, profile.speedRotate, 0f) * oldDirection;
                        _attackTransform.position = targetPosition + Vector3.Normalize(newDirection) * (distanceOrigin + radiusAdd);

                        oldDirection = Vector3.Normalize(_attackTransform.position.ToPinnedY() - _bossController.BossPosition.ToPinnedY());
                        // The radius grows by radiusAddPerDeltaTime per second only while the
                        // sword is within maxRadiusGyrateWeapon. It can therefore pass that limit
                        // by one step and then stay there.
                        if (Vector3.Distance(_attackTransform.position.ToPinnedY(), _bossController.BossPosition.ToPinnedY()) <= attackData.maxRadiusGyrateWeapon)
                        {
                            radiusAdd += attackData.radiusAddPerDeltaTime * Time.deltaTime;
                        }
                    }
                ).SetEase(profile.rotateEase));
            
            if (profile.disappearType == TimingProfile.EffectType.ScaleDecrease || profile.disappearType == TimingProfile.EffectType.Both)
            {
                _sequence.Append(_attackTransform.DOScale(Vector3.zero, profile.disappearSpeed)
                    .SetEase(profile.disappearEase)
                    );
            }
            else
            {
                if (profile.disappearType == TimingProfile.EffectType.Dissolve || profile.disappearType == TimingProfile.EffectType.ScaleDecrease)
                {
                    _sequence.Append(
                        _weaponMaterial.DOFloat(1, DissolveIntensityID, profile.disappearSpeed)
                            .SetEase(profile.disappearEase)
                            .OnStart(() =>
                            {
                                if (showItemDissolve && duration > 0f)
                                {
                                    _mountingManager.ShowItemDissolve(_instancedItem, duration);
                                    
                                    if (_checkWeaponCollider != null && _checkWeaponCollider.CheckCollider)
                                    {
                                        _checkWeaponCollider.CheckCollider = false;
                                    }
                                }
                            }));
                }
                else if (profile.disappearType == TimingProfile.EffectType.Fade)
                {
                    _sequence.Append(
                        blender.DoBlendWeight(0, 1, profile.disappearSpeed)
                            .SetEase(profile.disappearEase));
                }
            }
            
            // EndAction runs before the collider check and after-image are cleared, so both are
            // reset even when EndAction skipped ShowItem for a dissolve.
            _sequence.AppendCallback(() =>
            {
                TurnOffEntities(true, true);
                blender.ApplyWeight(0);
                
                EndAction(showItemDissolve, duration);
                
                if (_checkWeaponCollider != null && _checkWeaponCollider.CheckCollider)
                {
                    _checkWeaponCollider.CheckCollider = false;
                }
                
                var firstTranslateWrapper = _attackTransform.FindDeepChild("GreatSword_AfterImage");
                if (firstTranslateWrapper != null)
                {
                    firstTranslateWrapper.gameObject.SetActive(false);
                }

                if (_checkWeaponCollider != null)
                {
                    // At the end of the spin, damage returns to the base value and emission stays
                    // at 1. Unlike the slash, the base emission is not restored here.
                    _checkWeaponCollider.Damage = _damage;
                }
                
                SetWeaponEmissionIntensity(1f);
                
                _sequence = null;
            });
            
        }
        
        /// <summary>
        /// Charge with the sword held at an offset from the boss, rotated with it. This component's
        /// own transform is moved to that point, and the instance copies its position and the
        /// boss's facing on every update. When the charge ends, the saved local position is put
        /// back.
        /// </summary>
        public void BossChargeWithWeapon(FinalBossSwordWeaponAttackData attackData)
        {
            _useTween = false;
            var profile = attackData.attackChargeData.attackChargeTiming;
            var showItemDissolve = profile.disappearType == TimingProfile.EffectType.Dissolve;
            var duration = showItemDissolve ? profile.disappearSpeed : 0f;

            // Completes, rather than drops, any sequence still running before the charge moves
            // this transform.
            EndSequence(true);
            
            ResetDataChild();
            
            var pos = _bossController.BossPosition + _bossController.BossRotation * attackData.attackChargeData.anchorPosition;
            var rot = Quaternion.LookRotation(_bossController.BossRotation * Vector3.forward);

            if (_checkWeaponCollider != null)
            {
                _checkWeaponCollider.Damage = _damage * (1f + _bossController.GetSwordSkillConfig().skillDamageScaling.skill4);
            }
            
            SetWeaponEmissionIntensity(1f);

            BeginAction();

            // Saved before the transform is moved so the closing callback and EndSequence can undo
            // the move.
            _localPositionOrigin = transform.localPosition;

            transform.position = pos;
            _attackTransform.position = pos;
            _attackTransform.rotation = rot;
            _attackTransform.localScale = _defaultScale;
            _attackTransform.gameObject.SetActive(true);

            _weaponMaterial.SetFloat(DissolveIntensityID, 1);

            var slot = _mountingManager.GetSlot(_instancedItem);
            var blender = new ItemTransformBlend(_attackTransform, slot)
            {
                UpdateTarget = true
            };
            blender.Rebuild();
            blender.ApplyWeight(1);

            _sequence = DOTween.Sequence();

            var customAppearTime = profile.hasAppearFadeTime ? profile.appearFadeSpeed : profile.anticipateSpeed;
            _weaponMaterial.SetFloat(DissolveIntensityID, 0);
            _sequence.Append(blender.DoBlendWeight(1, 0, customAppearTime)
                .SetEase(profile.anticipateEase));

            var posWorld = pos + _bossController.BossRotation * Vector3.forward;
            _trailInfo = new WeaponTrailInfo
            {
                position = posWorld,
                direction = posWorld - pos,
                rotation = _attackTransform.rotation,
                pattern = TrailPattern.Straight
            }; 
            
            // A wait that starts the trails when it ends. The tracking tween is joined to it, so
            // both begin after the appear blend. With appear 0.2, delay 0.5 and charge 1.0, the
            // wait lasts 0.3 and tracking 1.3, so the trails run from 0.5 s to 1.5 s into the
            // sequence.
            _sequence.Append(DOTween.To(
                () => 0f,
                (value) =>
                {
                    value = 0;
                },
                1,
                attackData.attackChargeData.delayBeforeCharge - customAppearTime).OnComplete((() =>
            {
                ActivateTrails();
            })));

            _sequence.Join(DOTween.To(() => 0f, 
                    (value) =>
                    {
                        // Copies this transform's position and the boss's current facing to the
                        // instance, and aims the trail the same way.
                        _attackTransform.position = transform.position;
                        _attackTransform.rotation = Quaternion.LookRotation(_bossController.BossRotation * Vector3.forward);

                        UpdateAttackProgress(value);
                        
                        _trailInfo.position = _attackTransform.position;
                        _trailInfo.rotation = _attackTransform.rotation;
                        _trailInfo.direction = _attackTransform.rotation * Vector3.forward;
                        
                    }, 
                    1, 
                    attackData.attackChargeData.delayBeforeCharge - customAppearTime + attackData.attackChargeData.durationCharge).OnComplete((() =>
                {
                    StopTrails();
                })));
            
            if (profile.disappearType == TimingProfile.EffectType.ScaleDecrease || profile.disappearType == TimingProfile.EffectType.Both)
            {
                _sequence.Append(_attackTransform.DOScale(Vector3.zero, profile.disappearSpeed)
                    .SetEase(profile.disappearEase));
            }
            else
            {
                if (profile.disappearType == TimingProfile.EffectType.Dissolve || profile.disappearType == TimingProfile.EffectType.ScaleDecrease)
                {
                    _sequence.Append(
                        _weaponMaterial.DOFloat(1, DissolveIntensityID, profile.disappearSpeed)
                            .SetEase(profile.disappearEase)
                            .OnStart(() =>
                            {
                                if (showItemDissolve && duration > 0f)
                                {
                                    _mountingManager.ShowItemDissolve(_instancedItem, duration);
                                }
                            }));
                }
                else if (profile.disappearType == TimingProfile.EffectType.Fade)
                {
                    _sequence.Append(
                        blender.DoBlendWeight(0, 1, profile.disappearSpeed)
                            .SetEase(profile.disappearEase));
                }
            }
            
            // Restores base damage but leaves emission at 1, then hides the instance and puts this
            // transform back at its saved local position.
            _sequence.AppendCallback(() =>
            {
                if (_checkWeaponCollider != null)
                {
                    _checkWeaponCollider.Damage = _damage;
                }
                
                SetWeaponEmissionIntensity(1f);
                
                TurnOffEntities(true, true);
                blender.ApplyWeight(0);
                transform.localPosition = _localPositionOrigin;

                EndAction(showItemDissolve, duration);

                _sequence = null;
            });
        }
        
        /// <summary>
        /// Marks the weapon busy, enters the anticipation state and hides the mounted item with the
        /// current tween flag. Every attack that calls this sets _useTween to false first. It also
        /// arms the hit check if the collider helper exists.
        /// </summary>
        protected override void BeginAction()
        {
            _isInAction = true;
            _attackState = AttackState.Anticipate;
            _mountingManager.HideItem(_instancedItem, _useTween);
            
            if (_checkWeaponCollider != null && !_checkWeaponCollider.CheckCollider)
            {
                _checkWeaponCollider.CheckCollider = true;
            }
        }

        /// <summary>
        /// Used by Shutdown and by the base class's flows. It always shows the mounted item and
        /// disarms the hit check.
        /// </summary>
        protected override void EndAction()
        {
            _isInAction = false;
            _mountingManager.ShowItem(_instancedItem, _useTween);
            
            if (_checkWeaponCollider != null && _checkWeaponCollider.CheckCollider)
            {
                _checkWeaponCollider.CheckCollider = false;
            }
        }
        
        /// <summary>
        /// Variant used by the attack sequences. With a Dissolve disappear and a positive duration,
        /// the mounted item is already shown by ShowItemDissolve, so ShowItem is skipped. A Fade
        /// disappear gives a duration of 0, so ShowItem runs.
        /// </summary>
        private void EndAction(bool showItemDissolve, float duration)
        {
            _isInAction = false;
            // Show item only if not show dissolved weapon
            if (!showItemDissolve || !(duration > 0f))
            {
                _mountingManager.ShowItem(_instancedItem, _useTween);
            }
            
            if (_checkWeaponCollider != null && _checkWeaponCollider.CheckCollider)
            {
                _checkWeaponCollider.CheckCollider = false;
            }
        }

        /// <summary>
        /// Takes the instance out of attack control when the weapon drops. A running sequence is
        /// killed without its callbacks, and the instance stays where it was while the mounted item
        /// is hidden. With no sequence, the instance is placed at the slot pointing down, at its
        /// creation scale, fully visible, with the mounted item hidden.
        /// </summary>
        public void SetWeaponFallDown()
        {
            _weaponFall = true;
            if (_sequence != null)
            {
                _sequence.Kill(false);
                _isInAction = false;
                _mountingManager.HideItem(_instancedItem, false);
                StopTrails();
                BeginState(AttackState.DisappearAfter);
            }
            else
            {
                var slot = _mountingManager.GetSlot(_instancedItem);
                _attackTransform.position = slot.ItemTransform.position;
                _attackTransform.rotation = Quaternion.LookRotation(Vector3.down);
                _attackTransform.localScale = _attackTransformLocalScale;
                var blender = new ItemTransformBlend(_attackTransform, slot)
                {
                    UpdateTarget = true
                };
                blender.Rebuild();
                blender.ApplyWeight(0);
                _mountingManager.HideItem(_instancedItem, false);
                _attackTransform.gameObject.SetActive(true);
                _weaponMaterial.SetFloat(DissolveIntensityID, 0);
            }
        }
        
        /// <summary>
        /// Does nothing when there is no material.
        /// </summary>
        private void SetWeaponEmissionIntensity(float value)
        {
            if (_weaponMaterial != null)
            {
                _weaponMaterial.SetFloat(EmissionIntensityID, value);
            }
        }

        /// <summary>
        /// Brings the dropped weapon back: it blends the instance from weight 0 to 1 over one
        /// second with OutQuad. Then it hides the instance, shows the mounted item without a tween
        /// and clears _sequence.
        /// </summary>
        public void ResetWeaponFallDown()
        {
            _weaponFall = false;

            var slot = _mountingManager.GetSlot(_instancedItem);
            var blender = new ItemTransformBlend(_attackTransform, slot)
            {
                UpdateTarget = true
            };
            blender.Rebuild();
            blender.ApplyWeight(0);

            _sequence = DOTween.Sequence();
            
            _sequence.Append(blender.DoBlendWeight(0, 1, 1)
                .SetEase(Ease.OutQuad));
            
            _sequence.AppendCallback(() =>
            {
                TurnOffEntities(true, true);
                blender.ApplyWeight(0);
                _mountingManager.ShowItem(_instancedItem, false);
                _sequence = null;
            });
        }
    }
}
