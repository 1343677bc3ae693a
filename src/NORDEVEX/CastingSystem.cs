/*
 * Runs one frame of combat on the main thread through EntityManager, in a fixed order: traps,
 * enemy abilities, charges, enemy projectiles, contact hits on the hero, and last the hero's
 * attacks. An ability that fires a charge writes a ChargeComponent and sets chargeSystem, which
 * UpdateCharges picks up in the same frame. Abilities and rotating charges both spawn projectile
 * or strike entities, which UpdateEnemyProjectiles moves and tests against the hero. Damage to the
 * hero always goes through DamageHero, while the hero's attacks go through HitEnemy and HitProp
 * and gather their results in a FrameHits that ReportHits hands over once per frame. Only
 * _attackHits keeps state from one frame to the next.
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
    /// Casts the fights between the entities: runs the enemies' abilities (AbilityComponent) and
    /// charges (ChargeComponent), flies enemy projectiles and deals their damage to the hero
    /// (EnemyProjectileComponent), and deals the hero's attacks to the enemies (AttackComponent),
    /// rolling critical hits, showing damage numbers while showDamageNumber is on, and reporting
    /// each frame's hits to the hero (statistics, life steal, procs, shake). The same attacks
    /// break breakable props and chests (BreakablePropManager). It also runs the map's traps
    /// (TrapComponent), which strike through TrapManager, and the units that reach the hero hit it.
    /// </summary>
    public class CastingSystem : SystemBase
    {
        /// <summary>Whether hits on enemies show damage numbers (a player setting).</summary>
        public static bool showDamageNumber = true;

        /// <summary>Frames per second the charge and ability frame counts are measured in.</summary>
        public const float FrameRate = 30f;
        /// <summary>Seconds an ability waits for its frame before it gives up.</summary>
        public const float MaxCastTime = 5f;
        /// <summary>
        /// Units per second along the caster's facing; the velocity is scaled by deltaTime each
        /// frame.
        /// </summary>
        public const float ProjectileSpeed = 8f;
        /// <summary>
        /// A projectile hits the hero once the hero is within this distance of its centre.
        /// </summary>
        public const float ProjectileRadius = 0.5f;
        /// <summary>
        /// Seconds stored in the projectile's LifeTimeComponent.
        /// </summary>
        public const float ProjectileLifetime = 4f;
        /// <summary>Degrees per second a homing projectile turns toward the hero.</summary>
        public const float HomingTurnSpeed = 90f;
        /// <summary>
        /// Seconds a melee strike entity lives; strikes never move, so this is the whole window in
        /// which they can hit.
        /// </summary>
        public const float StrikeLifetime = 0.2f;
        /// <summary>Seconds between two hits of a multihit attack on one enemy.</summary>
        public const float MultiHitInterval = 1f;

        /// <summary>
        /// For each attack entity, the UnityEngine.Time.time at which it last hit each enemy or
        /// prop. Entries of attacks that no longer exist are removed at the start of UpdateAttacks.
        /// </summary>
        private readonly Dictionary<Entity, Dictionary<Entity, float>> _attackHits = new Dictionary<Entity, Dictionary<Entity, float>>();

        /// <summary>
        /// The order matters: abilities run before charges, so a charge an ability starts moves in
        /// the same frame, and both run before projectiles, so anything they spawn is tested
        /// against the hero at once.
        /// </summary>
        protected override void OnUpdate()
        {
            float deltaTime = Time.deltaTime;
            // hero holds a usable position only when hasHero is true; each step that reads it
            // checks hasHero first.
            bool hasHero = ProximitySystem.TryGetHeroPosition(out var hero);
            UpdateTraps(deltaTime);
            UpdateAbilities(deltaTime, hasHero, hero);
            UpdateCharges(deltaTime, hasHero, hero);
            UpdateEnemyProjectiles(deltaTime, hasHero, hero);
            UpdateUnitHits(hasHero, hero);
            UpdateAttacks(deltaTime);
        }

        protected override void OnDestroy()
        {
            // Drops the per-attack hit memory along with the system.
            _attackHits.Clear();
        }

        #region Abilities

        /// <summary>
        /// Runs each unit's ability as a small state machine. The cooldown ticks down every frame,
        /// even while casting. When idle and ready, the unit starts casting and triggers its target
        /// animation; an Instant ability, or a unit with no animator, fires at once. Otherwise it
        /// fires when the animation reaches targetFrame, or gives up after MaxCastTime seconds and
        /// restarts its cooldown without firing.
        /// </summary>
        private void UpdateAbilities(float deltaTime, bool hasHero, float3 hero)
        {
            // ToEntityArray copies the entities up front, so the entities Fire creates during the
            // loop do not disturb it.
            var entities = EntityManager.CreateEntityQuery(typeof(AbilityComponent)).ToEntityArray(Allocator.Temp);
            foreach (var entity in entities)
            {
                var ability = EntityManager.GetComponentData<AbilityComponent>(entity);
                // Units with no ability are skipped entirely, so their cooldown never ticks.
                if (ability.abilityType == UnitAbilityType.None)
                {
                    continue;
                }

                var move = EntityManager.GetComponentData<UnitMoveComponent>(entity);
                // Dead units keep their ability state frozen.
                if (move.die)
                {
                    continue;
                }

                bool hasAnimator = EntityManager.HasComponent<AnimatorComponent>(entity);
                var animator = EntityManager.GetComponentData<AnimatorComponent>(entity);
                // The timer may end below zero; the ready test only needs it at or below zero.
                if (ability.cooldownTimer > 0f)
                {
                    ability.cooldownTimer -= deltaTime;
                }

                if (!ability.isCasting)
                {
                    // The hero distance test in ConditionHolds comes last, so it is only computed
                    // once the cheaper checks pass.
                    bool ready = ability.cooldownTimer <= 0f && !move.charging
                                 && (!hasAnimator || animator.currentState == ability.sourceAnimStateID)
                                 && ConditionHolds(entity, ability, hasHero, hero);
                    if (ready)
                    {
                        ability.isCasting = true;
                        ability.castTimer = 0f;
                        if (hasAnimator)
                        {
                            animator.triggerState = ability.targetAnimStateID;
                            // With useSeekFrame the target animation starts at targetFrame instead
                            // of its first frame.
                            animator.triggerFrame = ability.useSeekFrame ? ability.targetFrame : 0f;
                            animator.isTriggering = true;
                            EntityManager.SetComponentData(entity, animator);
                        }

                        // Fire sets isCasting back to false, so an instant ability never reaches
                        // the waiting branch below.
                        if (ability.activationType == UnitAbilityActivationType.Instant || !hasAnimator)
                        {
                            Fire(entity, ref ability, hasHero, hero);
                        }
                    }
                }
                else
                {
                    ability.castTimer += deltaTime;
                    // The animator must have finished its trigger, be in the target state and have
                    // reached targetFrame before the ability fires.
                    if (!animator.isTriggering && animator.currentState == ability.targetAnimStateID &&
                        animator.stateFrame >= ability.targetFrame)
                    {
                        Fire(entity, ref ability, hasHero, hero);
                    }
                    else if (ability.castTimer >= MaxCastTime)
                    {
                        // A cast that times out still restarts the full cooldown, but
                        // activationCount is not raised. With cooldownTime 3 the unit waits 5 s
                        // for its frame and then 3 s more.
                        ability.isCasting = false;
                        ability.cooldownTimer = ability.cooldownTime;
                    }
                }

                // Written back every frame, since the timers change even when nothing fires.
                EntityManager.SetComponentData(entity, ability);
            }

            entities.Dispose();
        }

        /// <summary>
        /// Always holds without a hero. The other conditions need a hero and a unit position:
        /// HeroWithinRadius holds at distance &lt;= withinRadius, and any other value holds beyond
        /// it. With withinRadius 5 and the hero exactly 5 away, only HeroWithinRadius holds. The
        /// distance includes height.
        /// </summary>
        private bool ConditionHolds(Entity entity, AbilityComponent ability, bool hasHero, float3 hero)
        {
            if (ability.activationCondition == UnitAbilityActivationCondition.Always)
            {
                return true;
            }

            if (!hasHero || !EntityManager.HasComponent<Translation>(entity))
            {
                return false;
            }

            float distance = Vector3.Distance(EntityManager.GetComponentData<Translation>(entity).Value, hero);
            return ability.activationCondition == UnitAbilityActivationCondition.HeroWithinRadius
                ? distance <= ability.withinRadius
                : distance > ability.withinRadius;
        }

        /// <summary>
        /// Every firing raises activationCount, ends the cast and restarts the cooldown. Only Spawn
        /// and the Charge action do anything more; other action IDs get just this bookkeeping.
        /// </summary>
        private void Fire(Entity entity, ref AbilityComponent ability, bool hasHero, float3 hero)
        {
            ability.activationCount++;
            ability.isCasting = false;
            ability.cooldownTimer = ability.cooldownTime;

            if (ability.abilityType == UnitAbilityType.Spawn)
            {
                SpawnAbilityEntity(entity, ability.spawnID, UnitRotation(entity));
            }
            else if (ability.abilityType == UnitAbilityType.Action && ability.actionID == AbilityActionID.Charge)
            {
                StartCharge(entity, ability, hasHero, hero);
            }
        }

        private void StartCharge(Entity entity, AbilityComponent ability, bool hasHero, float3 hero)
        {
            // Starts from the unit's facing and turns toward the hero on the ground plane, unless
            // the hero is within 0.01 of the unit.
            Vector3 direction = UnitRotation(entity) * Vector3.forward;
            if (hasHero && EntityManager.HasComponent<Translation>(entity))
            {
                Vector3 toHero = (Vector3)(hero - EntityManager.GetComponentData<Translation>(entity).Value);
                toHero.y = 0f;
                if (toHero.magnitude > 0.01f)
                {
                    direction = toHero.normalized;
                }
            }

            // A whole new ChargeComponent replaces the old one, so timer, spawnCounter and
            // boolParameter start from their defaults and the hero can be hit once more.
            // SetComponentData needs the unit to carry a ChargeComponent already. abilityDuration
            // becomes additionalParameters.x, which RunBreakthrough uses as its duration.
            EntityManager.SetComponentData(entity, new ChargeComponent
            {
                chargePattern = UnitChargePattern.Breakthrough,
                chargeBehaviour = UnitChargeBehaviour.FaceHero,
                chargeDirection = direction,
                currentQuaternion = UnitRotation(entity),
                parameters = ability.abilityParameter,
                additionalParameters = new float4(ability.abilityDuration, 0f, 0f, 0f)
            });

            var move = EntityManager.GetComponentData<UnitMoveComponent>(entity);
            // charging stops new abilities and contact hits; chargeSystem is what makes
            // UpdateCharges run the charge.
            move.charging = true;
            move.chargeSystem = true;
            move.chargeDirection = direction;
            EntityManager.SetComponentData(entity, move);

            // IDLE here means no extra animation for the charge.
            if (ability.additionalTargetAnimStateID != AnimStateID.IDLE && EntityManager.HasComponent<AnimatorComponent>(entity))
            {
                var animator = EntityManager.GetComponentData<AnimatorComponent>(entity);
                animator.triggerState = ability.additionalTargetAnimStateID;
                animator.triggerFrame = 0f;
                animator.isTriggering = true;
                EntityManager.SetComponentData(entity, animator);
            }
        }

        /// <summary>
        /// Spawns what the ID names from the unit, facing rotation: a projectile (homing or not)
        /// carrying the unit's projectile damage, or a short strike before the unit (to its left
        /// or right) carrying its melee damage within its hit distance.
        /// </summary>
        private void SpawnAbilityEntity(Entity caster, AbilitySpawnID spawnID, Quaternion rotation)
        {
            // Nothing spawns without a spawn ID or a caster position.
            if (spawnID == AbilitySpawnID.None || !EntityManager.HasComponent<Translation>(caster))
            {
                return;
            }

            var stat = EntityManager.GetComponentData<UnitStatComponent>(caster);
            var move = EntityManager.GetComponentData<UnitMoveComponent>(caster);
            Vector3 origin = EntityManager.GetComponentData<Translation>(caster).Value;
            Vector3 forward = rotation * Vector3.forward;
            var projectile = new EnemyProjectileComponent();
            float lifetime;
            Vector3 position;
            if (spawnID == AbilitySpawnID.Projectile || spawnID == AbilitySpawnID.ProjectileHoming)
            {
                // Projectiles start half a unit ahead of the caster, fly at ProjectileSpeed and
                // hit within ProjectileRadius.
                position = origin + forward * 0.5f;
                projectile.damage = stat.damageProjectile;
                projectile.radius = ProjectileRadius;
                projectile.damageShape = DamageShape.None;
                projectile.velocity = forward * ProjectileSpeed;
                projectile.homing = spawnID == AbilitySpawnID.ProjectileHoming;
                lifetime = ProjectileLifetime;
            }
            else
            {
                // A unit without a hit distance strikes with a reach of 1.5.
                float reach = move.hitDistance > 0f ? move.hitDistance : 1.5f;
                Vector3 side = rotation * (spawnID == AbilitySpawnID.AttackLeft ? Vector3.left : Vector3.right);
                // The strike sits half the reach away, angled toward the chosen side. With reach 2
                // and AttackLeft, forward plus half of left is (-0.5, 0, 1), normalised to about
                // (-0.447, 0, 0.894), so the centre is 1 unit away and the radius is 1.
                position = origin + (forward + side * 0.5f).normalized * (reach * 0.5f);
                projectile.damage = stat.damage;
                projectile.radius = reach * 0.5f;
                // A strike keeps zero velocity and the AOE shape, so UpdateEnemyProjectiles never
                // destroys it on a hit; it just stops hitting after the first one.
                projectile.damageShape = DamageShape.AOE;
                lifetime = StrikeLifetime;
            }

            // A bare entity with only position, rotation, matrix, the projectile data and a
            // lifetime; this system destroys it only when a flying non-AOE projectile hits the
            // hero.
            var entity = EntityManager.CreateEntity();
            EntityManager.AddComponentData(entity, new Translation { Value = position });
            EntityManager.AddComponentData(entity, new Rotation { Value = rotation });
            EntityManager.AddComponentData(entity, new LocalToWorld { Value = new float4x4(rotation, position) });
            EntityManager.AddComponentData(entity, projectile);
            EntityManager.AddComponentData(entity, new LifeTimeComponent { lifetime = lifetime, totalLifetime = lifetime });
        }

        private Quaternion UnitRotation(Entity entity)
        {
            // Units without a Rotation face the world's forward axis.
            return EntityManager.HasComponent<Rotation>(entity)
                ? (Quaternion)EntityManager.GetComponentData<Rotation>(entity).Value
                : Quaternion.identity;
        }

        #endregion

        #region Charges

        /// <summary>
        /// Advances every live charge that StartCharge, or another writer of chargeSystem, has set
        /// running. Rotate turns in place; every other pattern runs as a breakthrough. When a
        /// charge ends, the unit's charging flags are cleared so it can cast and hit again, and a
        /// FaceHero charge turns the unit to face the hero on the ground plane.
        /// </summary>
        private void UpdateCharges(float deltaTime, bool hasHero, float3 hero)
        {
            var entities = EntityManager.CreateEntityQuery(typeof(ChargeComponent), typeof(UnitMoveComponent), typeof(Translation)).ToEntityArray(Allocator.Temp);
            foreach (var entity in entities)
            {
                var move = EntityManager.GetComponentData<UnitMoveComponent>(entity);
                if (!move.chargeSystem || move.die)
                {
                    continue;
                }

                var charge = EntityManager.GetComponentData<ChargeComponent>(entity);
                bool ended = charge.chargePattern == UnitChargePattern.Rotate
                    ? RunRotate(entity, ref charge, deltaTime)
                    : RunBreakthrough(entity, ref charge, move, deltaTime, hasHero, hero);

                // Saved every frame to keep timer, spawnCounter and boolParameter between frames.
                EntityManager.SetComponentData(entity, charge);
                if (ended)
                {
                    move = EntityManager.GetComponentData<UnitMoveComponent>(entity);
                    move.charging = false;
                    move.chargeSystem = false;
                    EntityManager.SetComponentData(entity, move);
                    if (charge.chargeBehaviour == UnitChargeBehaviour.FaceHero && hasHero)
                    {
                        Vector3 toHero = (Vector3)(hero - EntityManager.GetComponentData<Translation>(entity).Value);
                        toHero.y = 0f;
                        if (toHero.magnitude > 0.01f)
                        {
                            EntityManager.SetComponentData(entity, new Rotation { Value = Quaternion.LookRotation(toHero, Vector3.up) });
                        }
                    }
                }
            }

            entities.Dispose();
        }

        /// <summary>
        /// Rushes along chargeDirection at parameters.x per second; the hero within parameters.w
        /// (the unit's hit distance when 0) is hit once. Ends after additionalParameters.x seconds;
        /// without a duration it runs until its owner clears chargeSystem.
        /// </summary>
        private bool RunBreakthrough(Entity entity, ref ChargeComponent charge, UnitMoveComponent move, float deltaTime, bool hasHero, float3 hero)
        {
            // The breakthrough timer counts seconds, unlike RunRotate, which counts frames.
            charge.timer += deltaTime;
            Vector3 direction = charge.chargeDirection;
            direction.y = 0f;
            var translation = EntityManager.GetComponentData<Translation>(entity);
            // With no speed, or a purely vertical direction, the unit stands still but its timer
            // still runs.
            if (direction.magnitude > 0.01f && charge.parameters.x > 0f)
            {
                direction = direction.normalized;
                translation.Value += (float3)(direction * (charge.parameters.x * deltaTime));
                EntityManager.SetComponentData(entity, translation);
                EntityManager.SetComponentData(entity, new Rotation { Value = Quaternion.LookRotation(direction, Vector3.up) });
            }

            float hitDistance = charge.parameters.w > 0f ? charge.parameters.w : move.hitDistance;
            // boolParameter remembers that this charge already hit the hero; only a new
            // ChargeComponent clears it. The distance includes height.
            if (!charge.boolParameter && hasHero && hitDistance > 0f && Vector3.Distance(translation.Value, hero) <= hitDistance)
            {
                charge.boolParameter = true;
                DamageHero(EntityManager.GetComponentData<UnitStatComponent>(entity).damage);
            }

            // With additionalParameters.x 1.5 the charge ends on the first frame its timer reaches
            // 1.5 s.
            return charge.additionalParameters.x > 0f && charge.timer >= charge.additionalParameters.x;
        }

        /// <summary>
        /// Turns the unit from currentQuaternion by parameters.x degrees (above 180 turns the other
        /// way) over parameters.z frames, spawning the unit's ability entity every
        /// additionalParameters.x frames in the direction it faces. Frames run at the skill track's
        /// speed.
        /// </summary>
        private bool RunRotate(Entity entity, ref ChargeComponent charge, float deltaTime)
        {
            // The skill track's speed (trackSpeeds.y) applies only when positive; otherwise the
            // rotation runs at normal speed.
            float speed = 1f;
            if (EntityManager.HasComponent<FrameControlComponent>(entity))
            {
                float skill = EntityManager.GetComponentData<FrameControlComponent>(entity).trackSpeeds.y;
                if (skill > 0f)
                {
                    speed = skill;
                }
            }

            // Frames elapsed this update: at 60 fps and speed 1, 1/60 × 30 = 0.5 frame.
            float frames = deltaTime * FrameRate * speed;
            // At least one frame, so the fraction below never divides by zero.
            float totalFrames = math.max(charge.parameters.z, 1f);
            // Clamped so the turn stops exactly at the full angle.
            charge.timer = math.min(charge.timer + frames, totalFrames);
            // An angle of 270 becomes -90, a quarter turn the other way.
            float angle = charge.parameters.x > 180f ? charge.parameters.x - 360f : charge.parameters.x;
            // The rotation is always measured from the starting quaternion, not added up frame by
            // frame: 90 degrees over 30 frames gives 45 degrees after 15 frames.
            Quaternion rotation = (Quaternion)charge.currentQuaternion * Quaternion.Euler(0f, angle * (charge.timer / totalFrames), 0f);
            EntityManager.SetComponentData(entity, new Rotation { Value = rotation });

            float interval = charge.additionalParameters.x;
            if (interval > 0f)
            {
                // A unit with no ability spawns plain projectiles.
                var spawnID = EntityManager.HasComponent<AbilityComponent>(entity)
                    ? EntityManager.GetComponentData<AbilityComponent>(entity).spawnID
                    : AbilitySpawnID.Projectile;
                charge.spawnCounter += frames;
                // Several spawns can happen in one update, and the rest carries over: with
                // interval 2 and 5 frames gathered, two spawns happen and 1 frame remains.
                while (charge.spawnCounter >= interval)
                {
                    charge.spawnCounter -= interval;
                    SpawnAbilityEntity(entity, spawnID, rotation);
                }
            }

            // Ends on the update that reaches the full frame count, after that update's last
            // spawns.
            return charge.timer >= totalFrames;
        }

        #endregion

        #region Traps

        /// <summary>
        /// Each trap acts for durationAct seconds, then rests for cooldown seconds, and again. Its
        /// first action comes at once, or after a random time up to randomTimeStart when
        /// randActiveWhenSpawn is set. As it acts it strikes once through TrapManager, at its
        /// position raised by posYOffsetWhenSpawn.
        /// </summary>
        private void UpdateTraps(float deltaTime)
        {
            var entities = EntityManager.CreateEntityQuery(typeof(TrapComponent), typeof(Translation)).ToEntityArray(Allocator.Temp);
            // TrapManager is searched for at most once per frame, and only when a trap starts
            // acting.
            TrapManager manager = null;
            foreach (var entity in entities)
            {
                var trap = EntityManager.GetComponentData<TrapComponent>(entity);
                // The first update of a trap sets it resting with its start delay, so its first
                // switch is into action.
                if (!trap.started)
                {
                    trap.started = true;
                    trap.acting = false;
                    trap.timer = trap.randActiveWhenSpawn ? UnityEngine.Random.Range(0f, trap.randomTimeStart) : 0f;
                }

                trap.timer -= deltaTime;
                // Each switch adds the next phase's length to the timer instead of resetting it,
                // so the overshoot below zero carries over. With durationAct 2 and cooldown 3 the
                // trap acts for 2 s, then rests for 3 s. At most one switch happens per frame.
                if (trap.timer <= 0f)
                {
                    trap.acting = !trap.acting;
                    trap.timer += trap.acting ? trap.durationAct : trap.cooldown;
                    if (trap.acting)
                    {
                        manager ??= Object.FindObjectOfType<TrapManager>();
                        // Without a TrapManager in the scene traps keep cycling but strike
                        // nothing.
                        if (manager != null)
                        {
                            float3 position = EntityManager.GetComponentData<Translation>(entity).Value + new float3(0f, trap.posYOffsetWhenSpawn, 0f);
                            manager.SpawnSpikesCasting(trap.trapID, position, UnitRotation(entity));
                        }
                    }
                }

                EntityManager.SetComponentData(entity, trap);
            }

            entities.Dispose();
        }

        #endregion

        #region Hits

        /// <summary>
        /// Moves each flying projectile, homing ones turning toward the hero, and lets each
        /// projectile or strike hit the hero once. A flying non-AOE projectile is destroyed when it
        /// hits; anything else stays with hasHit set until its lifetime ends.
        /// </summary>
        private void UpdateEnemyProjectiles(float deltaTime, bool hasHero, float3 hero)
        {
            var entities = EntityManager.CreateEntityQuery(typeof(EnemyProjectileComponent), typeof(Translation)).ToEntityArray(Allocator.Temp);
            foreach (var entity in entities)
            {
                var projectile = EntityManager.GetComponentData<EnemyProjectileComponent>(entity);
                var translation = EntityManager.GetComponentData<Translation>(entity);
                // Strikes are spawned with zero velocity, so they never move and count as not
                // flying.
                bool flying = projectile.velocity.x != 0f || projectile.velocity.y != 0f || projectile.velocity.z != 0f;
                if (flying)
                {
                    if (projectile.homing && hasHero)
                    {
                        Vector3 velocity = projectile.velocity;
                        Vector3 toHero = (Vector3)(hero - translation.Value);
                        toHero.y = 0f;
                        if (toHero.magnitude > 0.01f)
                        {
                            // The turn is capped per frame: at 50 fps, 90 × 0.02 = 1.8 degrees. It
                            // turns only about the vertical axis, so the speed stays the same.
                            float maxTurn = HomingTurnSpeed * deltaTime;
                            float turn = Mathf.Clamp(Vector3.SignedAngle(velocity, toHero, Vector3.up), -maxTurn, maxTurn);
                            projectile.velocity = Quaternion.Euler(0f, turn, 0f) * velocity;
                        }
                    }

                    translation.Value += projectile.velocity * deltaTime;
                    EntityManager.SetComponentData(entity, translation);
                }

                // hasHit keeps each projectile to a single hit. Entities without damage never hit.
                // The distance includes height.
                if (!projectile.hasHit && hasHero && projectile.damage > 0f && Vector3.Distance(translation.Value, hero) <= projectile.radius)
                {
                    projectile.hasHit = true;
                    DamageHero(projectile.damage);
                    if (projectile.damageShape != DamageShape.AOE && flying)
                    {
                        EntityManager.DestroyEntity(entity);
                        // continue skips the write-back below, since the entity is gone.
                        continue;
                    }
                }

                // Saves the new velocity and hasHit.
                EntityManager.SetComponentData(entity, projectile);
            }

            entities.Dispose();
        }

        /// <summary>
        /// Units that reach the hero hit it: each living unit within its hit distance of the hero
        /// (on the ground), its hitTimer run out and not charging (a charge hits on its own), lands
        /// its damage. The hero takes the frame's hardest hit; its grace period spares it the next
        /// ones for a while.
        /// </summary>
        private void UpdateUnitHits(bool hasHero, float3 hero)
        {
            if (!hasHero)
            {
                return;
            }

            // When no unit reaches the hero, hardest stays 0 and DamageHero does nothing.
            float hardest = 0f;
            var entities = EntityManager.CreateEntityQuery(typeof(UnitMoveComponent), typeof(UnitStatComponent), typeof(Translation)).ToEntityArray(Allocator.Temp);
            foreach (var entity in entities)
            {
                var move = EntityManager.GetComponentData<UnitMoveComponent>(entity);
                // A charging unit is skipped because RunBreakthrough does its hitting.
                if (move.die || move.charging || move.hitDistance <= 0f || move.hitTimer > 0f)
                {
                    continue;
                }

                Vector3 toHero = (Vector3)(hero - EntityManager.GetComponentData<Translation>(entity).Value);
                toHero.y = 0f;
                // Measured on the ground plane, unlike projectile and charge hits.
                if (toHero.magnitude <= move.hitDistance)
                {
                    hardest = Mathf.Max(hardest, EntityManager.GetComponentData<UnitStatComponent>(entity).damage);
                }
            }

            entities.Dispose();
            // Only one hit lands per frame, the largest damage among the units in reach.
            DamageHero(hardest);
        }

        /// <summary>
        /// An enemy's hit on the hero, lessened by the hero's armor as the boss's weapon does it:
        /// a DamageReduction of 0.25 turns 10 into 7.5.
        /// </summary>
        private static void DamageHero(float damage)
        {
            var hero = CharacterManager.Instance;
            // Zero or negative damage, a missing hero and a dead hero are all ignored. A
            // DamageReduction of 1 reduces any hit to nothing.
            if (damage > 0f && hero != null && !hero.IsHeroDead)
            {
                hero.AddDamage(damage * (1f - hero.DamageReduction));
            }
        }

        /// <summary>
        /// Deals each attack to the targetable enemies within its radius (horizontally): once per
        /// enemy, or every MultiHitInterval seconds for multihit. A hit may be critical (damage
        /// times critModifier, with critChance), and after each enemy the attack passed through its
        /// damage changes by pierceDamageReduce; damage lowers health (a unit at 0 dies), an
        /// attack with force pushes the enemy away from forceOrigin (its knockback), a proc
        /// may add its status and report the hit back as a ProcPoint, life may be stolen
        /// (lifeStealChance), an impact is played. A non-passthrough attack is spent (hits no
        /// more; its owner or lifetime removes it) once it has hit more than passthroughCount
        /// enemies. An attack without damage hits only to apply its proc. The frame's hits are
        /// then reported to the hero once: damage by item, status inflictions, hit count and life
        /// steals, procs, and the light (hit) or heavy (critical hit) shake.
        /// </summary>
        private void UpdateAttacks(float deltaTime)
        {
            // The keys are copied first, because removing from a Dictionary while enumerating it
            // throws.
            foreach (var attackEntity in new List<Entity>(_attackHits.Keys))
            {
                if (!EntityManager.Exists(attackEntity))
                {
                    _attackHits.Remove(attackEntity);
                }
            }

            var attacks = EntityManager.CreateEntityQuery(typeof(AttackComponent), typeof(Translation)).ToEntityArray(Allocator.Temp);
            // With no attacks, nothing is allocated or reported.
            if (attacks.Length == 0)
            {
                attacks.Dispose();
                return;
            }

            // One set of temporary containers gathers results across all attacks of the frame and
            // is disposed after ReportHits.
            var frame = new FrameHits
            {
                damageByItem = new NativeParallelHashMap<int, float>(4, Allocator.Temp),
                lifeSteals = new NativeParallelHashSet<LifeStealData>(4, Allocator.Temp),
                procPoints = new NativeList<ProcPoint>(Allocator.Temp),
                shakeMask = new NativeArray<bool>(2, Allocator.Temp)
            };
            // Enemies and props are queried once and shared by every attack. Each enemy's
            // UnitMoveComponent is re-read per attack, so an enemy an earlier attack killed this
            // frame is skipped.
            var enemies = EntityManager.CreateEntityQuery(typeof(UnitMoveComponent), typeof(UnitStatComponent), typeof(Translation)).ToEntityArray(Allocator.Temp);
            var props = EntityManager.CreateEntityQuery(typeof(BreakablePropComponent), typeof(Translation)).ToEntityArray(Allocator.Temp);
            foreach (var attackEntity in attacks)
            {
                var attack = EntityManager.GetComponentData<AttackComponent>(attackEntity);
                // A spent attack does nothing more. An attack without damage still runs when it
                // can proc, unless noDamageNoHit is set.
                if (attack.spent || (attack.damage <= 0f && (attack.noDamageNoHit || attack.procData.chance <= 0f)))
                {
                    continue;
                }

                if (!_attackHits.TryGetValue(attackEntity, out var hits))
                {
                    hits = new Dictionary<Entity, float>();
                    _attackHits[attackEntity] = hits;
                }

                Vector3 center = EntityManager.GetComponentData<Translation>(attackEntity).Value;
                // A zero or negative radius counts as 1.
                float radius = attack.radius > 0f ? attack.radius : 1f;
                // An attack with a box (a trap's) hits within its box, turned with it; others
                // within their radius.
                bool hasBox = EntityManager.HasComponent<BoxColliderDynamic.BoxGeometry>(attackEntity);
                var box = EntityManager.GetComponentData<BoxColliderDynamic.BoxGeometry>(attackEntity);
                Quaternion toLocal = Quaternion.Inverse(UnitRotation(attackEntity));
                // Tests on the ground plane only. For a box the offset is turned into the attack's
                // local space and tested against half the box's x and z sizes. With an unrotated
                // box of size (2, y, 4) centred at zero, an offset of (0.9, 0, 1.9) is inside and
                // (1.1, 0, 0) is outside.
                bool Reaches(Vector3 position)
                {
                    Vector3 flat = position - center;
                    flat.y = 0f;
                    if (!hasBox)
                    {
                        return flat.magnitude <= radius;
                    }

                    Vector3 local = toLocal * flat - (Vector3)box.center;
                    return Mathf.Abs(local.x) <= box.size.x * 0.5f && Mathf.Abs(local.z) <= box.size.z * 0.5f;
                }

                foreach (var enemy in enemies)
                {
                    // Skips enemies that no longer exist since the array was taken.
                    if (!EntityManager.Exists(enemy))
                    {
                        continue;
                    }

                    var move = EntityManager.GetComponentData<UnitMoveComponent>(enemy);
                    if (move.die || move.invulnerable || move.untargetable)
                    {
                        continue;
                    }

                    Vector3 position = EntityManager.GetComponentData<Translation>(enemy).Value;
                    if (!Reaches(position))
                    {
                        continue;
                    }

                    // Without multihit an enemy is hit by an attack only once. With multihit it is
                    // hit again only after MultiHitInterval of game time: last hit at 10.3, no hit
                    // at 11.0, a hit at 11.3.
                    if (hits.TryGetValue(enemy, out var lastHit) && (!attack.multihit || UnityEngine.Time.time - lastHit < MultiHitInterval))
                    {
                        continue;
                    }

                    hits[enemy] = UnityEngine.Time.time;
                    HitEnemy(enemy, move, attack, position, ref frame);
                    attack.hitCount++;
                    // hitCount is raised after the hit, so an attack hits passthroughCount + 1
                    // enemies: with passthroughCount 2, the third hit makes hitCount 3 and spends
                    // it, and the remaining enemies are not checked this frame.
                    if (!attack.alwayPassthrough && attack.hitCount > attack.passthroughCount)
                    {
                        attack.spent = true;
                        break;
                    }
                }

                // Only damaging attacks touch props, each prop once per attack whatever multihit
                // says. Props never raise hitCount, and an attack spent above still reaches props
                // in this frame.
                if (attack.damage > 0f)
                {
                    foreach (var prop in props)
                    {
                        if (EntityManager.Exists(prop) && !hits.ContainsKey(prop) && Reaches(EntityManager.GetComponentData<Translation>(prop).Value))
                        {
                            hits[prop] = UnityEngine.Time.time;
                            HitProp(prop, attack.damage, center);
                        }
                    }
                }

                // Saves hitCount and spent, which later frames depend on.
                EntityManager.SetComponentData(attackEntity, attack);
            }

            // The hero is told about the frame's hits before the temporary containers are freed.
            ReportHits(frame);
            props.Dispose();
            frame.damageByItem.Dispose();
            frame.lifeSteals.Dispose();
            frame.procPoints.Dispose();
            frame.shakeMask.Dispose();
            enemies.Dispose();
            attacks.Dispose();
        }

        private void HitEnemy(Entity enemy, UnitMoveComponent move, AttackComponent attack, Vector3 position, ref FrameHits frame)
        {
            var stat = EntityManager.GetComponentData<UnitStatComponent>(enemy);
            // The enemy records the hitting item even when the attack deals no damage.
            stat.lastHitInstanceID = attack.itemInstanceID;
            EntityManager.SetComponentData(enemy, stat);
            if (attack.damage > 0f)
            {
                // Rolled in [0, 1]; a critChance of 1 always crits.
                bool critical = attack.critChance > 0f && UnityEngine.Random.Range(0f, 1f) <= attack.critChance;
                float damage = critical ? attack.damage * attack.critModifier : attack.damage;
                // Criticals apply first, then each enemy already passed through multiplies damage
                // by 1 + pierceDamageReduce. Damage 10 with -0.2 deals 10 × 0.8² = 6.4 to the
                // third enemy (hitCount 2). Values below -1 give zero damage; positive ones raise
                // it.
                if (attack.pierceDamageReduce != 0f && attack.hitCount > 0)
                {
                    damage *= (float)System.Math.Pow(Mathf.Max(0f, 1f + attack.pierceDamageReduce), attack.hitCount);
                }

                stat.health -= damage;
                EntityManager.SetComponentData(enemy, stat);
                // Health may end below zero; the enemy is just marked as dying.
                if (stat.health <= 0f)
                {
                    move.die = true;
                    EntityManager.SetComponentData(enemy, move);
                }

                int item = (int)attack.weapon;
                // Damage is summed per weapon, the weapon enum as an int key.
                frame.damageByItem[item] = (frame.damageByItem.ContainsKey(item) ? frame.damageByItem[item] : 0f) + damage;
                // hitCount counts only damaging hits, so proc-only hits never cause statistics or
                // shake.
                frame.hitCount++;
                // Index 0 marks a normal hit, 1 a critical one.
                frame.shakeMask[critical ? 1 : 0] = true;
                if (attack.lifeStealChance > 0f && UnityEngine.Random.Range(0f, 1f) <= attack.lifeStealChance)
                {
                    frame.lifeSteals.Add(new LifeStealData { instanceID = attack.itemInstanceID });
                }

                if (showDamageNumber && DamageNumberManager.Instance != null)
                {
                    DamageNumberManager.Instance.SpawnDamage(damage, position);
                }
            }

            // The push runs from forceOrigin to the enemy. A positive force replaces whatever
            // knockback the enemy had; an enemy standing on forceOrigin is not pushed.
            Vector3 push = (position - (Vector3)attack.forceOrigin).ToPinnedY();
            if (attack.force > 0f && push.magnitude > 0.0001f)
            {
                move.knockbackForce = attack.force;
                move.knockbackDirection = push.normalized;
                EntityManager.SetComponentData(enemy, move);
            }

            var proc = attack.procData;
            // The proc is rolled only when it has something to do: a status effect to add or a
            // proc handler to call.
            if ((proc.statusEffectID != StatusEffectID.None || proc.useProcHandler) && proc.chance > 0f &&
                UnityEngine.Random.Range(0f, 1f) <= proc.chance)
            {
                if (proc.statusEffectID != StatusEffectID.None)
                {
                    // The status goes onto the enemy's StatusEffectComponent buffer, marked as an
                    // enemy effect.
                    EntityManager.GetBuffer<StatusEffectComponent>(enemy).Add(new StatusEffectComponent
                    {
                        statusID = proc.statusEffectID,
                        isEnemy = true,
                        duration = proc.duration,
                        value = proc.value
                    });
                    frame.statusInflicted++;
                }

                if (proc.useProcHandler)
                {
                    // The item and position are passed to the hero later through ReportHits.
                    frame.procPoints.Add(new ProcPoint { instanceID = attack.itemInstanceID, position = position });
                }
            }

            if (ImpactManager.Instance != null)
            {
                // An impact plays on every hit, damaging or not.
                ImpactManager.Instance.SpawnImpacts(new ImpactPoint { impactType = attack.impactType, location = position });
            }
        }

        /// <summary>
        /// A hit on a whole prop or chest (not on a piece): its health drops by the damage, it
        /// gives its dust once, a chest wobbles and bounces. At no health it breaks into its
        /// pieces, pushed away from the hit; a chest gives its gold, another prop counts as a
        /// broken barrel and drops what the drop rules roll, marked by its loot ray.
        /// </summary>
        private void HitProp(Entity prop, float damage, Vector3 from)
        {
            // Searched for on every hit; without a BreakablePropManager props ignore hits.
            var manager = Object.FindObjectOfType<BreakablePropManager>();
            var breakable = EntityManager.GetComponentData<BreakablePropComponent>(prop);
            // Break pieces and props already broken take no more hits.
            if (manager == null || breakable.isBreakProp || breakable.hp <= 0f)
            {
                return;
            }

            Vector3 position = EntityManager.GetComponentData<Translation>(prop).Value;
            Vector3 push = position - from;
            push.y = 0f;
            breakable.hp -= damage;
            // forceOrigin holds the ground-plane direction from the hit to the prop, and falls
            // back to world forward when the hit is directly above or below it.
            breakable.forceOrigin = push.magnitude > 0.01f ? push.normalized : Vector3.forward;
            EntityManager.SetComponentData(prop, breakable);
            if (breakable.canSpawnDust)
            {
                manager.SpawnDust(prop);
            }

            manager.SetPropDistortion(prop);
            manager.AddForce(prop);
            if (breakable.hp > 0f)
            {
                return;
            }

            var chests = Object.FindObjectOfType<ChestSpawner>();
            // A chest is a prop listed in ChestSpawner.ChestData. Its gold seed comes from the
            // entity: Index 12, Version 1 gives 373.
            if (chests != null && chests.ChestData.ContainsKey(prop))
            {
                World.GetOrCreateSystem<UCCleanSystem>().SpawnGoldDrop(position, manager.GetNumberGold, prop.Index * 31 + prop.Version);
            }
            else
            {
                // Any other prop counts as one broken barrel for the quest.
                manager.ProcessQuestBreakBarrel(1);
                DropFromRules(manager, position);
            }

            // Chests and other props both break into their pieces.
            manager.SpawnBreakProp(prop);
        }

        /// <summary>
        /// Spawns the prop of the drop type the drop rules roll, with its loot ray; nothing when
        /// the scene has no rules or the type names no prop.
        /// </summary>
        private void DropFromRules(BreakablePropManager manager, Vector3 position)
        {
            var rules = Object.FindObjectOfType<BreakableDropRuleProcessor>();
            // The manifest is loaded from Resources on each break.
            var manifest = Resources.Load<EntityPropManifest>("Manifests/EntityPropManifest");
            if (rules == null || manifest == null || EntityPropProvider.Instance == null)
            {
                return;
            }

            var type = rules.GetRandomType();
            var prefab = manifest.GetPrefab(rules.GetBreakableEntityTypeData(type).propID);
            if (prefab == null)
            {
                return;
            }

            // The drop is an instance of the prefab's converted entity, placed at the broken prop
            // with no rotation and the prefab's own scale.
            var drop = EntityManager.Instantiate(EntityPropProvider.Instance.ConvertEntity(prefab));
            EntityManager.SetComponentData(drop, new Translation { Value = position });
            EntityManager.SetComponentData(drop, new Rotation { Value = quaternion.identity });
            EntityManager.SetComponentData(drop, new LocalToWorld { Value = float4x4.TRS(position, quaternion.identity, prefab.transform.localScale) });
            // The loot ray is chosen from the rolled drop type.
            manager.SpawnLootRay(drop, position, type);
        }

        /// <summary>
        /// Tells the hero of the frame's hits, once each.
        /// </summary>
        private static void ReportHits(FrameHits frame)
        {
            var hero = CharacterManager.Instance;
            if (hero == null)
            {
                return;
            }

            // Statistics are reported only when some hit dealt damage.
            if (frame.hitCount > 0)
            {
                hero.UpdateDamageStatistics(frame.damageByItem);
                hero.UpdateHitStatistic(frame.hitCount, frame.lifeSteals);
            }

            if (frame.statusInflicted > 0)
            {
                hero.UpdateStatusEffectInflictStatistic(frame.statusInflicted);
            }

            // Proc points are reported even when only proc-only hits happened.
            if (frame.procPoints.Length > 0)
            {
                hero.DispatchProcEffects(frame.procPoints);
            }

            if (frame.hitCount > 0)
            {
                // The shake is sent only for damaging hits; the mask says whether any normal and
                // any critical hit happened.
                hero.Shake(frame.shakeMask);
            }
        }

        /// <summary>
        /// What the frame's hits gather for the hero.
        /// </summary>
        private struct FrameHits
        {
            /// <summary>
            /// Summed damage per weapon, keyed by the weapon enum's int value.
            /// </summary>
            public NativeParallelHashMap<int, float> damageByItem;
            /// <summary>
            /// Items that stole life this frame.
            /// </summary>
            public NativeParallelHashSet<LifeStealData> lifeSteals;
            public NativeList<ProcPoint> procPoints;
            /// <summary>
            /// Index 0 is a normal hit, index 1 a critical hit.
            /// </summary>
            public NativeArray<bool> shakeMask;
            /// <summary>
            /// Damaging hits on enemies this frame.
            /// </summary>
            public int hitCount;
            /// <summary>
            /// Status effects added to enemies this frame.
            /// </summary>
            public int statusInflicted;
        }

        #endregion
    }
}
