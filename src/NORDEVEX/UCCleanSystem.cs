/*
 * Advances per-frame timers on entities, destroys those whose time, health or floor is over, and
 * spawns gold and meta currency pickups. OnUpdate runs six passes in a fixed order. Each pass
 * first copies its query result into a temporary entity array, so entities can be destroyed or
 * given components inside the loop without changing what is being iterated. The unit pass gathers
 * the frame's deaths into temporary native lists and maps and hands them in one batch to the hero,
 * game, spawner and impact managers. CleanAllEntities and the two drop methods are called from
 * outside and share the private pickup builder.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Cleans the world up: counts lifetimes down and removes what ran out, removes dead units
    /// (collecting their experience, kill counts and drops) and, once the floor is over (the stage
    /// clearing), the living units left on it, expires status effects, keeps status VFX on their
    /// hosts and removes them with them, and fades out markers.
    /// </summary>
    public class UCCleanSystem : SystemBase
    {
        /// <summary>Seconds a LerpScale or sinking clean takes.</summary>
        public const float CleanDuration = 0.3f;

        /// <summary>Seconds a status VFX lingers once its host is gone.</summary>
        public const float StatusIndicatorCleanTime = 0.2f;

        protected override void OnUpdate()
        {
            float deltaTime = Time.deltaTime;
            // Lifetimes and units are handled before the status indicator pass, so an indicator
            // whose host was destroyed earlier in this frame finds the host gone and starts
            // lingering on this same frame.
            UpdateLifetimes(deltaTime);
            UpdateStatusEffects(deltaTime);
            UpdateUnits(deltaTime);
            UpdateStatusIndicators(deltaTime);
            UpdateIndicators(deltaTime);
            UpdateAttackIndicators(deltaTime);
        }

        /// <summary>
        /// Destroys every entity of the run (units, pickups, markers, attacks, projectiles and
        /// everything with a lifetime); converted prefabs stay.
        /// </summary>
        public void CleanAllEntities()
        {
            // An entity carrying several of these types is destroyed by the first query that finds
            // it. Each later ToEntityArray is taken after those destructions, so no entity is
            // destroyed twice. Queries built this way skip entities tagged Prefab, which is how
            // converted prefabs survive.
            var types = new[]
            {
                typeof(UnitMoveComponent), typeof(LifeTimeComponent), typeof(AttractorComponent),
                typeof(IndicatorComponent), typeof(AttackIndicatorComponent), typeof(AttackComponent),
                typeof(EnemyProjectileComponent), typeof(StatusIndicatorComponent)
            };
            foreach (var type in types)
            {
                var entities = EntityManager.CreateEntityQuery(type).ToEntityArray(Allocator.Temp);
                foreach (var entity in entities)
                {
                    EntityManager.DestroyEntity(entity);
                }

                entities.Dispose();
            }
        }

        /// <summary>
        /// Drops one piece of meta currency at the position: a pickup that pops out and is then
        /// pulled to the hero. The seed varies where it lands.
        /// </summary>
        public void SpawnCurrencyDropDirect(Vector3 position, int seed)
        {
            // Each call drops one pickup worth exactly 1, so several pieces need several calls
            // with different seeds, as UpdateUnits makes for each material point.
            SpawnPickup(position, AttractorType.MetaCurrency, 1, seed);
        }

        /// <summary>
        /// Drops gold at the position: a pickup worth <paramref name="gold"/> that pops out and is
        /// then pulled to the hero.
        /// </summary>
        public void SpawnGoldDrop(Vector3 position, int gold, int seed)
        {
            SpawnPickup(position, AttractorType.Bonus, gold, seed);
        }

        /// <summary>
        /// The seed drives a System.Random, so the same seed always gives the same tilt and pop
        /// height. The tilt is up to 180 degrees on x and y, and animationParams.y lands between
        /// 0.4 and 1.2.
        /// </summary>
        private Entity SpawnPickup(float3 position, AttractorType type, int bonus, int seed)
        {
            var random = new System.Random(seed);
            quaternion rotation = Quaternion.Euler((float)random.NextDouble() * 180f, (float)random.NextDouble() * 180f, 0f);
            var entity = EntityManager.CreateEntity();
            EntityManager.AddComponentData(entity, new Translation { Value = position });
            EntityManager.AddComponentData(entity, new Rotation { Value = rotation });
            // The world matrix is built from the same rotation and position, so it matches
            // Translation and Rotation before any transform update runs.
            EntityManager.AddComponentData(entity, new LocalToWorld { Value = new float4x4(rotation, position) });
            EntityManager.AddComponentData(entity, new AttractorComponent
            {
                attractorType = type,
                appearAnimationType = StreamAnimationType.Explode,
                origin = position,
                rotation = quaternion.identity,
                streamId = -1,
                animationParams = new float3(1f, 0.4f + (float)random.NextDouble() * 0.8f, 0.35f),
                attractDistance = 1.5f,
                speed = 5f,
                bonus = bonus,
                targetScale = 1f
            });
            return entity;
        }

        private void UpdateLifetimes(float deltaTime)
        {
            var entities = EntityManager.CreateEntityQuery(typeof(LifeTimeComponent)).ToEntityArray(Allocator.Temp);
            foreach (var entity in entities)
            {
                var life = EntityManager.GetComponentData<LifeTimeComponent>(entity);
                // forceClean is checked before keepAlive, so a forced clean removes even an entity
                // that is kept alive, together with its status VFX.
                if (life.forceClean)
                {
                    DestroyWithStatusVfx(entity);
                    continue;
                }

                if (life.keepAlive)
                {
                    continue;
                }

                // The lifetime counts down only while the entity is not yet cleaning. Once it
                // reaches 0 or below, the entity is either destroyed at once (an instant clean
                // without the sinking variant) or enters the cleaning phase, which already
                // advances in this same frame.
                if (!life.cleaning)
                {
                    life.lifetime -= deltaTime;
                    if (life.lifetime > 0f)
                    {
                        EntityManager.SetComponentData(entity, life);
                        continue;
                    }

                    if (!life.useDifferentClean && life.cleanType == CleanType.Instant)
                    {
                        DestroyWithStatusVfx(entity);
                        continue;
                    }

                    life.cleaning = true;
                    life.cleanTimer = 0f;
                    if (!EntityManager.HasComponent<NonUniformScale>(entity))
                    {
                        // The shrinking branch reads NonUniformScale, so it is added at scale 1
                        // when missing; an existing scale keeps its value and is shrunk from
                        // there.
                        EntityManager.AddComponentData(entity, new NonUniformScale { Value = new float3(1f) });
                    }
                }

                life.cleanTimer += deltaTime;
                // The clean ends after CleanDuration seconds in total, about 18 frames at 60
                // frames per second, and the entity goes with its status VFX.
                if (life.cleanTimer >= CleanDuration)
                {
                    DestroyWithStatusVfx(entity);
                    continue;
                }

                // step is the share of the clean done this frame; over the whole clean the steps
                // add up to about 1.
                float step = deltaTime / CleanDuration;
                if (life.useDifferentClean)
                {
                    // Sinks into the ground by about its height.
                    var translation = EntityManager.GetComponentData<Translation>(entity);
                    // Since the steps sum to about 1, the entity moves down about one unit in
                    // total.
                    translation.Value.y -= step;
                    EntityManager.SetComponentData(entity, translation);
                }
                else
                {
                    var scale = EntityManager.GetComponentData<NonUniformScale>(entity);
                    // left is the fraction of the clean remaining after this frame and before is
                    // the fraction remaining before it, so multiplying by left / before keeps the
                    // scale at its starting value times left. With 0.1 s frames, the first frame
                    // gives left 2/3 over before 1, so 0.667 of the start; the second gives 1/3
                    // over 2/3, a ratio of 0.5, so 0.333 of the start.
                    float left = 1f - life.cleanTimer / CleanDuration;
                    float before = left + step;
                    scale.Value = before > 0f ? scale.Value * (left / before) : float3.zero;
                    EntityManager.SetComponentData(entity, scale);
                }

                EntityManager.SetComponentData(entity, life);
            }

            entities.Dispose();
        }

        private void UpdateStatusEffects(float deltaTime)
        {
            var entities = EntityManager.CreateEntityQuery(typeof(StatusEffectComponent)).ToEntityArray(Allocator.Temp);
            foreach (var entity in entities)
            {
                var buffer = EntityManager.GetBuffer<StatusEffectComponent>(entity);
                // Walking the buffer backwards lets RemoveAt drop an entry without shifting the
                // entries still to be visited.
                for (int i = buffer.Length - 1; i >= 0; i--)
                {
                    var effect = buffer[i];
                    // A duration of 0 is an effect without end (e.g. the elite mark).
                    if (effect.duration <= 0f)
                    {
                        continue;
                    }

                    // An effect with 0.05 s left in a 0.1 s frame reaches -0.05 and is removed on
                    // this frame, together with its VFX entity.
                    effect.duration -= deltaTime;
                    if (effect.duration > 0f)
                    {
                        buffer[i] = effect;
                        continue;
                    }

                    if (effect.vfxEntity != Entity.Null)
                    {
                        EntityManager.DestroyEntity(effect.vfxEntity);
                    }

                    buffer.RemoveAt(i);
                }
            }

            entities.Dispose();
        }

        /// <summary>
        /// Ends summons whose lifetime ran out, marks units without health dead, and removes dead
        /// units that are not kept alive (dropping their gold and meta currency), then reports the
        /// deaths: experience and kill statistics to the hero, counts to the spawner, kills with a
        /// status to the impact spawner. While the stage is clearing, the living units not kept
        /// alive leave the floor with it, giving nothing.
        /// </summary>
        private void UpdateUnits(float deltaTime)
        {
            // During clearing, living units not kept alive are destroyed without drops or reports.
            // Units already marked dead still go through the death path below and are reported.
            bool clearing = TAGameManager.Instance != null && TAGameManager.Instance.IsStageClearing;
            var deaths = new NativeList<EnemyDeathData>(Allocator.Temp);
            var killTrack = new NativeList<EnemyKilledData>(Allocator.Temp);
            // These maps count kills per last-hit instance id and per status id; killsWithStatus
            // keeps each kill under every distinct status it had.
            var killsByInstance = new NativeParallelHashMap<int, int>(0, Allocator.Temp);
            var killCountWithStatus = new NativeParallelHashMap<int, int>(0, Allocator.Temp);
            var killsWithStatus = new NativeParallelMultiHashMap<int, EnemyKilledData>(0, Allocator.Temp);

            var entities = EntityManager.CreateEntityQuery(typeof(UnitMoveComponent)).ToEntityArray(Allocator.Temp);
            foreach (var entity in entities)
            {
                var move = EntityManager.GetComponentData<UnitMoveComponent>(entity);
                bool hasStat = EntityManager.HasComponent<UnitStatComponent>(entity);
                var stat = hasStat ? EntityManager.GetComponentData<UnitStatComponent>(entity) : default;

                if (clearing && !move.die && !move.keepAlive)
                {
                    DestroyWithStatusVfx(entity);
                    continue;
                }

                // Only units with a lifetime that are not yet dead count it down; reaching 0 or
                // below marks them dead in this same frame, so they are handled below right away.
                if (!move.die && move.hasLifetime)
                {
                    move.lifetime -= deltaTime;
                    move.die = move.lifetime <= 0f;
                    EntityManager.SetComponentData(entity, move);
                }

                // A maxHealth above 0 is required, so units without a stat component or with a
                // zero maxHealth never die from health.
                if (!move.die && hasStat && stat.maxHealth > 0f && stat.health <= 0f)
                {
                    move.die = true;
                    EntityManager.SetComponentData(entity, move);
                }

                // Dead units with keepAlive stay in place each frame, giving nothing and reported
                // nowhere for as long as keepAlive is set.
                if (!move.die || move.keepAlive)
                {
                    continue;
                }

                // Units without a Translation drop their pickups and report their kill at the
                // origin.
                var position = EntityManager.HasComponent<Translation>(entity)
                    ? EntityManager.GetComponentData<Translation>(entity).Value
                    : float3.zero;

                // A unit without stats, or with discardExp set, still counts as a death but is
                // worth 0 experience.
                deaths.Add(new EnemyDeathData
                {
                    enemyID = move.enemyID,
                    isElite = move.isElite,
                    exp = hasStat && !stat.discardExp ? stat.experience : 0
                });

                var killed = new EnemyKilledData
                {
                    enemyID = move.enemyID,
                    instancedID = stat.lastHitInstanceID,
                    position = position,
                    isElite = move.isElite
                };
                killTrack.Add(killed);
                // Without a stat component, stat is default and lastHitInstanceID is 0. Such kills
                // stay in killTrack but are left out of the per-instance counts.
                if (stat.lastHitInstanceID != 0)
                {
                    Increment(ref killsByInstance, stat.lastHitInstanceID);
                }

                if (EntityManager.HasComponent<StatusEffectComponent>(entity))
                {
                    // Each hit adds its own entry, so a status may be on the unit more than once;
                    // the kill counts once for each status.
                    var statuses = new HashSet<StatusEffectID>();
                    foreach (var effect in EntityManager.GetBuffer<StatusEffectComponent>(entity))
                    {
                        if (statuses.Add(effect.statusID))
                        {
                            killsWithStatus.Add((int)effect.statusID, killed);
                            Increment(ref killCountWithStatus, (int)effect.statusID);
                        }
                    }
                }

                if (hasStat && stat.gold > 0)
                {
                    // The seed comes from the entity's index and version, so the gold pickup's
                    // tilt and pop follow from which entity died.
                    SpawnPickup(position, AttractorType.Bonus, stat.gold, entity.Index * 31 + entity.Version);
                }

                if (hasStat && stat.material > 0)
                {
                    // Each material point becomes its own meta currency pickup worth 1, and adding
                    // i to the seed makes the pieces of one unit land differently. For example,
                    // material 3 spawns three pickups with seeds index*31+2, +3 and +4.
                    for (int i = 0; i < stat.material; i++)
                    {
                        SpawnCurrencyDropDirect(position, entity.Index * 31 + i + 2);
                    }
                }

                DestroyWithStatusVfx(entity);
            }

            entities.Dispose();

            // Frames without deaths make no manager calls, and the temporary containers are
            // disposed either way.
            if (deaths.Length > 0)
            {
                ReportDeaths(deaths, killsByInstance, killTrack, killCountWithStatus, killsWithStatus);
            }

            deaths.Dispose();
            killTrack.Dispose();
            killsByInstance.Dispose();
            killCountWithStatus.Dispose();
            killsWithStatus.Dispose();
        }

        private static void Increment(ref NativeParallelHashMap<int, int> map, int key)
        {
            // The first kill for a key stores 1 and later ones add 1, so two kills by instance 7
            // leave 7 mapped to 2.
            if (map.ContainsKey(key))
            {
                map[key] = map[key] + 1;
            }
            else
            {
                map.Add(key, 1);
            }
        }

        /// <summary>Tells the hero, the run, the spawner and the impact drops of the frame's deaths.</summary>
        private static void ReportDeaths(NativeList<EnemyDeathData> deaths, NativeParallelHashMap<int, int> killsByInstance,
            NativeList<EnemyKilledData> killTrack, NativeParallelHashMap<int, int> killCountWithStatus,
            NativeParallelMultiHashMap<int, EnemyKilledData> killsWithStatus)
        {
            // Each receiver is looked up on its own and may be absent; a missing one gets nothing
            // while the others are still told.
            var character = CharacterManager.Instance;
            if (character != null)
            {
                character.AddExperienceBatch(deaths);
                character.UpdateKillStatistic(killsByInstance, killTrack, killCountWithStatus);
            }

            // The run's kill count, which its statistics show and the quests on kills count.
            if (TAGameManager.Instance != null)
            {
                TAGameManager.Instance.IncreaseKillCount(deaths.Length);
            }

            // The spawner is found by a scene search on each frame that has deaths, and it updates
            // its counts from those deaths.
            var spawner = Object.FindObjectOfType<AutoSpawnManager>();
            if (spawner != null)
            {
                spawner.UpdateCounting(deaths);
            }

            if (ImpactManager.Instance != null)
            {
                ImpactManager.Instance.SpawnItemByKillWithStatusData(killsWithStatus);
            }
        }

        /// <summary>Destroys the entity with the VFX entities of its status effects.</summary>
        private void DestroyWithStatusVfx(Entity entity)
        {
            if (EntityManager.HasComponent<StatusEffectComponent>(entity))
            {
                // The VFX entities are gathered into a list and destroyed after the loop, because
                // destroying entities invalidates the buffer being read.
                var vfx = new List<Entity>();
                foreach (var effect in EntityManager.GetBuffer<StatusEffectComponent>(entity))
                {
                    if (effect.vfxEntity != Entity.Null)
                    {
                        vfx.Add(effect.vfxEntity);
                    }
                }

                foreach (var vfxEntity in vfx)
                {
                    EntityManager.DestroyEntity(vfxEntity);
                }
            }

            EntityManager.DestroyEntity(entity);
        }

        private void UpdateStatusIndicators(float deltaTime)
        {
            var entities = EntityManager.CreateEntityQuery(typeof(StatusIndicatorComponent)).ToEntityArray(Allocator.Temp);
            foreach (var entity in entities)
            {
                var indicator = EntityManager.GetComponentData<StatusIndicatorComponent>(entity);
                // While the host exists and has a Translation, the indicator copies the host's
                // position each frame and nothing else changes. Once the host is gone, cleaning
                // starts and its timer already advances this frame. An indicator that is not
                // cleaning and has no target component is left untouched.
                if (!indicator.isCleaning && EntityManager.HasComponent<StatusIndicatorTargetComponent>(entity))
                {
                    var host = EntityManager.GetComponentData<StatusIndicatorTargetComponent>(entity).hostEntity;
                    if (EntityManager.Exists(host) && EntityManager.HasComponent<Translation>(host))
                    {
                        EntityManager.SetComponentData(entity, EntityManager.GetComponentData<Translation>(host));
                        continue;
                    }

                    indicator.isCleaning = true;
                    indicator.timer = 0f;
                }

                if (indicator.isCleaning)
                {
                    indicator.timer += deltaTime;
                    // The indicator is destroyed after lingering for StatusIndicatorCleanTime, 0.2
                    // s.
                    if (indicator.timer >= StatusIndicatorCleanTime)
                    {
                        EntityManager.DestroyEntity(entity);
                        continue;
                    }

                    EntityManager.SetComponentData(entity, indicator);
                }
            }

            entities.Dispose();
        }

        private void UpdateIndicators(float deltaTime)
        {
            var entities = EntityManager.CreateEntityQuery(typeof(IndicatorComponent)).ToEntityArray(Allocator.Temp);
            foreach (var entity in entities)
            {
                var indicator = EntityManager.GetComponentData<IndicatorComponent>(entity);
                // Outside the destroy state, a time of 0 or less means the indicator has no
                // timeout and is left as is. A positive time counts down and switches the
                // indicator to destroyState when it runs out.
                if (indicator.state != IndicatorStates.destroyState)
                {
                    if (indicator.time <= 0f)
                    {
                        continue;
                    }

                    indicator.time -= deltaTime;
                    if (indicator.time <= 0f)
                    {
                        indicator.state = IndicatorStates.destroyState;
                    }

                    EntityManager.SetComponentData(entity, indicator);
                    continue;
                }

                // In destroyState, transitionTime counts down and the entity is destroyed once it
                // reaches 0; for example, 0.25 s takes three 0.1 s frames.
                indicator.transitionTime -= deltaTime;
                if (indicator.transitionTime <= 0f)
                {
                    EntityManager.DestroyEntity(entity);
                    continue;
                }

                EntityManager.SetComponentData(entity, indicator);
            }

            entities.Dispose();
        }

        private void UpdateAttackIndicators(float deltaTime)
        {
            var entities = EntityManager.CreateEntityQuery(typeof(AttackIndicatorComponent)).ToEntityArray(Allocator.Temp);
            foreach (var entity in entities)
            {
                var indicator = EntityManager.GetComponentData<AttackIndicatorComponent>(entity);
                indicator.timer += deltaTime;
                // The indicator fades in over fadeInDuration, stays opaque for
                // targetTrackDuration, then fades out. With 0.2, 1 and 0.3, the end is at 1.5, and
                // alpha is 0.5 at both 0.1 and 1.35.
                float fadeOutStart = indicator.fadeInDuration + indicator.targetTrackDuration;
                float end = fadeOutStart + indicator.fadeOutDuration;
                // The end is checked first, so the fade-out branch is reached only with timer
                // below the end, and a fadeOutDuration of 0 ends the indicator without dividing by
                // it.
                if (indicator.timer >= end)
                {
                    EntityManager.DestroyEntity(entity);
                    continue;
                }

                if (indicator.timer < indicator.fadeInDuration)
                {
                    indicator.alpha = indicator.timer / indicator.fadeInDuration;
                }
                else if (indicator.timer < fadeOutStart)
                {
                    indicator.alpha = 1f;
                }
                else
                {
                    indicator.alpha = 1f - (indicator.timer - fadeOutStart) / indicator.fadeOutDuration;
                }

                EntityManager.SetComponentData(entity, indicator);
            }

            entities.Dispose();
        }
    }
}
