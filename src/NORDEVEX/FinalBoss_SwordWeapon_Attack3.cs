/*
 * Runs the final boss's third sword attack as a NodeCanvas action: it freezes the boss, spreads
 * every current melee weapon evenly around it in a gyrating pattern, and plays a spin sound that
 * follows game pause. OnExecute starts three timers and subscribes to pause events. After its
 * delay, StartAttack calls SetAttack, which chains on PlaySoundDelay, which in turn chains on
 * StopSfxDelay, and each handle is stored in _coroutines. _spinSfxId is shared by the pause
 * handlers and StopSfx, with -1 meaning no sound. HandleStopCoroutine, reached from OnStop or from
 * the controller's shut-down and destroy events, stops the coroutines and the sound and
 * unsubscribes the pause events.
 */
using System.Collections;
using System.Collections.Generic;
using NodeCanvas.Framework;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class FinalBoss_SwordWeapon_Attack3 : ActionTask
    {
        private FinalBossController _bossController;
        private FinalBossData _bossData;
        private List<Coroutine> _coroutines;
        private float _bossSpeedOrigin;
        /// <summary>
        /// Holds -1 whenever no spin sound id is held, and every sound call checks this first.
        /// </summary>
        int _spinSfxId = -1;
        private ISoundPlayer _soundPlayer;
        private IPauseGame _pauseGame;

        protected override string OnInit()
        {
            _bossController = agent.GetComponent<FinalBossController>();
            if (!_bossController)
            {
                Debug.Log("Final Boss Controller " + name + " : bossController Null");
            }
            
            _bossData = (FinalBossData)_bossController.BossDataSO;
            // Read once here. ResetSpeed is the only place that writes it back.
            _bossSpeedOrigin = _bossController.GetBossSpeed();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _pauseGame = CoreLifetimeScope.SharedContainer.Resolve<IPauseGame>();
            _coroutines = new List<Coroutine>();
            _bossController.onShutDown += HandleStopCoroutine;
            _bossController.onDestroy += HandleStopCoroutine;
            return base.OnInit();
        }

        protected override void OnExecute()
        {
            if(!_bossController.IsEcsReady)
            {
                EndAction();
                return;
            }

            _bossController.FinalBossSkillState = FinalBossSkillState.InSkill;
            _bossController.SetBossSpeed(0);
            _bossController.SetAttack(3);
            // Receives the same timeResetDataOrigin value that ResetSpeed waits for.
            _bossController.RemoveKnockBackForce(_bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill3.timeResetDataOrigin);
            Coroutine startAttackCoroutine = StartCoroutine(StartAttack());
            Coroutine resetSpeedCoroutine = StartCoroutine(ResetSpeed());
            Coroutine endActionCoroutine = StartCoroutine(StartEndAction());
            _coroutines.Add(startAttackCoroutine);
            _coroutines.Add(resetSpeedCoroutine);
            _coroutines.Add(endActionCoroutine);
            // Added on each execute and removed by RemoveEvent, which both stop paths call, so
            // handlers do not pile up across runs that end through those paths.
            _pauseGame.OnUnpauseGame += UnpauseGameHandle;
            _pauseGame.OnPauseGame += PauseGameHandle;
        }

        /// <summary>
        /// Uses the same reverse walk as the stop logic in the second attack. It also stops the
        /// spin sound and unsubscribes the pause events, so a shutdown alone leaves nothing
        /// running.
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
            StopSfx();
            RemoveEvent();
        }

        IEnumerator ResetSpeed()
        {
            yield return new WaitForSeconds(_bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill3.timeResetDataOrigin);
            
            if (_bossController.IsEcsReady)
            {
                _bossController.SetBossSpeed(_bossSpeedOrigin);
            }
        }

        IEnumerator StartEndAction()
        {
            yield return new WaitForSeconds(_bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill3.timeWaitBeforeEndAction);
            EndAction();
        }

        IEnumerator StartAttack()
        {
            yield return new WaitForSeconds(_bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill3.delayBeforeAttack);
            
            if(!_bossController.IsEcsReady)
            {
                EndAction();
                yield break;
            }
            
            // A plain method rather than a coroutine, so every weapon is launched in the same
            // frame once the delay has passed.
            SetAttack();
        }

        void SetAttack()
        {
            AttackPattern attackPattern = AttackPattern.GyrateWeapon;
            int totalSword = _bossController.FinalBossCurrentMeleeWeapons.Count;
            // Divides the circle evenly, e.g. 6 swords gives 60° steps, so weapon i sits at yaw
            // 60·i. With no swords, the loop body never runs.
            float angleStep = 360f / totalSword;
            
            for (int i = 0; i < totalSword; i++)
            {
                FinalBossSwordWeapon weapon = _bossController.FinalBossCurrentMeleeWeapons[i];

                // lựa chọn angle chéo và angle ngửa
                float angleX = i % 2 == 0 ? Random.Range(5f, 60f) : 0;
                // Even-indexed weapons get a random tilt of 5–60°, while odd ones stay level. The
                // result is forward rotated by that tilt and by this weapon's yaw.
                Vector3 dir = Quaternion.Euler(angleX, angleStep * i, 0) * Vector3.forward;
                
                // Mathf.Cos takes radians, so angleX is converted from degrees and the scale factor
                // shrinks steadily as the tilt grows.
                float validRadius = _bossController.GetSwordSkillConfig().attack3Data.radiusAnchorBeforeGyrateWeapon * Mathf.Abs(Mathf.Cos(angleX * Mathf.Deg2Rad));
                // The remaining growth room is the configured maximum minus the starting radius.
                // For example, an anchor of 4 at a 60° tilt gives 4·0.5 = 2, so a maximum of 10
                // leaves 8.
                float maxRadius = _bossController.GetSwordSkillConfig().attack3Data.maxRadiusGyrateWeapon - validRadius;
                FinalBossSwordWeaponAttackData attackData = new FinalBossSwordWeaponAttackData
                {
                    direction = dir,
                    radius = validRadius,
                    maxRadiusGyrateWeapon = maxRadius, 
                    radiusAddPerDeltaTime = _bossController.GetSwordSkillConfig().attack3Data.radiusAddPerDeltaTime, 
                    yPosition = _bossController.GetSwordSkillConfig().attack3Data.anchorYPosition,
                    angle = angleStep * i,
                    gyrateTimingProfile = _bossController.GetSwordSkillConfig().attack3Data.gyrateTimingProfile
                };
                
                // The target position is zero. Placement comes from direction, angle and radius in
                // attackData, with no mirroring.
                weapon.SetAttack(Vector3.zero, attackPattern, attackData, SlashMirrorMode.NONE);
            }
            
            // The sound timer starts only after every weapon has been launched.
            Coroutine startAttack = StartCoroutine(PlaySoundDelay());
            _coroutines.Add(startAttack);
        }

        IEnumerator PlaySoundDelay()
        {
            yield return new WaitForSeconds(_bossController.GetSwordSkillConfig().attack3Data.startSfxDelay);
            // The stop timer is scheduled only when a valid id comes back, so a failed play leaves
            // nothing to stop later.
            _spinSfxId = _soundPlayer.PlayControllableSfxSoundAudioBundle(_bossData.audioBundle.swordSpin, true, 0.1f, 0.1f);
            if (_spinSfxId != -1)
            {
                Coroutine stopSfx = StartCoroutine(StopSfxDelay());
                _coroutines.Add(stopSfx);
            }
        }

        IEnumerator StopSfxDelay()
        {
            // Ends the spin sound after durationSfx, counted from the moment it started.
            yield return new WaitForSeconds(_bossController.GetSwordSkillConfig().attack3Data.durationSfx);
            StopSfx();
        }

        /// <summary>
        /// HandleStopCoroutine already stops the sound and removes the events. The repeated calls
        /// below find _spinSfxId at -1, and removing a handler that is not subscribed has no
        /// effect. Skill state is cleared here without the IsEcsReady check.
        /// </summary>
        protected override void OnStop()
        {
            HandleStopCoroutine();
            _bossController.FinalBossSkillState = FinalBossSkillState.None;
            StopSfx();
            RemoveEvent();
        }

        void RemoveEvent()
        {
            _pauseGame.OnUnpauseGame -= UnpauseGameHandle;
            _pauseGame.OnPauseGame -= PauseGameHandle;
        }

        void UnpauseGameHandle()
        {
            // On unpause, PauseSound is called with true for the current spin sound.
            if (_spinSfxId != -1)
            {
                _soundPlayer.PauseSound(_spinSfxId, true);
            }
        }

        void PauseGameHandle()
        {
            // On pause, PauseSound is called with false for the current spin sound.
            if (_spinSfxId != -1)
            {
                _soundPlayer.PauseSound(_spinSfxId, false);
            }
        }

        void StopSfx()
        {
            if (_spinSfxId != -1)
            {
                // Resetting the id afterwards makes later calls and pause events skip the sound
                // player.
                _soundPlayer.StopSound(_spinSfxId);
                _spinSfxId = -1;
            }
        }
    }
}
