using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// The component that plays an equipped item (a weapon or a shield) in the level: it holds the
    /// item it plays and the anchors it may use, can be activated when its cooldown (the weapon's
    /// attack speed, in seconds) has run out, and is shut down when the weapons are reloaded.
    /// </summary>
    public class ItemPlayerBase : MonoBehaviour
    {
        [SerializeField] private AudioBundle attackSound;

        protected InstancedItem _instancedItem;
        protected IAnchorProvider _anchorProvider;
        protected ISoundPlayer _soundPlayer;
        protected bool _isShutdown;
        protected bool _isInAction;
        protected AttackState _attackState;

        private IWeaponStatProvider _weaponStats;
        private IProximityProvider _proximity;
        private float _lastActivationTime = float.NegativeInfinity;
        private float _nextTargetFindingTime = float.NegativeInfinity;
        private readonly List<Object> _destroyLater = new List<Object>();

        public InstancedItem InstancedItem => _instancedItem;
        public bool IsShutdown => _isShutdown;

        /// <summary>The live stats of the player's weapons.</summary>
        protected IWeaponStatProvider WeaponStats => _weaponStats ??= CoreLifetimeScope.SharedContainer.Resolve<IWeaponStatProvider>();

        /// <summary>
        /// True while the player is running and its cooldown since the last activation is over.
        /// </summary>
        public virtual bool IsReady => !_isShutdown && _instancedItem != null && Time.time - _lastActivationTime >= GetCooldown();

        public virtual void SetData(InstancedItem data)
        {
            _instancedItem = data;
        }

        public void SetAnchorProvider(IAnchorProvider anchorProvider)
        {
            _anchorProvider = anchorProvider;
        }

        /// <summary>
        /// Uses the item when it is ready and starts its cooldown; false when it is not ready.
        /// </summary>
        public virtual bool Activate()
        {
            if (!IsReady)
            {
                return false;
            }

            _lastActivationTime = Time.time;
            return true;
        }

        /// <summary>
        /// The weapon's per-frame drive: when it is ready and an enemy is within its range, it is
        /// activated (its cooldown starts) and the nearest such enemy is given. False otherwise;
        /// a weapon that found no enemy looks again after its target finding delay.
        /// </summary>
        protected bool TryActivateOnNearestTarget(out CachedTarget target)
        {
            target = default;
            if (!IsReady || Time.time < _nextTargetFindingTime || !(_instancedItem.ItemData is InventoryWeaponData weaponData))
            {
                return false;
            }

            _proximity ??= CoreLifetimeScope.SharedContainer.Resolve<IProximityProvider>();
            var range = WeaponStats.GetWeaponRange(weaponData, _instancedItem.Rarity, _instancedItem);
            var targets = _proximity.NearestPriorityCachedTargets(0, 0f, range, 1, Allocator.Temp);
            bool found = targets.Length > 0 && Activate();
            if (found)
            {
                target = targets[0];
            }
            else if (targets.Length == 0)
            {
                _nextTargetFindingTime = Time.time + WeaponStats.GetWeaponTargetFindingDelay(weaponData, _instancedItem.Rarity);
            }

            targets.Dispose();
            return found;
        }

        /// <summary>
        /// Stops the player; it is no longer ready and is skipped when the weapons are cleared.
        /// </summary>
        public virtual void Shutdown()
        {
            _isShutdown = true;
        }

        protected void BeginState(AttackState state)
        {
            _attackState = state;
        }

        protected virtual void BeginAction()
        {
            _isInAction = true;
            _attackState = AttackState.Anticipate;
        }

        protected virtual void EndAction()
        {
            _isInAction = false;
            _attackState = AttackState.None;
        }

        protected void PlayAttackSFX()
        {
            if (attackSound == null)
            {
                return;
            }

            if (_soundPlayer == null)
            {
                _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            }

            _soundPlayer.PlayThrottledSFXSound(attackSound);
        }

        /// <summary>
        /// Destroys the object together with this player.
        /// </summary>
        protected void DestroyLater(Object obj)
        {
            if (obj != null && !_destroyLater.Contains(obj))
            {
                _destroyLater.Add(obj);
            }
        }

        /// <summary>
        /// Destroys the objects handed to DestroyLater.
        /// </summary>
        protected void DestroyLaterObjects()
        {
            foreach (var obj in _destroyLater)
            {
                if (obj != null)
                {
                    Destroy(obj);
                }
            }

            _destroyLater.Clear();
        }

        /// <summary>
        /// Called for a hit of this item that reported a proc back. Nothing by default.
        /// </summary>
        public virtual void HandleProc(ProcPoint procPoint)
        {
        }

        /// <summary>
        /// Puts this item's hit on the casting entity's attack (kept as the prefab authored it
        /// otherwise): the item, and for a weapon its live damage with the hero's general damage
        /// stat, its critical hit chance and modifier, its life steal chance, its radius grown by
        /// its area of effect (a share: 0.2 is a fifth wider), the enemies it passes through more
        /// by its piercing shots, with their damage change, and its knockback pushing away from
        /// the wielder.
        /// </summary>
        protected void SetWeaponHit(Entity castingEntity)
        {
            if (_instancedItem == null)
            {
                return;
            }

            var entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            var attack = entityManager.HasComponent<AttackComponent>(castingEntity)
                ? entityManager.GetComponentData<AttackComponent>(castingEntity)
                : default;
            attack.weapon = _instancedItem.ItemData.ItemID;
            attack.itemInstanceID = _instancedItem.InstanceID;
            if (_instancedItem.ItemData is InventoryWeaponData weaponData)
            {
                var stats = WeaponStats;
                var rarity = _instancedItem.Rarity;
                attack.damage = stats.GetAppliedDamage(stats.GetWeaponDamage(weaponData, rarity, _instancedItem));
                attack.critChance = stats.GetWeaponCritChance(weaponData, rarity, _instancedItem);
                attack.critModifier = stats.GetWeaponCritModifier(weaponData, rarity, _instancedItem);
                attack.lifeStealChance = stats.GetWeaponLifeStealChance(weaponData, rarity, _instancedItem);
                // A radius of 0 reads as 1 where the attack is cast.
                attack.radius = (attack.radius > 0f ? attack.radius : 1f) * (1f + stats.GetWeaponAreaOfEffect(weaponData, rarity, _instancedItem));
                attack.passthroughCount += Mathf.RoundToInt(GetItemStat(ItemStatID.PiercingShots));
                attack.pierceDamageReduce = stats.GetWeaponPierceDamageReduce(_instancedItem);
                attack.force = stats.GetWeaponKnockback(weaponData, rarity);
                attack.forceOrigin = transform.position;
            }

            entityManager.AddComponentData(castingEntity, attack);
        }

        public void DestroySelf()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// Chance (0 to 1) that a kill by this item drops extra gold: the item's IncreasedGold
        /// stat plus its IncreasedGold power-ups.
        /// </summary>
        public virtual float ChanceDropMoreGoldWhenKill()
        {
            return _instancedItem == null ? 0f : GetItemStat(ItemStatID.IncreasedGold);
        }

        /// <summary>
        /// Seconds between activations: the weapon's live attack speed, 0 for other items.
        /// </summary>
        protected virtual float GetCooldown()
        {
            if (!(_instancedItem.ItemData is InventoryWeaponData weaponData))
            {
                return 0f;
            }

            return WeaponStats.GetWeaponAttackSpeed(weaponData, _instancedItem.Rarity, _instancedItem);
        }

        /// <summary>
        /// The item's own value of the stat at its tier plus its power-ups of that stat.
        /// </summary>
        private float GetItemStat(ItemStatID itemStatID)
        {
            _instancedItem.GetIntrinsicStat(itemStatID, out var value);
            foreach (var powerUp in _instancedItem.PowerUps)
            {
                if (powerUp.itemStatID == itemStatID)
                {
                    value += powerUp.value;
                }
            }

            return value;
        }
    }
}
