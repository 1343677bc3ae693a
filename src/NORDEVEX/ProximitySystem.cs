using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Finds units near the hero or a point. Each update it caches the targetable units (alive,
    /// not untargetable) and ages the priority spots; the queries read that cache. A spot makes the
    /// units inside it come first for queries of its priority until its life runs out.
    /// </summary>
    public class ProximitySystem : SystemBase
    {
        /// <summary>Distance within which a unit makes a location not blank.</summary>
        public const float BlankRadius = 1f;

        private static readonly List<CachedTarget> Targets = new List<CachedTarget>();
        private static readonly List<PrioritySpot> Spots = new List<PrioritySpot>();

        protected override void OnCreate()
        {
            Targets.Clear();
            Spots.Clear();
        }

        protected override void OnDestroy()
        {
            Targets.Clear();
            Spots.Clear();
        }

        protected override void OnUpdate()
        {
            for (int i = Spots.Count - 1; i >= 0; i--)
            {
                var spot = Spots[i];
                spot.life -= Time.deltaTime;
                if (spot.life <= 0f)
                {
                    Spots.RemoveAt(i);
                }
                else
                {
                    Spots[i] = spot;
                }
            }

            RefreshTargets(EntityManager);
        }

        private static void RefreshTargets(EntityManager entityManager)
        {
            Targets.Clear();
            var units = entityManager.CreateEntityQuery(typeof(UnitMoveComponent), typeof(Translation)).ToEntityArray(Allocator.Temp);
            foreach (var entity in units)
            {
                var move = entityManager.GetComponentData<UnitMoveComponent>(entity);
                if (move.die || move.untargetable)
                {
                    continue;
                }

                Targets.Add(new CachedTarget
                {
                    entity = entity,
                    position = entityManager.GetComponentData<Translation>(entity).Value
                });
            }

            units.Dispose();
        }

        /// <summary>The hero's position, when a living hero is loaded.</summary>
        public static bool TryGetHeroPosition(out float3 position)
        {
            position = float3.zero;
            var game = TAGameManager.Instance;
            if (game == null || game.Hero == null)
            {
                return false;
            }

            if (CharacterManager.Instance != null && CharacterManager.Instance.IsHeroDead)
            {
                return false;
            }

            position = game.Hero.transform.position;
            return true;
        }

        public static void AddPrioritySpot(PrioritySpot spot)
        {
            Spots.Add(spot);
        }

        /// <summary>Positions of the targets nearest the hero; see NearestPriorityCachedTargets.</summary>
        public static NativeList<float3> NearestPriorityTargets(int priority, float minDistance, float maxDistance,
            Predicate<float3> filter, int maxResults = 0, Allocator allocatorType = Allocator.TempJob)
        {
            var cached = NearestPriorityCachedTargets(priority, minDistance, maxDistance, filter, maxResults, allocatorType);
            var result = new NativeList<float3>(allocatorType);
            foreach (var target in cached)
            {
                result.Add(target.position);
            }

            cached.Dispose();
            return result;
        }

        /// <summary>
        /// The cached targets between minDistance and maxDistance of the hero that pass the filter
        /// (null passes all), nearest first, those inside a live spot of this priority before the
        /// others; at most maxResults of them when it is above 0. Empty when there is no hero.
        /// </summary>
        public static NativeList<CachedTarget> NearestPriorityCachedTargets(int priority, float minDistance, float maxDistance,
            Predicate<float3> filter, int maxResults = 0, Allocator allocatorType = Allocator.TempJob)
        {
            var result = new NativeList<CachedTarget>(allocatorType);
            if (!TryGetHeroPosition(out var hero))
            {
                return result;
            }

            var inSpot = new List<CachedTarget>();
            var others = new List<CachedTarget>();
            foreach (var target in Targets)
            {
                float distance = Vector3.Distance(target.position, hero);
                if (distance < minDistance || distance > maxDistance || (filter != null && !filter(target.position)))
                {
                    continue;
                }

                var found = target;
                found.distance = distance;
                (InPrioritySpot(priority, target.position) ? inSpot : others).Add(found);
            }

            inSpot.Sort((a, b) => a.distance.CompareTo(b.distance));
            others.Sort((a, b) => a.distance.CompareTo(b.distance));
            foreach (var target in inSpot)
            {
                if (maxResults > 0 && result.Length >= maxResults)
                {
                    return result;
                }

                result.Add(target);
            }

            foreach (var target in others)
            {
                if (maxResults > 0 && result.Length >= maxResults)
                {
                    return result;
                }

                result.Add(target);
            }

            return result;
        }

        private static bool InPrioritySpot(int priority, float3 position)
        {
            foreach (var spot in Spots)
            {
                if (spot.priority == priority && Vector3.Distance(spot.center, position) <= spot.radius)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Up to targetCount cached targets between minRadius and radius of location, picked at
        /// random; the same seed picks the same ones.
        /// </summary>
        public static NativeList<Target> GetRandomTargets(uint seed, float3 location, float minRadius, float radius, int targetCount)
        {
            var candidates = new List<CachedTarget>();
            foreach (var target in Targets)
            {
                float distance = Vector3.Distance(target.position, location);
                if (distance >= minRadius && distance <= radius)
                {
                    candidates.Add(target);
                }
            }

            var random = new System.Random(unchecked((int)seed));
            var result = new NativeList<Target>(Allocator.TempJob);
            while (candidates.Count > 0 && result.Length < targetCount)
            {
                int index = random.Next(candidates.Count);
                result.Add(new Target { entity = candidates[index].entity, position = candidates[index].position });
                candidates.RemoveAt(index);
            }

            return result;
        }

        /// <summary>True when no living unit stands within BlankRadius of the position (on the ground plane).</summary>
        public static bool IsLocationBlank(Vector3 position)
        {
            var world = World.DefaultGameObjectInjectionWorld;
            var entityManager = world.EntityManager;
            var units = entityManager.CreateEntityQuery(typeof(UnitMoveComponent), typeof(Translation)).ToEntityArray(Allocator.Temp);
            bool blank = true;
            foreach (var entity in units)
            {
                if (entityManager.GetComponentData<UnitMoveComponent>(entity).die)
                {
                    continue;
                }

                Vector3 unit = entityManager.GetComponentData<Translation>(entity).Value;
                unit.y = position.y;
                if (Vector3.Distance(unit, position) < BlankRadius)
                {
                    blank = false;
                    break;
                }
            }

            units.Dispose();
            return blank;
        }
    }
}
