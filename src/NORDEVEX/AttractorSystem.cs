/*
 * Moves pickup entities each frame and pays out their bonus. OnUpdate reads every
 * AttractorComponent entity and lets an Explode pickup finish its arc through Appear before
 * anything else. Once the hero's position is known, it marks pickups within reach as attracted,
 * speeds them up and steps them toward the hero. When a pickup is close enough, Collect pays the
 * character manager and the entity is destroyed. AttractAll only sets the attracted flag, and the
 * next OnUpdate acts on it.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Runs the pickups (AttractorComponent): plays their appear animation, pulls them to the hero
    /// once he comes within attractDistance (or once attracted is set), and on arrival gives their
    /// bonus to the hero and destroys them.
    /// </summary>
    public class AttractorSystem : SystemBase
    {
        /// <summary>Distance to the hero at which a pickup is collected.</summary>
        public const float CollectDistance = 0.3f;

        /// <summary>Speed a pulled pickup gains each second, so it always catches the hero.</summary>
        public const float Acceleration = 10f;

        /// <summary>Pulls every pickup of the world to the hero, whatever its distance.</summary>
        public void AttractAll()
        {
            var entities = EntityManager.CreateEntityQuery(typeof(AttractorComponent)).ToEntityArray(Allocator.Temp);
            foreach (var entity in entities)
            {
                var attractor = EntityManager.GetComponentData<AttractorComponent>(entity);
                if (!attractor.attracted)
                {
                    attractor.attracted = true;
                    EntityManager.SetComponentData(entity, attractor);
                }
            }

            entities.Dispose();
        }

        protected override void OnUpdate()
        {
            float deltaTime = Time.deltaTime;
            // Without a hero position, pickups still play their appear animation but are neither
            // attracted nor moved.
            bool hasHero = ProximitySystem.TryGetHeroPosition(out var hero);
            var entities = EntityManager.CreateEntityQuery(typeof(AttractorComponent)).ToEntityArray(Allocator.Temp);
            foreach (var entity in entities)
            {
                var attractor = EntityManager.GetComponentData<AttractorComponent>(entity);
                // An entity without a Translation is treated as sitting at its origin.
                var position = EntityManager.HasComponent<Translation>(entity)
                    ? EntityManager.GetComponentData<Translation>(entity).Value
                    : attractor.origin;

                // While Appear returns true the frame ends here, so a pickup can be neither
                // attracted nor collected mid-arc.
                if (attractor.appearAnimationType == StreamAnimationType.Explode && Appear(entity, ref attractor, ref position, deltaTime))
                {
                    EntityManager.SetComponentData(entity, new Translation { Value = position });
                    EntityManager.SetComponentData(entity, attractor);
                    continue;
                }

                if (!hasHero)
                {
                    continue;
                }

                float distance = Vector3.Distance(position, hero);
                // Nothing in this system clears the flag, so a pickup that once came in range
                // keeps chasing the hero.
                if (!attractor.attracted && distance <= attractor.attractDistance)
                {
                    attractor.attracted = true;
                }

                if (attractor.attracted)
                {
                    attractor.speed += Acceleration * deltaTime;
                    float step = attractor.speed * deltaTime;
                    // Adding this frame's step to the collect radius takes a pickup that would
                    // reach or pass the hero this frame. Example: speed 5 and deltaTime 0.02 give
                    // speed 5.2 and step 0.104, so anything within 0.404 is collected.
                    if (distance <= CollectDistance + step)
                    {
                        Collect(attractor);
                        EntityManager.DestroyEntity(entity);
                        continue;
                    }

                    // Here distance exceeds CollectDistance plus step, so step / distance is below
                    // 1 and the pickup moves step units toward the hero without overshooting or
                    // dividing by zero.
                    position += (hero - position) * (step / distance);
                    EntityManager.SetComponentData(entity, new Translation { Value = position });
                }

                EntityManager.SetComponentData(entity, attractor);
            }

            entities.Dispose();
        }

        /// <summary>
        /// The Explode appear: the pickup flies in an arc from its origin to a scatter point while it
        /// grows to targetScale. Returns true while it is still appearing.
        /// </summary>
        private bool Appear(Entity entity, ref AttractorComponent attractor, ref float3 position, float deltaTime)
        {
            // A zero or negative parameter falls back to its default.
            float height = attractor.animationParams.x > 0f ? attractor.animationParams.x : 1f;
            float scatter = attractor.animationParams.y > 0f ? attractor.animationParams.y : 0.8f;
            float duration = attractor.animationParams.z > 0f ? attractor.animationParams.z : 0.35f;
            if (attractor.appearTimer >= duration)
            {
                return false;
            }

            if (attractor.appearTimer <= 0f)
            {
                // This runs only while appearTimer is still zero, on the first frame. Seeding from
                // the entity's index and version means a given entity always scatters in the same
                // direction.
                var random = new System.Random(entity.Index * 7919 + entity.Version);
                float angle = (float)(random.NextDouble() * System.Math.PI * 2.0);
                attractor.scatterTarget = attractor.origin + new float3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * scatter;
                attractor.scatterTarget.y = attractor.origin.y;
            }

            attractor.appearTimer += deltaTime;
            float progress = Mathf.Clamp01(attractor.appearTimer / duration);
            position = Vector3.Lerp(attractor.origin, attractor.scatterTarget, progress);
            // 4p(1-p) is 0 at both ends and 1 at progress 0.5, so the arc peaks exactly height
            // above the straight path halfway through.
            position.y += height * 4f * progress * (1f - progress);
            if (attractor.targetScale > 0f)
            {
                EntityManager.SetComponentData(entity, new NonUniformScale { Value = new float3(attractor.targetScale * progress) });
            }

            // On the frame progress reaches 1 this returns false, so that frame's position goes
            // straight on to the pull step.
            return progress < 1f;
        }

        private static void Collect(AttractorComponent attractor)
        {
            var character = CharacterManager.Instance;
            // Without a character manager or a positive bonus nothing is paid, yet the caller
            // still destroys the pickup.
            if (character == null || attractor.bonus <= 0)
            {
                return;
            }

            switch (attractor.attractorType)
            {
                case AttractorType.Bonus:
                    character.AddGold(attractor.bonus);
                    break;
                case AttractorType.MetaCurrency:
                    character.AddMetaCurrency(attractor.bonus, true);
                    break;
            }
        }
    }
}
