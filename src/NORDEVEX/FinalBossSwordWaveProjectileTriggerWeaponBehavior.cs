/*
 * A melee behavior that, on each attack trigger, spawns a sword-wave object, moves it in a
 * straight line along the trigger direction for a set time, then destroys it. Damage rides on an
 * added FinalBossCheckWeaponCollider and is scaled by difficulty when the boss data is
 * FinalBossData. Each object and its tween are kept in lists so DestroyAllSwordWave can kill all
 * tweens and destroy any objects still alive.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class FinalBossSwordWaveProjectileTriggerWeaponBehavior : MeleeWeaponBehavior
    {
        [Header("Projectile")]
        [SerializeField]
        private GameObject projectilePrefab;

        [SerializeField] 
        private float projectileDuration = 2f;

        [SerializeField]
        private float speed = 24f;
        
        [SerializeField]
        private bool enablePinYPosition;
        
        [SerializeField]
        private float pinYPosition = 1f;
        
        private float _damage;
        private BossData_SO _bossData;
        private IGameStateProvider _gameStateProvider;
        
        private List<GameObject> _swordsWave = new List<GameObject>();
        private List<Tween> _tween = new List<Tween>();

        public float Damage
        {
            set {_damage = value;}
        }
        
        public BossData_SO BossData
        {
            set {_bossData = value;}
        }
        
        public float Duration
         {
            get {return projectileDuration;}
            set {projectileDuration = value;}
        }
        
        public float Speed
        {
             get {return speed;}
             set {speed = value;}
        }
        
        public override void AttackTrigger(AttackTrigger trigger, AttackTriggerData triggerData)
        {
            SpawnProjectile(triggerData);
        }

        private void SpawnProjectile(AttackTriggerData triggerData)
        {
            // With pinning on, only Y is replaced. For example, attack point (3, 0.2, 5) with
            // pinYPosition 1 spawns at (3, 1, 5).
            Vector3 spawnPosition = new Vector3(triggerData.attackPosition.x,
                enablePinYPosition ? pinYPosition : triggerData.attackPosition.y,triggerData.attackPosition.z);
            
            GameObject projectile = Instantiate(projectilePrefab);
            projectile.transform.position = spawnPosition;
            projectile.transform.rotation = triggerData.slashRotation;
            _swordsWave.Add(projectile);

            var fireBeamAttack = projectile.AddComponent<FinalBossCheckWeaponCollider>();
            fireBeamAttack.Damage = _damage;
            
            var finalBossData = _bossData as FinalBossData;
            
            if (finalBossData != null)
            {
                // Resolved on first use and then cached for later spawns.
                if (_gameStateProvider == null) _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
                
                var difficultyID = _gameStateProvider.CurrentDifficultyModifier.difficultyID;
                // Replaces the damage set above. For example, _damage 100 with skill2 scaling 0.25
                // gives 100 × 1.25 = 125.
                fireBeamAttack.Damage = _damage * (1f + finalBossData.GetSkillConfigByDifficult(difficultyID).skillDamageScaling.skill2);
            }

            // The tweened value is unused, so the tween acts only as a timer. Each update moves
            // the object by direction × speed × deltaTime, so a unit direction covers about 24 × 2
            // = 48 units with the defaults. The null checks skip objects already destroyed,
            // because Unity reports destroyed objects as null.
            Tween tween = DOTween.To(() => 0f, value => value = 0f, 1.0f, projectileDuration)
                .OnUpdate(() =>
                {
                    if(projectile != null)
                        projectile.transform.position += triggerData.attackDirection * speed * Time.deltaTime;
                })
                .OnComplete(() =>
                {
                    if (projectile != null)
                    {
                        Destroy(projectile);
                    }
                });
            _tween.Add(tween);
        }

        public void DestroyAllSwordWave()
        {
            if (_tween.Count > 0)
            {
                for (int i = 0; i < _tween.Count; i++)
                {
                    // Tweens are killed before their objects are destroyed, so no update or
                    // complete callback runs during cleanup.
                    if(_tween[i] != null)
                        _tween[i].Kill();
                }
                _tween.Clear();
            }
            
            if (_swordsWave.Count > 0)
            {
                // Entries already destroyed when their tween finished read as null and are
                // skipped.
                for (int i = _swordsWave.Count-1; i >= 0; i--)
                {
                    if (_swordsWave[i] == null) continue;
                    Destroy(_swordsWave[i]);
                }
                
                _swordsWave.Clear();
            }
        }
    }
}
