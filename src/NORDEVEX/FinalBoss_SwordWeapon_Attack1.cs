/*
 * Runs one boss sword attack as a NodeCanvas action. It stops the boss and has each held melee
 * weapon play its thrust setup, then spawns a configured number of separate swords above a point
 * placed at the hero and drives each one down onto a spot near the hero. OnExecute starts three
 * coroutines on independent timers: StartAttack leads to SetAttack, which spawns the swords and
 * ground indicators one by one and starts an Attack coroutine per sword; ResetSpeed restores the
 * boss speed and the anchor; StartEndAction ends the action. OnUpdate animates the indicators each
 * frame through a shader vector, while each thrust is a DOTween tween. OnStop and
 * HandleStopCoroutine share the tracked coroutine, sword, indicator and effect lists and tear them
 * down.
 */
using System.Collections;
using System.Collections.Generic;
using Dreamteck.Splines;
using NodeCanvas.Framework;
using ParadoxNotion;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using DG.Tweening;
using VContainer;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
    /// <summary>
    /// Each execution relies on OnInit having cached the controller, services, anchor and origin
    /// values. Timings and sizes are read through GetSwordSkillConfig at each use rather than being
    /// cached.
    /// </summary>
    public class FinalBoss_SwordWeapon_Attack1 : ActionTask
    {
        
        IHeroPositionProvider _heroPosition;
        ILevelLayoutProvider _levelLayoutProvider;
        ISoundPlayer _soundPlayer;
        FinalBossController _bossController;
        FinalBossData _bossData;
        /// <summary>
        /// Captured once in OnInit; OnExecute sets the speed to 0, and both ResetSpeed and OnStop
        /// put this value back.
        /// </summary>
        float _bossSpeedOrigin;
        /// <summary>
        /// SetupIndicator spawns indicators at zero scale, and ProcessIndicator restores this
        /// prefab scale on their first frames.
        /// </summary>
        Vector3 _localIndicatorScaleOrigin;
        private EntityManager _entityManager;
        /// <summary>
        /// Holds the coroutines this task starts, including one Attack per spawned sword, so that
        /// OnStop and HandleStopCoroutine can stop them.
        /// </summary>
        List<Coroutine> _coroutines;
        /// <summary>
        /// Entries are structs, so ProcessIndicator writes each changed copy back by index.
        /// </summary>
        List<IndicatorAttackData> _indicatorAttackData = new List<IndicatorAttackData>();
        /// <summary>
        /// Ground impact effects spawned on landing, kept so that HandleStopCoroutine can destroy
        /// any that still exist.
        /// </summary>
        List<GameObject> _vFXImpact;
        private string _positionAttack = "anchor_attack1";
        private GameObject _positionAttackObj;
        /// <summary>
        /// Target points chosen during the current execution. CheckCorruptAttackPosition tests new
        /// candidates against them, and OnStop clears the list.
        /// </summary>
        private List<Vector3> _attackPosition;
        /// <summary>
        /// SetAttack moves the anchor in world space, and ResetSpeed restores this local position.
        /// </summary>
        private Vector3 _localPositionOrigin;
        /// <summary>
        /// Maps each spawned sword root to its cloned material, so SetSwordDissolve can animate
        /// each dissolve without changing the shared asset.
        /// </summary>
        private Dictionary<GameObject, Material> _swords;
        /// <summary>
        /// Resolves the sound, hero position and level layout services from the shared container
        /// and locates the anchor child by name. It records the origin values that later steps
        /// restore and subscribes HandleStopCoroutine to the controller's shutdown and destroy
        /// events.
        /// </summary>
        protected override string OnInit()
        {
            _bossController = agent.GetComponent<FinalBossController>();
            if (!_bossController)
            {
                Debug.Log("Final Boss Controller " + name + " : bossController Null");
            }

            _bossData = (FinalBossData)_bossController.BossDataSO;
            _heroPosition = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _levelLayoutProvider = CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>();
            _attackPosition = new List<Vector3>();
            _swords = new Dictionary<GameObject, Material>();
            _positionAttackObj = _bossController.BossTransform.FindDeepChild(_positionAttack).gameObject;
            _localPositionOrigin = _positionAttackObj.transform.localPosition;
            _localIndicatorScaleOrigin = _bossController.GetSwordSkillConfig().attack1Data.indicatorSetting.indicatorPrefab.transform.localScale;
            _bossSpeedOrigin = _bossController.GetBossSpeed();
            _vFXImpact = new List<GameObject>();
            _coroutines = new List<Coroutine>();
            _bossController.onShutDown += HandleStopCoroutine;
            _bossController.onDestroy += HandleStopCoroutine;
            return base.OnInit();
        }

        /// <summary>
        /// Stops the tracked coroutines from last to first, dropping null handles, then destroys
        /// any spawned swords, impact effects and indicator objects. Unity's overloaded null check
        /// skips objects that were already destroyed elsewhere.
        /// </summary>
        void HandleStopCoroutine()
        {
            if(_coroutines.Count > 0)
            {
                for (int i = _coroutines.Count - 1; i >= 0; i--)
                {

                    if (_coroutines[i] == null)
                    {
                        _coroutines.RemoveAt(i);
                        continue;
                    }

                    StopCoroutine(_coroutines[i]);
                }
            }
            _coroutines.Clear();

            if (_swords.Count > 0)
            {
                foreach (var pair in _swords)
                {
                    if (pair.Key != null)
                        GameObject.Destroy(pair.Key);
                }

                _swords.Clear();
            }


            if (_vFXImpact.Count > 0)
            {
                foreach (var vFX in _vFXImpact)
                {
                    if (vFX != null)
                        GameObject.Destroy(vFX);
                }

                _vFXImpact.Clear();
            }

            // Walking backwards keeps the remaining indices valid while entries are removed inside
            // the loop.
            if(_indicatorAttackData.Count > 0)
            {
                for(int i = _indicatorAttackData.Count - 1 ; i >= 0; i--)
                {
                    var data = _indicatorAttackData[i];
                    if (data.indicatorObj != null)
                    {
                        GameObject.Destroy(data.indicatorObj);
                        _indicatorAttackData.Remove(data);
                    }
                }
            }
        }
        
        
        /// <summary>
        /// Ends at once as a success when ECS is not ready. Otherwise it marks the boss as in a
        /// skill, freezes it at speed 0 and starts three coroutines on separate configured timers.
        /// The end time therefore comes from timeWaitBeforeEndAction, not from the swords landing.
        /// </summary>
        protected override void OnExecute()
        {
            if (!_bossController.IsEcsReady)
            {
                EndAction(true);
                return;
            }
            _bossController.FinalBossSkillState = FinalBossSkillState.InSkill;
            _bossController.SetBossSpeed(0);
            _bossController.SetAttack(1);

            var coroutine = StartCoroutine(StartAttack());
            var coroutine1 = StartCoroutine(ResetSpeed());
            var coroutine2 = StartCoroutine(StartEndAction());
            _coroutines.Add(coroutine);
            _coroutines.Add(coroutine1);
            _coroutines.Add(coroutine2);

        }

        /// <summary>
        /// Re-checks ECS readiness after delayBeforeAttack, because the boss can change state
        /// during the wait. The handed-off SetAttack coroutine is tracked as well.
        /// </summary>
        IEnumerator StartAttack()
        {
            yield return new WaitForSeconds(_bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill1.delayBeforeAttack);

            if (!_bossController.IsEcsReady)
            {
                EndAction(true);
                yield break;
            }

            var coroutine = StartCoroutine(SetAttack());
            _coroutines.Add(coroutine);
        }

        /// <summary>
        /// Places the indicator at the target's x and z at the configured height, hidden at zero
        /// scale. The material is cloned so each indicator's shader vector is independent. The
        /// track duration is delayTimeBeforeThrust plus durationThrust, for example 0.8 + 0.4 = 1.2
        /// s, which matches Attack's wait plus the thrust tween.
        /// </summary>
        void SetupIndicator(GameObject swordObj, Vector3 position)
        {
            GameObject indicatorObj = GameObject.Instantiate(_bossController.GetSwordSkillConfig().attack1Data.indicatorSetting.indicatorPrefab);
            var posY = position;
            posY.y = _bossController.GetSwordSkillConfig().attack1Data.indicatorSetting.offsetYIndicator;
            indicatorObj.transform.position = posY;
            indicatorObj.transform.localScale = Vector3.zero;
            var mr = indicatorObj.GetComponent<MeshRenderer>();
            var cloneMaterial = GameObject.Instantiate(mr.sharedMaterial);
            mr.material = cloneMaterial;


            float distance = Vector3.Distance(indicatorObj.transform.position, _positionAttackObj.transform.position);
            float duration = _bossController.GetSwordSkillConfig().attack1Data.delayTimeBeforeThrust +
                             _bossController.GetSwordSkillConfig().attack1Data.durationThrust;
            var indicatorAttackData = new IndicatorAttackData()
            {
                sword = swordObj,
                indicatorObj = indicatorObj,
                cloneMaterial = cloneMaterial,
                clean = false,
                fadeInDuration = _bossController.GetSwordSkillConfig().attack1Data.indicatorSetting.fadeInDuration,
                fadeOutDuration = _bossController.GetSwordSkillConfig().attack1Data.indicatorSetting.fadeOutDuration,
                fadeTimer = 0.0f,
                radius = _bossController.GetSwordSkillConfig().attack1Data.indicatorSetting.radiusIndicator,
                targetTrackDuration = duration,
                timer = 0.0f,
                rotValue = 0.0f
            };
            _indicatorAttackData.Add(indicatorAttackData);
        }
        
        /// <summary>
        /// Works in two phases. First, every melee weapon the boss currently holds gets the
        /// SetupThrust pattern in turn. Then attack1Data.numberSword separate swords are spawned,
        /// each with its own target, indicator and Attack coroutine. Both phases are spaced by the
        /// same interval plus jitter.
        /// </summary>
        IEnumerator SetAttack()
        {
            var attackPattern = AttackPattern.SetupThrust;
            int numberSword = _bossController.FinalBossCurrentMeleeWeapons.Count;
            // With durationAttack 2 s and 4 held weapons, each step is 0.5 s. The spawned-sword
            // phase reuses this interval, although its count comes from attack1Data.numberSword.
            float intervalBetweenAttack = _bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill1.durationAttack / numberSword;
            // The anchor jumps to the hero's current x and z and keeps its own height. Every
            // spawned sword starts from this point until ResetSpeed restores the anchor.
            _positionAttackObj.transform.position = new Vector3(_heroPosition.GetTargetPosition().x,
                _positionAttackObj.transform.position.y, _heroPosition.GetTargetPosition().z);

            foreach (var sword in _bossController.FinalBossCurrentMeleeWeapons)
            {
                if (!_bossController.IsEcsReady)
                {
                    EndAction(true);
                    yield break;
                }

                var swordData = new FinalBossSwordWeaponAttackData()
                {
                    swordThrustData = new FinalBossSwordAttack1Setup()
                    {
                        swordThrustTiming = _bossController.GetSwordSkillConfig().attack1Data.swordThrustTiming
                    }
                };
                sword.SetAttack(Vector3.zero, attackPattern, swordData);
                
                if(_bossData.audioBundle.swordFall_Up != null)
                {
                    _soundPlayer.PlayThrottledSFXSound(_bossData.audioBundle.swordFall_Up);
                }
                var jitter = _bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill1.jitter;
                var offsetTime = Random.Range(jitter.x, jitter.y);
                // With a 0.5 s interval and jitter (-0.1, 0.1), the wait falls between 0.4 and 0.6
                // s. A large negative jitter could go below zero, which the clamp prevents.
                var finalTime = intervalBetweenAttack + offsetTime;

                if (finalTime < 0)
                {
                    finalTime = 0;
                }
               
                yield return new WaitForSeconds(finalTime);
                
            }
            
            // When ECS readiness drops, the loop stops spawning, and break ends the coroutine
            // because nothing follows the loop.
            for (int i = 0; i < _bossController.GetSwordSkillConfig().attack1Data.numberSword; i++)
            {
                if (!_bossController.IsEcsReady)
                {
                    EndAction(true);
                    break;
                }

                var swordAttackObj = GameObject.Instantiate(_bossController.GetSwordSkillConfig().attack1Data.swordAttackPrefab);
                swordAttackObj.transform.position = _positionAttackObj.transform.position;
                // The child named swordObjectName carries the mesh and receives the damage
                // collider.
                var swordAttack = swordAttackObj.transform.FindDeepChild(_bossController.GetSwordSkillConfig().attack1Data.swordObjectName);
                if (swordAttack != null)
                {
                    var mR = swordAttack.GetComponent<MeshRenderer>();
                    if (mR)
                    {
                        // The sword is registered in _swords only when this child has a
                        // MeshRenderer, so the dissolve and the later cleanup cover only those
                        // swords.
                        var cloneMaterial = GameObject.Instantiate(mR.sharedMaterial);
                        mR.material = cloneMaterial;
                        _swords.Add(swordAttackObj, cloneMaterial);
                    }
                    
                    _entityManager = _bossController.EntityManager;

                    // Damage is the boss entity's projectile damage scaled by the skill1 factor:
                    // 100 with scaling 0.5 gives 100 * 1.5 = 150.
                    var finalDamage = _entityManager.GetComponentData<UnitStatComponent>(_bossController.BossEntity).damageProjectile;
                    
                    var checkWeaponCollider = swordAttack.gameObject.AddComponent<FinalBossCheckWeaponCollider>();
                    checkWeaponCollider.Damage = finalDamage * (1f + _bossController.GetSwordSkillConfig().skillDamageScaling.skill1);
                    // Damage checks stay on during the thrust, and Shake turns them off on
                    // landing.
                    checkWeaponCollider.CheckCollider = true;
                }
                
                //Calculate Position
                Vector3 attackPosition = _heroPosition.GetTargetPosition();
                // Each Random.insideUnitCircle call draws a fresh point, so the offset's x and z
                // come from two separate samples. Each lies within plus or minus
                // radiusGetTargetPosition of the hero.
                var offsetAttackPosition = new Vector3(Random.insideUnitCircle.x, 0, Random.insideUnitCircle.y) *
                                  _bossController.GetSwordSkillConfig().attack1Data.radiusGetTargetPosition;
                attackPosition = _heroPosition.GetTargetPosition() + offsetAttackPosition;

                // A candidate is rerolled while it lies within radiusSword of an earlier target or
                // outside the level layout. After 101 rerolls the last candidate is kept, even if
                // it still fails both checks.
                int testAttackLoopCount = 0;
                while (CheckCorruptAttackPosition(attackPosition)||!_levelLayoutProvider.IsWithinLevelLayout(attackPosition))
                {
                    offsetAttackPosition = new Vector3(Random.insideUnitCircle.x, 0, Random.insideUnitCircle.y) *
                                         _bossController.GetSwordSkillConfig().attack1Data.radiusGetTargetPosition;
                    attackPosition = _heroPosition.GetTargetPosition() + offsetAttackPosition;
                
                    testAttackLoopCount++;

                    if (testAttackLoopCount > 100)
                    {
                        break;
                    }
                }
                
                // Recorded before the next sword is spawned, so later candidates keep their
                // distance from this one.
                _attackPosition.Add(attackPosition);

                //Setup Indicator
                SetupIndicator(swordAttackObj, attackPosition);

                
                var jitter = _bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill1.jitter;
                var offsetTime = Random.Range(jitter.x, jitter.y);
                var finalTime = intervalBetweenAttack + offsetTime;

                if (finalTime < 0)
                {
                    finalTime = 0;
                }

                //Attack Sword
                var coroutine = StartCoroutine(Attack(swordAttackObj, attackPosition));
                // Tracking the Attack coroutine lets a stop also cancel thrusts that have not
                // launched yet.
                _coroutines.Add(coroutine);
                // The loop does not wait for this thrust. Swords overlap whenever the interval is
                // shorter than delayTimeBeforeThrust plus durationThrust.
                yield return new WaitForSeconds(finalTime);
            }
            

        }

        /// <summary>
        /// Holds the sword at the anchor for delayTimeBeforeThrust, then launches it along a
        /// straight line to its target. The coroutine quits if the sword was destroyed in the
        /// meantime, for example by HandleStopCoroutine.
        /// </summary>
        IEnumerator Attack(GameObject sword, Vector3 position)
        {
            yield return new WaitForSeconds(_bossController.GetSwordSkillConfig().attack1Data.delayTimeBeforeThrust);

            if (!_bossController.IsEcsReady)
            {
                EndAction(true);
                yield break;
            }

            if (sword == null )
            {
                yield break;
            }
            
            // The direction is fixed here, from the sword's current position to the target, and
            // the thrust uses it for the sword's rotation on every frame.
            var direction = Vector3.Normalize(position - sword.transform.position);
            SwordAttack(sword, direction, position);
        }

        /// <summary>
        /// Tweens t from 0 to 1 over durationThrust with thrustEase and lerps the sword from its
        /// start to the target. Once the sword is no farther from the target than swordTipLenght,
        /// it counts as landed: Shake runs, and later updates return early, so the sword stays
        /// there. OnComplete calls Shake if that check never fired.
        /// </summary>
        private void SwordAttack(GameObject sword, Vector3 direct, Vector3 targetPosition)
        {
            if (sword == null)
            {
                return;
            }
            
            var sourcePos = sword.transform.position;
            // Captured by both callbacks, this flag limits Shake to one call per thrust.
            bool shake = false;
            Sequence sequence = DOTween.Sequence();
            sequence.Append(DOTween.To(() => 0f, (float t) =>
            {
                if (_bossController == null || !_bossController.IsEcsReady)
                {
                    return;
                }

                var positionTip = sword.transform.position + direct * _bossController.GetSwordSkillConfig().attack1Data.swordTipLenght;
                float distanceTo = Vector3.Distance(sword.transform.position, targetPosition);

                if (_bossController.GetSwordSkillConfig().attack1Data.swordTipLenght >= distanceTo)
                {
                    if (!shake)
                    {
                        shake = true;
                        Shake();
                    }

                    return;
                }
                
                
                // sourcePos was captured before the tween, so the lerp always spans the full line
                // from start to target. An eased t of 0.5 puts the sword at the midpoint.
                var follow = Vector3.Lerp(sourcePos, targetPosition, t);
                sword.transform.position = follow;
                // view up when direction point up
                sword.transform.rotation =
                    Quaternion.LookRotation(direct, Vector3.up) *
                    Quaternion.Euler(0, 0, _bossController.GetSwordSkillConfig().attack1Data.rotationWeaponAxisZ);
            }, 1f, _bossController.GetSwordSkillConfig().attack1Data.durationThrust)
                .SetEase(_bossController.GetSwordSkillConfig().attack1Data.thrustEase).OnStart(() =>
                {
                    if (_bossData.audioBundle.swordFall_StartFall != null)
                    {
                        _soundPlayer.PlayThrottledSFXSound(_bossData.audioBundle.swordFall_StartFall);
                    }
                })
                .OnComplete(() =>
                {
                    if (!shake)
                    {
                        shake = true;
                        Shake();
                    }


                }));

            

            // Handles landing. It turns off damage checks on every collider component in the
            // sword's hierarchy and shakes that collider's parent. It also hides the named effect
            // child, spawns the ground effect at the target and plays the end sound.
            void Shake()
            {
                if (_bossController == null || !_bossController.IsEcsReady)
                {
                    return;
                }

                var checkWeaponColliders = sword.GetComponentsInChildren<FinalBossCheckWeaponCollider>();
                
                if (checkWeaponColliders.Length > 0)
                {
                    foreach (var checkWeaponCollider in checkWeaponColliders)
                    {
                        checkWeaponCollider.CheckCollider = false;
                    }
                    
                    // The collider was added to the swordObjectName child, so this shakes the
                    // object directly above it.
                    ShakeWeapon(checkWeaponColliders[0].transform.parent.gameObject);
                }
                
                //VFX
                var vFX = sword.transform.FindDeepChild(_bossController.GetSwordSkillConfig().attack1Data.vFXObjectName);
                if (vFX != null)
                {
                    vFX.gameObject.SetActive(false);
                }
                if(_bossController.GetSwordSkillConfig().attack1Data.vFXImpactOnGround != null)
                {
                    var vFXImpact = GameObject.Instantiate(_bossController.GetSwordSkillConfig().attack1Data.vFXImpactOnGround);
                    vFXImpact.transform.position = targetPosition;

                    // With a delay of zero or less, the effect stays until HandleStopCoroutine
                    // destroys it. In both cases it is tracked in _vFXImpact.
                    if(_bossController.GetSwordSkillConfig().attack1Data.delayDestroyVFX > 0)
                    {
                        GameObject.Destroy(vFXImpact, _bossController.GetSwordSkillConfig().attack1Data.delayDestroyVFX);
                    }
                    _vFXImpact.Add(vFXImpact);
                }

                if(_bossData.audioBundle.swordFall_End != null)
                {
                    _soundPlayer.PlayThrottledSFXSound(_bossData.audioBundle.swordFall_End);
                }
            }

            // Joins a rotation shake, configured from attack1Data and eased with weaponShakeEase,
            // into the thrust's sequence.
            void ShakeWeapon(GameObject gameObject)
            {
                if (_bossController == null || !_bossController.IsEcsReady)
                {
                    return;
                }
                var shakeDuration = _bossController.GetSwordSkillConfig().attack1Data.shakeDuration;
                var shakeStrength = _bossController.GetSwordSkillConfig().attack1Data.strength;
                var vibrato = _bossController.GetSwordSkillConfig().attack1Data.vibrato;
                var shakeRandomness = _bossController.GetSwordSkillConfig().attack1Data.randomness;
                var shakeFadeOut = _bossController.GetSwordSkillConfig().attack1Data.fadeOut;

                sequence.Join(gameObject.transform.DOShakeRotation(
                        shakeDuration,
                        shakeStrength,
                        vibrato,
                        shakeRandomness,
                        shakeFadeOut, ShakeRandomnessMode.Full)
                        .SetEase(_bossController.GetSwordSkillConfig().attack1Data.weaponShakeEase)
                );

            }
        }

        /// <summary>
        /// Returns true when the candidate lies within radiusSword of any chosen target, boundary
        /// included. With radiusSword 2 and a target at the origin, (1.5, 0, 0) is rejected and
        /// (2.5, 0, 0) passes. An empty list accepts every candidate.
        /// </summary>
        bool CheckCorruptAttackPosition(Vector3 targetPosition)
        {
            if (_attackPosition.Count > 0)
            {
                foreach (var vector3 in _attackPosition)
                {
                    float distance = Vector3.Distance(targetPosition, vector3);

                    if (distance <= _bossController.GetSwordSkillConfig().attack1Data.radiusSword)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Indicators are animated only here, so they advance only while the action is running.
        /// </summary>
        protected override void OnUpdate()
        {
            if (!_bossController.IsEcsReady)
            {
                EndAction(true);
                return;
            }
            ProcessIndicator();
        }

        /// <summary>
        /// Animates each indicator through one shader vector: x is the radius, which grows over
        /// fadeInDuration; y is the fill; z is elapsed time, used as rotation; w is the opacity
        /// during fade-out. Entries are walked from last to first, so removing a finished entry
        /// does not skip the next one.
        /// </summary>
        void ProcessIndicator()
        {
            if (_indicatorAttackData.Count <= 0)
            {
                return;
            }

            //Process Indicator
            for (int index = _indicatorAttackData.Count - 1; index >= 0; index--)
            {
                var data = _indicatorAttackData[index];

                if (data.clean)
                {
                    continue;
                }
                
                // Indicators are spawned at zero scale and get their prefab scale back here. The
                // timer check limits this to their early frames.
                if(data.timer <= 0.2f && data.indicatorObj.transform.localScale == Vector3.zero)
                {
                    data.indicatorObj.transform.localScale = _localIndicatorScaleOrigin;
                }
                
                data.timer+= Time.deltaTime;
                data.rotValue += Time.deltaTime;

                var rot = data.rotValue;
                var radius = data.radius;
                var scaleValue = 1.0f;

                //Fade
                float fadeFactor = 1.0f;

                // The radius ramps up linearly: with fadeInDuration 0.5 s and 0.25 s elapsed, it
                // is half of data.radius, and it stays at full size after 0.5 s.
                float fadeInInd = data.rotValue / data.fadeInDuration;
                if (fadeInInd <= 1.0f)
                {
                    radius = Mathf.Lerp(0f, data.radius, fadeInInd);
                }
                else if (fadeInInd > 1f)
                {
                    radius = data.radius;
                }


                // The fill goes from 0 to 1 over targetTrackDuration, which is the delay before
                // the thrust plus the thrust duration. The warning is therefore full when the sword lands.
                float scaleInd = data.timer / data.targetTrackDuration;
                scaleValue = Mathf.Lerp(0.0f, 1.0f, scaleInd);

                // When the linked sword is destroyed, the indicator is pushed into its finishing
                // state and removed at the end of this same pass.
                if(_indicatorAttackData[index].sword == null)
                {
                    data.clean = true;
                    scaleInd = 1.0f;
                }

                if (scaleInd >= 1)
                {
                    //Fade out after reaching target
                    data.fadeTimer += Time.deltaTime;

                    // unlerp(fadeOut, 0, fadeTimer) equals 1 - fadeTimer / fadeOut. With
                    // fadeOutDuration 0.4 and 0.1 s of fade, the opacity is 0.75. The clamp keeps
                    // the value within 0 to 1 once the timer passes the duration.
                    fadeFactor = math.unlerp(data.fadeOutDuration, 0, data.fadeTimer);
                    fadeFactor = math.clamp(fadeFactor, 0, 1);

                    if (data.fadeTimer >= data.fadeOutDuration)
                    {
                        data.clean = true;
                    }
                }
                float4 finalScale = new float4(radius, scaleValue, rot, fadeFactor);
                data.cloneMaterial.SetVector("_HybridScaleVector", finalScale);

                // Without this write-back of the struct copy, the timers and fade state would
                // never advance.
                _indicatorAttackData[index] = data;
                if (_indicatorAttackData[index].clean)
                {
                    GameObject.Destroy(_indicatorAttackData[index].indicatorObj);
                    _indicatorAttackData.Remove(_indicatorAttackData[index]);
                }
            }
        }

        /// <summary>
        /// After timeResetDataOrigin, the boss gets its stored speed back and the anchor returns to
        /// its OnInit local position, whether or not the swords have landed.
        /// </summary>
        IEnumerator ResetSpeed()
        {
            yield return new WaitForSeconds(_bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill1.timeResetDataOrigin);

            if (!_bossController.IsEcsReady)
            {
                EndAction(true);
                yield break;
            }
            _bossController.SetBossSpeed(_bossSpeedOrigin);
            _positionAttackObj.transform.localPosition = _localPositionOrigin;
        }

        /// <summary>
        /// Ends the action as a success after timeWaitBeforeEndAction, independent of how far the
        /// attack has progressed.
        /// </summary>
        IEnumerator StartEndAction()
        {
            yield return new WaitForSeconds(_bossController.GetSwordSkillConfig().timeAttackSkill.timeAttackSkill1.timeWaitBeforeEndAction);
            EndAction(true);
        }


        /// <summary>
        /// Sets held weapons to Rest, dissolves spawned swords and restores the speed only when the
        /// controller reports IsReady, which is a different flag from IsEcsReady. Indicators,
        /// stored targets and coroutines are cleared in every case, and the skill state is set back
        /// to None.
        /// </summary>
        protected override void OnStop()
        {
            if (_bossController.IsReady)
            {
                foreach (var sword in _bossController.FinalBossCurrentMeleeWeapons)
                {
                    var swordData = new FinalBossSwordWeaponAttackData()
                    {
                        swordThrustData = new FinalBossSwordAttack1Setup()
                        {
                            swordThrustTiming = _bossController.GetSwordSkillConfig().attack1Data.swordThrustTiming
                        }
                    };
                    sword.SetAttack(Vector3.zero, AttackPattern.Rest, swordData);
                }
                
                SetSwordDissolve();
                
                _bossController.SetBossSpeed(_bossSpeedOrigin);
            }

            if (_indicatorAttackData.Count > 0)
            {
                for (int i = _indicatorAttackData.Count - 1; i >= 0; i--)
                {
                    var data = _indicatorAttackData[i];
                    if(data.indicatorObj != null)
                    {
                        GameObject.Destroy(data.indicatorObj);
                        _indicatorAttackData.Remove(data);
                    }
                }
            }
            // Clearing the targets lets the spacing check start fresh in the next execution.
            _attackPosition.Clear();
            _indicatorAttackData.Clear();

            if (_coroutines.Count > 0)
            {
                
                for(int i = _coroutines.Count - 1; i >= 0 ;i--)
                {
                    if (_coroutines[i] == null)
                    {
                        _coroutines.RemoveAt(i);
                        continue;
                    }

                    StopCoroutine(_coroutines[i]);
                }
            }
            _coroutines.Clear();

            _bossController.FinalBossSkillState = FinalBossSkillState.None;
        }

        /// <summary>
        /// Tweens a dissolve value from 0 to 1 over disappearSpeed with disappearEase. Each update
        /// writes it to every live sword's cloned material, and on completion the swords are
        /// destroyed and _swords is emptied. Nothing happens when no sword was registered.
        /// </summary>
        void SetSwordDissolve()
        {
            if (_swords.Count > 0)
            {
                var timingProfile = _bossController.GetSwordSkillConfig().attack1Data.swordThrustTiming;
                Sequence sequence = DOTween.Sequence();
                DOTween.To(() => 0f, (float value) =>
                    {
                        foreach (var pair in _swords)
                        {
                            if(pair.Key != null)
                                pair.Value.SetFloat("_DissolveIntensity", value);
                        }

                    },
                        1f, timingProfile.disappearSpeed)
                    .SetEase(timingProfile.disappearEase)
                    .OnComplete(() =>
                    {
                        foreach (var pair in _swords)
                        {
                            if (pair.Key != null)
                                GameObject.Destroy(pair.Key);
                        }
                        _swords.Clear();
                    });
            }
        }

       
    }
}   
