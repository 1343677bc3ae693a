using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Makes the status effects on units act as their ids say: a burn, a poison or a bleeding
    /// (Hemorrhagic) deals its value in damage each second while it lasts, the first as it lands,
    /// and a paralysis holds the unit where it stands (the UnitMoveSystem asks IsParalysed). The
    /// UCCleanSystem counts their durations down and removes them.
    /// </summary>
    public class StatusEffectSystem : SystemBase
    {
        /// <summary>Seconds between two damage ticks of an effect.</summary>
        public const float TickInterval = 1f;

        /// <summary>Whether a paralysis is on the unit.</summary>
        public static bool IsParalysed(EntityManager entityManager, Entity entity)
        {
            if (!entityManager.HasComponent<StatusEffectComponent>(entity))
            {
                return false;
            }

            foreach (var effect in entityManager.GetBuffer<StatusEffectComponent>(entity))
            {
                if (effect.statusID == StatusEffectID.Paralysis)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool DealsDamage(StatusEffectID statusID)
        {
            return statusID == StatusEffectID.Burn || statusID == StatusEffectID.Poison || statusID == StatusEffectID.Hemorrhagic;
        }

        protected override void OnUpdate()
        {
            float deltaTime = Time.deltaTime;
            var entities = EntityManager.CreateEntityQuery(typeof(StatusEffectComponent), typeof(UnitStatComponent), typeof(UnitMoveComponent)).ToEntityArray(Allocator.Temp);
            foreach (var entity in entities)
            {
                var move = EntityManager.GetComponentData<UnitMoveComponent>(entity);
                if (move.die)
                {
                    continue;
                }

                float damage = 0f;
                var buffer = EntityManager.GetBuffer<StatusEffectComponent>(entity);
                for (int i = 0; i < buffer.Length; i++)
                {
                    var effect = buffer[i];
                    if (!DealsDamage(effect.statusID) || effect.value <= 0f)
                    {
                        continue;
                    }

                    // An effect running out this frame ticks no more, so a 3 second burn ticks three
                    // times whichever system runs first; one without a duration lasts.
                    bool lasting = effect.duration <= 0f || effect.duration > deltaTime * 0.5f;
                    if (effect.tickTimer <= 0f && lasting)
                    {
                        damage += effect.value;
                        effect.tickTimer += TickInterval;
                    }

                    effect.tickTimer -= deltaTime;
                    buffer[i] = effect;
                }

                if (damage > 0f && !move.invulnerable)
                {
                    Damage(entity, move, damage);
                }
            }

            entities.Dispose();
        }

        private void Damage(Entity entity, UnitMoveComponent move, float damage)
        {
            var stat = EntityManager.GetComponentData<UnitStatComponent>(entity);
            stat.health -= damage;
            EntityManager.SetComponentData(entity, stat);
            if (stat.health <= 0f)
            {
                move.die = true;
                EntityManager.SetComponentData(entity, move);
            }

            if (CastingSystem.showDamageNumber && DamageNumberManager.Instance != null && EntityManager.HasComponent<Translation>(entity))
            {
                DamageNumberManager.Instance.SpawnDamage(damage, EntityManager.GetComponentData<Translation>(entity).Value);
            }
        }
    }
}
