/*
 * Spawns a damaging explosion at the hero's position each time the hero dodges, and describes that
 * effect. OnDodge plays a temporary VFX object and instantiates an ECS entity from a cached,
 * lazily converted prefab. It configures the entity as a manual, pass-through explosion attack
 * with a short lifetime. The cached entity is cleared in OnDisable so it is converted again
 * afterwards.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Transforms;
using Unity.Mathematics;
using VContainer;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/Stage/DodgeExplosionRoutine")]
	public class DodgeExplosionRoutine : ItemBehaviorRoutine
	{
		/// <summary>
		/// Seconds the explosion entity stays alive.
		/// </summary>
		public float lifeTime = 0.2f;

        public float damageBase;
        public float damageScale;
        public bool scaleWithPowerUpStat;
        public PowerUpStatID powerUpStatID;
        [SerializeField]
        private GameObject explosionVFX;
        
        [SerializeField] 
        private GameObject castingEntityPrefab;

        /// <summary>
        /// Entity converted from castingEntityPrefab on first use and reused as the template for
        /// every explosion.
        /// </summary>
        private Entity _castingEntity;

        public override void OnDodge(ICharacterStatProvider statProvider, ICharacterActor characterActor, InstancedItem instancedItem)
        {
            Vector3 playerPosition = statProvider.HeroPosition;

            var vfx = Instantiate(explosionVFX, null);
            vfx.transform.position = playerPosition;
            // The visual is destroyed 2 seconds later, independent of the entity's lifetime.
            Destroy(vfx, 2f);

            // By default damage scales with melee power. For example, a base of 10, a scale of 0.5
            // and melee power 40 give 30. With scaleWithPowerUpStat, the chosen stat replaces
            // melee power and is clamped to at least 0.
            float damage = damageBase + statProvider.CharacterStat.meleePower * damageScale;
            if(scaleWithPowerUpStat)
                damage = damageBase + Mathf.Max(0, statProvider.CharacterStat.GetStatByID(powerUpStatID)) * damageScale;

            var manager = World.DefaultGameObjectInjectionWorld.EntityManager;
            
            // Conversion only happens the first time, or after OnDisable has reset the handle.
            if (_castingEntity == Entity.Null)
            {
                var propGenerator = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>();
                _castingEntity = propGenerator.ConvertEntity(castingEntityPrefab);
            }

            var e = manager.Instantiate(_castingEntity);
            
            // Built as a manual explosion that passes through everything, pushing outward from the
            // hero with force 10.
            var ac = new AttackComponent
            {
                weapon = ItemID.ItemNil,
                itemInstanceID = 0,
                impactType = ImpactType.Explode,
                alwayPassthrough = true,
                passthroughCount = 0,
                manually = true
            };
            ac.damage = damage;
            ac.force = 10f;
            ac.forceOrigin = playerPosition;
                
            manager.SetComponentData(e, ac);
            manager.SetComponentData(e, new Translation { Value = playerPosition});
            manager.SetComponentData(e, new LifeTimeComponent {
                lifetime = lifeTime,
                totalLifetime = lifeTime,
                keepAlive = false
            });
        }

        /// <summary>
        /// A scale above 1 on a stat-scaled explosion has no translated text. A scale of exactly 1
        /// names the stat. A scale below 1, or no stat scaling, uses the generic text.
        /// </summary>
        public override string Description()
        {
            isTranslate = true;
            if(scaleWithPowerUpStat)
            {
                if (damageScale > 1f)
                {
                    return "[Not have Description]";
                }
                else if (damageScale == 1f)
                {
                    var format = TranslationUtil.GetTermTranslationSafe("BEHAVIOR_DodgeExplosion_PowerUpStat_Equal");
                    var powerUp = TranslationUtil.GetTermTranslationSafe(powerUpStatID.ToString().GetPowerup());
                    return format.Replace("{0}", powerUp);
                }
            }
            
            return TranslationUtil.GetTermTranslationSafe("BEHAVIOR_DodgeExplosion");
        }

        private void OnDisable()
        {
            Debug.Log("DodgeExplosionRoutine OnDisable");
            // Clears the cached entity so the next dodge converts the prefab again rather than
            // reusing the old handle.
            _castingEntity = Entity.Null;
        }
	}
}
