using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Moves the enemy units (SeekTarget with UnitMoveComponent) on the ground. A unit walks at the
    /// hero at its speed times speedMod, its heading turned by its direction offset, which fades out
    /// within the offset's damping distance of the hero. A keep-distance unit holds keepDistance
    /// from the hero, closing in or backing off. A wandering unit walks from point to point (each
    /// within wanderingRadius of where it stands) while the hero is within its activation distance
    /// but not yet within its break distance. A walking unit within avoidanceDistance of others
    /// moves off them at avoidanceSpeed. A unit does not walk while stationary or before its
    /// hitTimer has run out, and turns to its heading (to the hero when it does not walk) unless
    /// lockRotation. A unit without speed, paralysed or charging (the CastingSystem moves it)
    /// neither walks nor turns. A hit's knockback pushes it along knockbackDirection at
    /// knockbackForce, which damps out.
    /// </summary>
    public class UnitMoveSystem : SystemBase
    {
        /// <summary>How fast every knockback dies out (exponentially, per second), before the unit's own damping.</summary>
        public const float KnockbackDampingBase = 10f;

        /// <summary>A knockback slower than this stops.</summary>
        public const float MinKnockbackForce = 0.05f;

        /// <summary>Distance within which a wandering unit has reached its point.</summary>
        public const float WanderingReachDistance = 0.1f;

        private readonly System.Random _random = new System.Random(7);
        private readonly List<(Entity entity, Vector3 position)> _units = new List<(Entity, Vector3)>();

        protected override void OnUpdate()
        {
            float deltaTime = Time.deltaTime;
            bool hasHero = ProximitySystem.TryGetHeroPosition(out var heroPosition);
            CollectUnits();
            var entities = EntityManager.CreateEntityQuery(typeof(SeekTarget), typeof(UnitMoveComponent), typeof(Translation)).ToEntityArray(Allocator.Temp);
            foreach (var entity in entities)
            {
                var move = EntityManager.GetComponentData<UnitMoveComponent>(entity);
                if (move.die)
                {
                    continue;
                }

                var seek = EntityManager.GetComponentData<SeekTarget>(entity);
                Vector3 position = EntityManager.GetComponentData<Translation>(entity).Value;
                float speed = seek.speed * move.speedMod;
                bool free = speed > 0f && !move.charging && !move.chargeSystem && !StatusEffectSystem.IsParalysed(EntityManager, entity);
                bool walks = hasHero && free && !move.isStationary && move.hitTimer <= 0f;
                move.hitTimer = Mathf.Max(0f, move.hitTimer - deltaTime);

                Vector3 facing = Vector3.zero;
                if (hasHero && free)
                {
                    facing = ((Vector3)heroPosition - position).ToPinnedY();
                    if (walks)
                    {
                        position += Walk(ref seek, position, facing, speed * deltaTime, ref facing);
                        position += Avoidance(entity, position, move) * deltaTime;
                    }
                }

                if (move.knockbackForce > 0f)
                {
                    position += (Vector3)move.knockbackDirection * (move.knockbackForce * deltaTime);
                    move.knockbackForce *= (float)System.Math.Exp(-(KnockbackDampingBase + move.knockbackDamping) * deltaTime);
                    if (move.knockbackForce < MinKnockbackForce)
                    {
                        move.knockbackForce = 0f;
                    }
                }

                EntityManager.SetComponentData(entity, new Translation { Value = position });
                if (!move.lockRotation && facing.magnitude > 0.01f)
                {
                    EntityManager.SetComponentData(entity, new Rotation { Value = Quaternion.LookRotation(facing.normalized, Vector3.up) });
                }

                EntityManager.SetComponentData(entity, move);
                EntityManager.SetComponentData(entity, seek);
            }

            entities.Dispose();
        }

        /// <summary>
        /// The unit's step of at most <paramref name="step"/> toward what it seeks; facing becomes
        /// the way it walks (the hero's way when it backs off or stands).
        /// </summary>
        private Vector3 Walk(ref SeekTarget seek, Vector3 position, Vector3 toHero, float step, ref Vector3 facing)
        {
            float distance = toHero.magnitude;
            if (seek.wanderingBehavior == WanderingBehavior.Wandering && distance > seek.wanderingBreakDistance &&
                distance <= seek.wanderingActivationDistance)
            {
                return Wander(ref seek, position, step, ref facing);
            }

            seek.hasWanderingPoint = false;
            if (distance <= 0.0001f)
            {
                return Vector3.zero;
            }

            float reach = distance;
            if (seek.keepDistanceBehavior == KeepDistanceBehavior.KeepDistance)
            {
                reach = distance - seek.keepDistance;
                if (reach < 0f)
                {
                    return toHero * (-Mathf.Min(step, -reach) / distance);
                }
            }

            float offset = seek.directionOffsetAngle * Mathf.Rad2Deg;
            if (seek.directionOffsetDampingDistance > 0f)
            {
                offset *= Mathf.Clamp01(distance / seek.directionOffsetDampingDistance);
            }

            facing = Quaternion.Euler(0f, offset, 0f) * (toHero / distance);
            return facing * Mathf.Min(step, reach);
        }

        private Vector3 Wander(ref SeekTarget seek, Vector3 position, float step, ref Vector3 facing)
        {
            if (seek.wanderingRadius <= 0f)
            {
                return Vector3.zero;
            }

            Vector3 toPoint = ((Vector3)seek.wanderingPoint - position).ToPinnedY();
            if (!seek.hasWanderingPoint || toPoint.magnitude <= WanderingReachDistance)
            {
                float angle = (float)(_random.NextDouble() * System.Math.PI * 2.0);
                float radius = Mathf.Sqrt((float)_random.NextDouble()) * seek.wanderingRadius;
                seek.wanderingPoint = position + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * radius;
                seek.hasWanderingPoint = true;
                toPoint = ((Vector3)seek.wanderingPoint - position).ToPinnedY();
            }

            float distance = toPoint.magnitude;
            if (distance <= 0.0001f)
            {
                return Vector3.zero;
            }

            facing = toPoint;
            return toPoint * (Mathf.Min(step, distance) / distance);
        }

        /// <summary>The unit's velocity away from the living units within its avoidance distance.</summary>
        private Vector3 Avoidance(Entity entity, Vector3 position, UnitMoveComponent move)
        {
            if (move.avoidanceDistance <= 0f || move.avoidanceSpeed <= 0f)
            {
                return Vector3.zero;
            }

            Vector3 away = Vector3.zero;
            foreach (var (other, otherPosition) in _units)
            {
                Vector3 offset = (position - otherPosition).ToPinnedY();
                if (other == entity || offset.magnitude > move.avoidanceDistance)
                {
                    continue;
                }

                // Units on one spot part along a way their indices give.
                away += offset.magnitude > 0.0001f
                    ? offset.normalized
                    : Quaternion.Euler(0f, entity.Index * 137.5f, 0f) * Vector3.forward;
            }

            return away.magnitude > 0.01f ? away.normalized * move.avoidanceSpeed : Vector3.zero;
        }

        private void CollectUnits()
        {
            _units.Clear();
            var units = EntityManager.CreateEntityQuery(typeof(UnitMoveComponent), typeof(Translation)).ToEntityArray(Allocator.Temp);
            foreach (var unit in units)
            {
                if (!EntityManager.GetComponentData<UnitMoveComponent>(unit).die)
                {
                    _units.Add((unit, EntityManager.GetComponentData<Translation>(unit).Value));
                }
            }

            units.Dispose();
        }
    }
}
