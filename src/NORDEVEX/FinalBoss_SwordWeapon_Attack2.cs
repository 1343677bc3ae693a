/*
 * Runs the final boss's second sword attack as a NodeCanvas action: it freezes the boss, then
 * sends its current melee weapons one at a time toward the hero on a timed schedule. OnExecute
 * starts three independent timers: one for the attack start, one for the speed restore and one for
 * the end of the action. Every coroutine handle, including the one StartAttack chains on, goes
 * into _coroutines so they can all be stopped together. That stop comes from OnStop or from the
 * controller's shut-down and destroy events. Each stage checks IsEcsReady and ends the action
 * early when it is false.
 */
using System.Collections;
using System.Collections.Generic;
using NodeCanvas.Framework;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class FinalBoss_SwordWeapon_Attack2 : ActionTask
    {
        private IHeroPositionProvider _heroPosition;
        private FinalBossController _bossController;
        private FinalBossData _bossData;
        private List<Coroutine> _coroutines;
        private float _bossSpeedOrigin;

        protected override string OnInit()
        {
            _bossController = agent.GetComponent<FinalBossController>();
            if (!_bossController)
            {
                Debug.Log("Final Boss Controller " + name + " : bossController Null");
            }
            
            _bossData = (FinalBossData)_bossController.BossDataSO;
            _heroPosition = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            // The speed is read once, at initialization. Both ResetSpeed and OnStop restore this
            // value, not whatever the speed was when the task executed.
            _bossSpeedOrigin = _bossController.GetBossSpeed();
            _coroutines = new List<Coroutine>();
            // Subscribing to these events lets pending coroutines be halted when the boss shuts
            // down or is destroyed, even if the task is never stopped through OnStop.
            _bossController.onShutDown += HandleStopCoroutine;
            _bossController.onDestroy += HandleStopCoroutine;
            return base.OnInit();
        }

        /// <summary>
        /// Walks the list from the end so that RemoveAt on null entries does not shift indices
        /// still to be visited. Non-null handles are stopped, then the list is cleared, so a second
        /// call does nothing.
        /// </summary>
        private void HandleStopCoroutine()
        {
            if (_coroutines.Count > 0)
            {
                for (int i = _coroutines.Count - 1; i >= 0; i--)
                {
                    if (_coroutines[i] == null)
                    {
                        _coroutines.RemoveAt(i);
                        continue;
                    }
                    
                    StopCoroutine(_coroutines[i]);
                };
                
                _coroutines.Clear();
            }
        }

        protected override void OnExecute()
        {
            if(!_bossController.IsEcsReady)
            {
                EndAction();
                return;
            }

            // The boss is marked as in skill and its speed is zeroed before the attack index is
            // set and the timers start.
            _bossController.FinalBossSkillState = FinalBossSkillState.InSkill;
            _bossController.SetBossSpeed(0);
            _bossController.SetAttack(2);
            // The three coroutines run at the same time, each timed from this moment. The action
            // therefore ends after timeWaitBeforeEndAction even if slashes are still pending.
            Coroutine startAttackCoroutine = StartCoroutine(StartAttack());
            Coroutine resetSpeedCoroutine = StartCoroutine(ResetSpeed());
            Coroutine endActionCoroutine = StartCoroutine(StartEndAction());
            _coroutines.Add(startAttackCoroutine);
            _coroutines.Add(resetSpeedCoroutine);
            _coroutines.Add(endActionCoroutine);
        }

        
        private IEnumerator StartAttack()
        {
            yield return new WaitForSeconds(_bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill2.delayBeforeAttack);
            
            if(!_bossController.IsEcsReady)
            {
                EndAction();
                yield break;
            }
            
            // The slash loop's handle is recorded too, so stopping the task also cuts the sequence
            // short.
            Coroutine setAttackCoroutine = StartCoroutine(SetAttack());
            _coroutines.Add(setAttackCoroutine);
        }

        IEnumerator SetAttack()
        {
            AttackPattern attackPattern = AttackPattern.ToPlayerInArea;
            SlashMirrorMode mirrorMode = SlashMirrorMode.ALTERNATE;
            
            // Spreads the attack duration evenly over the configured count, e.g. 3 s over 6
            // attacks gives 0.5 s between launches, before jitter.
            float intervalBetweenAttack = _bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill2.durationAttack / _bossController.GetSwordSkillConfig().attack2Data.numberAttack;
            // A private copy of the weapon list, so that removing used weapons leaves the
            // controller's list untouched and no weapon fires twice in one run.
            List<FinalBossSwordWeapon> listWeapon = new List<FinalBossSwordWeapon>();
            listWeapon.AddRange((_bossController.FinalBossCurrentMeleeWeapons));
            // The smaller of the configured count and the available weapons, e.g. 6 configured
            // with 4 weapons gives 4 slashes.
            int number = _bossController.GetSwordSkillConfig().attack2Data.numberAttack <= _bossController.FinalBossCurrentMeleeWeapons.Count ? _bossController.GetSwordSkillConfig().attack2Data.numberAttack : _bossController.FinalBossCurrentMeleeWeapons.Count;

            var ori = _bossController.GetSwordSkillConfig().attack2Data.swordData;
            // Built once and shared by every weapon launched in this run.
            FinalBossSwordWeaponAttackData attackData = new FinalBossSwordWeaponAttackData
            {
                swordWaveConfigure = new FinalBossSwordAttack2Setup
                {
                    targetingConfiguration = ori.targetingConfiguration,
                    curveConfiguration     = ori.curveConfiguration,
                    rotationWeaponAxisZ    = ori.rotationWeaponAxisZ,
                    slashFollowHero        = ori.slashFollowHero,
                    slashCurve = ori.slashCurve,
                    slashLookAtCurve = ori.slashLookAtCurve,
                    slashTimingProfile = ori.slashTimingProfile
                }
            };

            
            for (int i = 0; i < number; i++)
            {
                if(!_bossController.IsEcsReady)
                {
                    EndAction();
                    yield break;
                }
                
                int indexRandom = Random.Range(0, listWeapon.Count);
                FinalBossSwordWeapon weapon = listWeapon[indexRandom];
                if (Vector3.Distance(_heroPosition.GetTargetPosition(), _bossController.BossPosition) <= _bossController.GetSwordSkillConfig().attack2Data.maxDistanceBlendWeapon)
                    weapon.SetAttack(_heroPosition.GetTargetPosition(), attackPattern, attackData, mirrorMode);
                else
                {
                    // When the hero is beyond maxDistanceBlendWeapon, the target is clamped to
                    // that distance along the boss-to-hero line. For example, with the hero 12
                    // units away and a max of 8, the weapon aims at the point 8 units toward the
                    // hero.
                    var dir = Vector3.Normalize(_heroPosition.GetTargetPosition() - _bossController.BossPosition);
                    var l = _bossController.BossPosition + dir * _bossController.GetSwordSkillConfig().attack2Data.maxDistanceBlendWeapon;
                    weapon.SetAttack(l, attackPattern, attackData, mirrorMode);
                }
                listWeapon.RemoveAt(indexRandom);
                Vector2 jitter = _bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill2.jitter;
                // Jitter is drawn between jitter.x and jitter.y, and a negative total is clamped
                // to zero. For example, 0.5 + (-0.7) becomes 0, so the next slash is not delayed.
                float interval = intervalBetweenAttack + Random.Range(jitter.x, jitter.y);
                if (interval < 0)
                {
                    interval = 0;
                }
                yield return new WaitForSeconds(interval);
            }
        }

        IEnumerator ResetSpeed()
        {
            // Speed is restored only while ECS is ready. Otherwise it stays at zero until OnStop.
            yield return new WaitForSeconds(_bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill2.timeResetDataOrigin);
            
            if (_bossController.IsEcsReady)
            {
                _bossController.SetBossSpeed(_bossSpeedOrigin);
            }
        }

        IEnumerator StartEndAction()
        {
            yield return new WaitForSeconds(_bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill2.timeWaitBeforeEndAction);
            EndAction();
        }

        
        /// <summary>
        /// Coroutines are stopped first. If ECS is not ready, speed and skill state are left as
        /// they are; otherwise both are reset.
        /// </summary>
        protected override void OnStop()
        {
            HandleStopCoroutine();
            if (!_bossController.IsEcsReady)
            {
                return;
            }
            _bossController.SetBossSpeed(_bossSpeedOrigin);
            _bossController.FinalBossSkillState = FinalBossSkillState.None;
        }
    }
}
