/*
 * Trigger that damages the hero. While CheckCollider is true, any collider entering on the Hero
 * layer adds Damage, reduced by the hero's DamageReduction, to the game state provider.
 */
using DG.Tweening;
using Hellmade.Sound;
using MoreMountains.Feedbacks;
using UnityAtoms.BaseAtoms;
using Unity.Entities;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class FinalBossCheckWeaponCollider : MonoBehaviour
    {
        private IGameStateProvider _gameStateProvider;
        private IHeroSystemStat _statProvider;
        
        private float _damage;
        public float Damage
        {
            set { _damage = value; }
        }

        public bool CheckCollider
        {
            get { return _checkCollider; }
            set { _checkCollider = value; }
        }

        /// <summary>
        /// Enabled by default; an owner can switch it off so hits are ignored.
        /// </summary>
        private bool _checkCollider = true;
        
        private void OnTriggerEnter(Collider other)
        {
            if (!_checkCollider)
                return;
            
            if (other.gameObject.layer == LayerMask.NameToLayer("Hero"))
            {
                // Providers are resolved on the first hero hit and reused after that.
                _gameStateProvider ??= CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
                _statProvider ??= CoreLifetimeScope.SharedContainer.Resolve<IHeroSystemStat>();
                
                
                // Example: Damage 100 with DamageReduction 0.25 gives 100 × 0.75 = 75.
                float aDamageReductionRatio = 1.0f - _statProvider.DamageReduction;
                _gameStateProvider.AddDamage(_damage * aDamageReductionRatio, 0);
            }
        }
    }
}
