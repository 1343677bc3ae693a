/*
 * NodeCanvas action for the final boss's fourth sword attack. On execute, it shows a ground
 * indicator, turns the boss toward the hero, and arms each melee weapon with a charge anchor.
 * After delayBeforeAttack, it dashes the boss forward by chargeDistance, zeroing the boss's
 * contact damage for the dash. The damage read in OnInit is the value written back when the charge
 * completes, when a wall stops it, on OnStop, and on hero death. The indicator sequence, the
 * rotation and charge tweens, and the started coroutines are held in fields so that OnStop and the
 * boss's shutdown and destroy events can cancel them. Each stage checks IsEcsReady and ends the
 * action with success once the boss entity is unavailable.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NORDEVEX
{
    public class FinalBoss_SwordWeapon_Attack4 : ActionTask
    {
        private IHeroPositionProvider _heroPosition;
        private ILevelLayoutProvider _levelLayoutProvider;
        private ISoundPlayer _soundPlayer;

        // CACHE
        private FinalBossController _bossController;

        //DATA
        private FinalBossData _bossData;

        //CONDITIONS
        private bool _updateIndicator = true;

        private GameObject _indicatorObj;
        private Material _cloneMaterial;
        /// <summary>
        /// Every coroutine this task starts is added here so HandleStopCoroutine can stop it.
        /// </summary>
        private List<Coroutine> _coroutines;
        private Sequence _indicatorSequence;
        private Tween _rotateTween;
        private Tween _chargeTween;
        /// <summary>
        /// Read once in OnInit, then used as the restore value after the charge zeroes the boss
        /// damage.
        /// </summary>
        private float _bossDamageOrigin;

        protected override string OnInit()
        {
            _bossController = agent.GetComponent<FinalBossController>();
            if (!_bossController)
            {
                Debug.Log("Final Boss Controller " + name + " : bossController Null");
            }

            _bossData = (FinalBossData)_bossController.BossDataSO;
            _heroPosition = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _levelLayoutProvider = CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _coroutines = new List<Coroutine>();
            // Subscribed in OnInit, so the boss's shutdown or destroy stops any pending charge or
            // end-wait coroutine.
            _bossController.onShutDown += HandleStopCoroutine;
            _bossController.onDestroy += HandleStopCoroutine;
            var unitStatComponent =
                _bossController.EntityManager.GetComponentData<UnitStatComponent>(_bossController.BossEntity);
            _bossDamageOrigin = unitStatComponent.damage;
            return base.OnInit();
        }

        protected override void OnExecute()
        {
            // If the boss entity is not ready, the action ends successfully without showing
            // anything or moving the boss.
            if (!_bossController.IsEcsReady)
            {
                EndAction(true);
                return;
            }

            _bossController.FinalBossSkillState = FinalBossSkillState.InSkill;
            _bossController.SetCharge(true);
            _bossController.SetAttack(4);
            // The indicator and the rotation tween use the same length, delayBeforeAttack minus
            // offsetTimeGetTargetBeforeCharge. This keeps the indicator following the boss's turn
            // until the aim freezes.
            SetupIndicator();
            RotateBoss();
            SetWeapon();
            // Tracked so HandleStopCoroutine can stop it.
            var coroutine = StartCoroutine(StartCharge());
            _coroutines.Add(coroutine);
        }

        private void HandleStopCoroutine()
        {
            if (_coroutines.Count > 0)
            {
                // Walks backwards so that RemoveAt on a null entry does not skip the next element.
                // The list is cleared afterwards either way.
                for (var i = _coroutines.Count - 1; i >= 0; i--)
                {
                    if (_coroutines[i] == null)
                    {
                        _coroutines.RemoveAt(i);
                        continue;
                    }

                    StopCoroutine(_coroutines[i]);
                }

                _coroutines.Clear();
            }

            // Damage is restored here only when the hero is dead. In the other cases, restoration
            // happens on charge completion, on a wall stop, or in OnStop.
            if (CharacterManager.Instance.IsHeroDead)
            {
                if (_bossController.IsEcsReady)
                {
                    var unitStat = _bossController.EntityManager.GetComponentData<UnitStatComponent>(
                        _bossController.BossEntity
                    );
                    unitStat.damage = _bossDamageOrigin;
                    _bossController.EntityManager.SetComponentData(_bossController.BossEntity, unitStat);
                }
            }
        }

        private void SetupIndicator()
        {
            // A fresh indicator is created on each execute and placed immediately, before its
            // material is cloned.
            _indicatorObj = Object.Instantiate(_bossController.GetSwordSkillConfig().attack4Data.indicatorSetting.indicatorPrefab);
            _updateIndicator = true;
            UpdateIndicator();
            var indicatorRenderer = _indicatorObj.GetComponent<MeshRenderer>();
            // The material is cloned so that writing _HybridScaleVector affects only this
            // indicator, not every renderer sharing the asset.
            _cloneMaterial = Object.Instantiate(indicatorRenderer.sharedMaterial);
            indicatorRenderer.material = _cloneMaterial;
            // This file writes three components of the vector: x is set once from chargeDistance,
            // y is driven by SetIndicatorProgressEffect, and w is driven by SetGlobalOpacity.
            var scaleData = _cloneMaterial.GetVector("_HybridScaleVector");
            // Halves the distance from 6 upward. For example, 8 gives 4 and 5 gives 5, so 6 gives
            // 3 while 5.9 stays 5.9.
            scaleData.x = _bossController.GetSwordSkillConfig().attack4Data.chargeDistance >= 6f 
                ? _bossController.GetSwordSkillConfig().attack4Data.chargeDistance / 2
                : _bossController.GetSwordSkillConfig().attack4Data.chargeDistance;
            _cloneMaterial.SetVector("_HybridScaleVector", scaleData);

            // Timeline example with fadeIn 0.2, delay 1.0, offset 0.3, duration 0.5. The fade-in
            // runs from 0 to 0.2. Tracking is appended and runs from 0.2 to 0.9. Progress is
            // joined to the same start and runs from 0.2 to 1.7. The fade-out is appended after
            // the longest of these, from 1.7, and is followed by the destroy callback.
            var sequence = DOTween.Sequence();
            _indicatorSequence = sequence;
            sequence.Join(DOTween.To(() => 0f, value =>
            {
                SetGlobalOpacity(value);
                // Every update of each tween checks the entity, so losing the boss entity kills
                // the sequence and removes the indicator mid-flight.
                TryStopIndicatorEffect(sequence);
            }, 1f, _bossController.GetSwordSkillConfig().attack4Data.indicatorSetting.fadeInDuration));

            sequence.Append(DOTween.To(() => 0f, value =>
            {
                UpdateIndicator();
                TryStopIndicatorEffect(sequence);
            }, 1f,
                _bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill4.delayBeforeAttack 
                - _bossController.GetSwordSkillConfig().attack4Data.offsetTimeGetTargetBeforeCharge));

            sequence.Join(DOTween.To(() => 0f, value =>
            {
                SetIndicatorProgressEffect(value);
                TryStopIndicatorEffect(sequence);
            }, 1f,
                _bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill4.delayBeforeAttack 
                + _bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill4.durationAttack));

            sequence.Append(DOTween.To(() => 1f, value =>
            {
                SetGlobalOpacity(value);
                TryStopIndicatorEffect(sequence);
            }, 0f, _bossController.GetSwordSkillConfig().attack4Data.indicatorSetting.fadeOutDuration));

            sequence.AppendCallback(() =>
            {
                if (_indicatorObj != null)
                {
                    Object.Destroy(_indicatorObj);
                }
            });
        }
        
        private void TryStopIndicatorEffect(Sequence sequence)
        {
            // Returns while the boss is ready. Otherwise it kills the sequence, which stops the
            // later steps, including the destroy callback, so the indicator is destroyed right
            // here instead.
            if (_bossController.IsEcsReady || sequence == null) return;
            sequence.Kill();

            if (_indicatorObj != null)
            {
                Object.Destroy(_indicatorObj);
            }
        }

        void UpdateIndicator()
        {
            if (_indicatorObj == null)
                return;

            // Cấu hình
            float tiledLength = _bossController.GetSwordSkillConfig().attack4Data.chargeDistance;
            float yOffset = _bossController.GetSwordSkillConfig().attack4Data.indicatorSetting.offsetYIndicator;

            Vector3 direction = Vector3.Normalize(_bossController.BossRotation * Vector3.forward);

            // Centers the indicator halfway along the charge path. For example, a boss at the
            // origin facing +Z with chargeDistance 10 puts it at (0, yOffset, 5). The Y value is
            // replaced outright, not offset.
            Vector3 middlePoint = _bossController.BossPosition + direction * (tiledLength / 2f);
            middlePoint.y = yOffset;

            // Position follows the boss only until the charge starts and clears the flag. Rotation
            // is still applied on every call.
            if (_updateIndicator)
                _indicatorObj.transform.position = middlePoint;

            _indicatorObj.transform.rotation =
                Quaternion.LookRotation(direction);
        }

        void SetIndicatorProgressEffect(float t)
        {
            if (_cloneMaterial != null)
            {
                var curScale = _cloneMaterial.GetVector("_HybridScaleVector");
                // Read-modify-write, so only the y component changes and x and w keep their
                // values.
                curScale.y = t;
                _cloneMaterial.SetVector("_HybridScaleVector", curScale);
            }
        }

        void SetGlobalOpacity(float t)
        {
            if (_cloneMaterial != null)
            {
                var curScale = _cloneMaterial.GetVector("_HybridScaleVector");
                // Same pattern as the progress effect, but it writes only the w component.
                curScale.w = t;
                _cloneMaterial.SetVector("_HybridScaleVector", curScale);
            }
        }

        private void SetWeapon()
        {
            var attackPattern = AttackPattern.Penetrate;
            var swordPenetrateDataSo = new FinalBossSwordWeaponAttackData()
            {
                attackChargeData = new FinalBossAttack4ChargeData()
                {
                    delayBeforeCharge = _bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill4.delayBeforeAttack,
                    durationCharge = _bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill4.durationAttack,
                    attackChargeTiming = _bossController.GetSwordSkillConfig().attack4Data.timingProfile
                },
            };
            
            // Builds one anchor position per current melee weapon by picking indices in the anchor
            // stream that spread symmetrically out from the middle anchor.
            List<Vector3> listPos = new List<Vector3>();
            VectorStream3 anchorPosition = _bossController.GetSwordSkillConfig().attack4Data.anchorData.anchorPosition;
            Vector2 scaleXZ = _bossController.GetSwordSkillConfig().attack4Data.anchorData.scaleXZ;
            Vector3 offsetPosition = _bossController.GetSwordSkillConfig().attack4Data.anchorData.offsetPosition;
            
            int lengthAnchorPosition = anchorPosition.stream.Length;
            int currentMeleeCount = _bossController.FinalBossCurrentMeleeWeapons.Count;
            // For example, 9 anchors give a middle index of 4, and 10 anchors also give 4.
            int middleIndex = (lengthAnchorPosition - 1) / 2;

            // Each pair index raises its two anchors by a further 0.25 above offsetPosition. The
            // odd case's middle anchor stays at height 0.
            float yOffsetPerIndex = 0.25f;
            if (currentMeleeCount % 2 == 0)
            {
                int pairCount = currentMeleeCount / 2;
                // Worked example with 9 anchors and 4 weapons. There are 2 pairs, and indexOffset
                // is floor(4 / 2) = 2. Pair 0 uses indices 4 − 3 = 1 and 4 + 3 = 7. Pair 1 uses 4
                // − 5 = −1, clamped to 0, and 4 + 5 = 9, clamped to 8.
                int indexOffset = Mathf.FloorToInt((float)(lengthAnchorPosition/2) / pairCount);
                for (int i = 0; i < pairCount; i++)
                {
                    int leftIndex = middleIndex - (indexOffset * (i + 1) + Mathf.FloorToInt((float)(indexOffset/2)));
                    // Clamped to the first anchor when the spread runs past the start of the
                    // stream.
                    leftIndex = leftIndex > 0 ? leftIndex: 0;
                    Vector3 leftPos = new Vector3(
                        anchorPosition.stream[leftIndex].x * scaleXZ.x,
                        yOffsetPerIndex * i,
                        anchorPosition.stream[leftIndex].z * scaleXZ.y
                    ) + offsetPosition;
                    listPos.Add(leftPos);
                    
                    int rightIndex = middleIndex + (indexOffset * (i + 1) + Mathf.FloorToInt((float)(indexOffset/2)));
                    // Clamped to the last anchor when the spread runs past the end of the stream.
                    rightIndex = rightIndex < lengthAnchorPosition - 1 ? rightIndex : lengthAnchorPosition - 1;
                    Vector3 rightPos = new Vector3(
                        anchorPosition.stream[rightIndex].x * scaleXZ.x,
                        yOffsetPerIndex * i ,
                        anchorPosition.stream[rightIndex].z * scaleXZ.y
                    ) + offsetPosition;
                    listPos.Add(rightPos);
                }
            }else if (currentMeleeCount % 2 != 0)
            {
                int pairCount = (currentMeleeCount - 1) / 2;
                // Worked example with 9 anchors and 3 weapons. There is 1 pair and indexOffset is
                // 4, so the list becomes anchors 4, 0 and 8. With a single weapon, the loop does
                // not run and only the middle anchor is used.
                int indexOffset = Mathf.FloorToInt((float)((lengthAnchorPosition - 1)/2) / pairCount);
                Vector3 middlePos = new Vector3(
                    anchorPosition.stream[middleIndex].x * scaleXZ.x,
                    0f ,
                    anchorPosition.stream[middleIndex].z * scaleXZ.y
                ) + offsetPosition;
                listPos.Add(middlePos);
                for (int i = 0; i < pairCount; i++)
                {
                    int leftIndex = (middleIndex - indexOffset * (i + 1) > 0)
                        ? middleIndex - indexOffset * (i + 1) : 0;

                    
                    Vector3 leftPos = new Vector3(
                        anchorPosition.stream[leftIndex].x * scaleXZ.x,
                        yOffsetPerIndex * i ,
                        anchorPosition.stream[leftIndex].z * scaleXZ.y
                    ) + offsetPosition;
                    listPos.Add(leftPos);
                    
                    int rightIndex = (middleIndex + indexOffset * (i + 1) < lengthAnchorPosition - 1)
                        ? middleIndex + indexOffset * (i + 1) : lengthAnchorPosition - 1;
                    
                    Vector3 rightPos = new Vector3(
                        anchorPosition.stream[rightIndex].x * scaleXZ.x,
                        yOffsetPerIndex * i ,
                        anchorPosition.stream[rightIndex].z * scaleXZ.y
                    ) + offsetPosition;
                    listPos.Add(rightPos);
                }
            }
            
            // Weapons receive positions in list order: the odd case's middle anchor first, then
            // left and right for each pair moving outward.
            for (var i = 0; i < currentMeleeCount; i++)
            {
                swordPenetrateDataSo.attackChargeData.anchorPosition = listPos[i];
                _bossController.FinalBossCurrentMeleeWeapons[i].SetAttack(Vector3.zero,
                    attackPattern, swordPenetrateDataSo);
            }
        }

        private void RotateBoss()
        {
            var targetRotation = _bossController.BossRotation;
            // The tween's value is ignored. Each update lerps the current rotation toward the hero
            // by rotateSpeed × deltaTime, so the turn rate depends on frame time, not on tween
            // progress. For example, rotateSpeed 5 at 60 fps closes about 8% of the remaining
            // angle per frame. Turning stops offsetTimeGetTargetBeforeCharge seconds before the
            // charge.
            _rotateTween = DOTween.To(() => 0f, Rotation, 1,
                _bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill4.delayBeforeAttack 
                - _bossController.GetSwordSkillConfig().attack4Data.offsetTimeGetTargetBeforeCharge);
            return;

            void Rotation(float t)
            {
                if (!_bossController.IsEcsReady) return;
                var targetRotation =
                    Quaternion.LookRotation(Vector3.Normalize(_heroPosition.GetTargetPosition() - _bossController.BossPosition));
                Quaternion newRotation = Quaternion.Lerp(_bossController.BossRotation, targetRotation,
                    _bossController.GetSwordSkillConfig().attack4Data.rotateSpeed * Time.deltaTime);
                _bossController.SetBossEntityRotation(newRotation);
            }
        }

        private IEnumerator StartCharge()
        {
            // WaitForSeconds uses scaled time, so pausing time scale also delays the charge.
            yield return new WaitForSeconds(
                _bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill4.delayBeforeAttack);
            if (!_bossController.IsEcsReady)
            {
                EndAction(true);
                yield break;
            }

            var unitStat = _bossController.EntityManager.GetComponentData<UnitStatComponent>(_bossController.BossEntity);
            // Contact damage is zero for the whole dash. The restore paths write back
            // _bossDamageOrigin.
            unitStat.damage = 0;
            _bossController.EntityManager.SetComponentData(_bossController.BossEntity, unitStat);

            SetAttackCharge();
        }

        private void SetAttackCharge()
        {
            if (!_bossController.IsEcsReady)
            {
                EndAction(true);
                return;
            }
            
            if (_bossData.audioBundle.swordCharge != null)
            {
                _soundPlayer.PlayThrottledSFXSound(_bossData.audioBundle.swordCharge);
            }
            
            // The charge direction is fixed from the boss's facing at this moment and reused for
            // every step of the dash.
            var direction = _bossController.BossRotation * Vector3.forward;
            _updateIndicator = false;

            _bossController.ActiveTrails();

            // The dash effect is set to end 0.2 seconds before the movement tween finishes.
            _bossController.SetDash(DashSide.Front,
                _bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill4.durationAttack - 0.2f);
            var startPos = _bossController.BossPosition;
            // For example, a boss at the origin facing +Z with chargeDistance 10 heads for (0, 0,
            // 10).
            var targetPos = startPos + direction * _bossController.GetSwordSkillConfig().attack4Data.chargeDistance;
            var holdX = false;
            float lastX = 0;
            _chargeTween = DOTween.To(() => 0f, OnMove, 1f,
                    _bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill4.durationAttack)
                .SetEase(_bossController.GetSwordSkillConfig().attack4Data.chargeEase)
                .OnComplete(() =>
                {
                    if (_bossController.IsEcsReady)
                    {
                        _bossController.SetCharge(false);
                        var unitStat = _bossController.EntityManager.GetComponentData<UnitStatComponent>(_bossController.BossEntity);
                        unitStat.damage = _bossDamageOrigin;
                        _bossController.EntityManager.SetComponentData(_bossController.BossEntity, unitStat);
                    }

                    _bossController.StopDash();
                    _bossController.StopTrails();
                    var coroutine = StartCoroutine(StartEndAction());
                    _coroutines.Add(coroutine);
                });
            return;

            void OnMove(float x)
            {
                if (!_bossController.IsEcsReady)
                {
                    holdX = true;
                    _bossController.StopDash();
                    _bossController.StopTrails();
                    EndAction(true);
                }

                // Probes a point 0.2 units ahead of the boss. If that point lies outside the level
                // layout, the charge is killed, which skips OnComplete, so the damage restore and
                // end-wait are repeated here. holdX keeps this from running twice.
                if (!holdX && IsTouchingWall())
                {
                    holdX = true;
                    _chargeTween?.Kill();
                    if (_bossController.IsEcsReady)
                    {
                        _bossController.SetCharge(false);
                        var unitStat = _bossController.EntityManager.GetComponentData<UnitStatComponent>(_bossController.BossEntity);
                        unitStat.damage = _bossDamageOrigin;
                        _bossController.EntityManager.SetComponentData(_bossController.BossEntity, unitStat);
                    }

                    _bossController.StopDash();
                    _bossController.StopTrails();
                    _coroutines.Add(StartCoroutine(StartEndAction()));
                }

                // Once held, progress stays frozen. On the frame a wall is found, the previous
                // frame's progress is kept. For example, with a held progress of 0.6 and a
                // distance of 10, the boss stays 6 units along the path.
                lastX = holdX ? lastX : x;
                Vector3 target = Vector3.Lerp(startPos, targetPos, lastX);

                _bossController.SetBossEntityPosition(target);
                // Facing is pinned to the charge direction, overriding any other rotation during
                // the dash.
                _bossController.SetBossEntityRotation(Quaternion.LookRotation(direction));
                return;

                bool IsTouchingWall()
                {
                    Vector3 rayOrigin = _bossController.BossPosition + direction * 0.2f;
                    if (_levelLayoutProvider.IsWithinLevelLayout(rayOrigin))
                    {
                        return false;
                    }

                    return true;
                }
            }
        }

        private IEnumerator StartEndAction()
        {
            // Gives a recovery pause after the charge before the graph moves on. This coroutine is
            // tracked, so a stop or shutdown cancels it.
            yield return new WaitForSeconds(
                _bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill4.timeWaitBeforeEndAction);
            EndAction(true);
        }

        /// <summary>
        /// Cancels every pending piece of the attack: coroutines, all three tweens, and the
        /// indicator. Skill state and damage are reset only while the boss entity still exists.
        /// </summary>
        protected override void OnStop()
        {
            HandleStopCoroutine();
            _rotateTween?.Kill();
            _chargeTween?.Kill();
            _indicatorSequence?.Kill();

            if (_indicatorObj != null)
            {
                Object.Destroy(_indicatorObj);
            }

            if (!_bossController.IsEcsReady) return;
            _bossController.FinalBossSkillState = FinalBossSkillState.None;
            var unitStat = _bossController.EntityManager.GetComponentData<UnitStatComponent>(_bossController.BossEntity);
            unitStat.damage = _bossDamageOrigin;
            _bossController.EntityManager.SetComponentData(_bossController.BossEntity, unitStat);
        }
    }
}
