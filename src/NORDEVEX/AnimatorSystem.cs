/*
 * Each update runs three passes in a fixed order, each over a fresh temporary array of the
 * entities holding one component: frame animators, then scale pulses, then pushes. The only state
 * the system keeps is the per-kind animation table filled through SetAnimationData; everything
 * else lives in the components and is read and written back through EntityManager. An animator
 * first enters its initial state, takes a trigger when one is pending, and otherwise advances
 * stateFrame, wrapping a looping state or moving to nextState at its end.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Animates the entities: plays each unit's frame animation (AnimatorComponent over its
    /// AnimationDataComponent, at its level speed), runs scale pulses (ScaleUpDownComponent) and pushes
    /// (AddForceComponent, on the body's velocity).
    /// </summary>
    public class AnimatorSystem : SystemBase
    {
        private readonly Dictionary<EnemyID, FrameAnimationData> _animationData = new Dictionary<EnemyID, FrameAnimationData>();

        /// <summary>Registers the animation an enemy kind plays; the world container does it when it loads the enemies.</summary>
        public void SetAnimationData(EnemyID enemyID, FrameAnimationData animationData)
        {
            // The indexer replaces any animation already registered for the same kind, so the last
            // call wins.
            _animationData[enemyID] = animationData;
        }

        /// <summary>The animation registered for the enemy kind, or null.</summary>
        public FrameAnimationData GetAnimationDataDescription(EnemyID enemyID)
        {
            return _animationData.TryGetValue(enemyID, out var data) ? data : null;
        }

        protected override void OnUpdate()
        {
            float deltaTime = Time.deltaTime;
            UpdateAnimators(deltaTime);
            UpdateScales(deltaTime);
            UpdateForces(deltaTime);
        }

        private void UpdateAnimators(float deltaTime)
        {
            // The array is a Temp snapshot disposed at the end of the pass; components are read
            // and written one entity at a time.
            var entities = EntityManager.CreateEntityQuery(typeof(AnimatorComponent)).ToEntityArray(Allocator.Temp);
            foreach (var entity in entities)
            {
                var animator = EntityManager.GetComponentData<AnimatorComponent>(entity);
                // A discarded animator is skipped entirely, so its currentFrame and state stay as
                // last written.
                if (animator.discard)
                {
                    continue;
                }

                // Without animation data every state lookup gives null: length is 0, so each
                // update re-enters nextState (IDLE) and currentFrame stays 0.
                var data = EntityManager.HasComponent<AnimationDataComponent>(entity)
                    ? EntityManager.GetComponentData<AnimationDataComponent>(entity).animationDataRef
                    : null;

                if (!animator.init)
                {
                    animator.init = true;
                    // The precedence is (overrideInitialState || no data) ? the animator's own
                    // initialState : the data's initialState.
                    var initialState = animator.overrideInitialState || data == null ? animator.initialState : data.initialState;
                    EnterState(entity, ref animator, data, initialState, 0f);
                }
                else if (animator.isTriggering)
                {
                    // A trigger takes the whole update, with no frame advance, and triggerFrame is
                    // reset so a later trigger without a frame starts at 0.
                    animator.isTriggering = false;
                    EnterState(entity, ref animator, data, animator.triggerState, animator.triggerFrame);
                    animator.triggerFrame = 0f;
                }
                else
                {
                    float speed = 1f;
                    if (EntityManager.HasComponent<FrameControlComponent>(entity))
                    {
                        float master = EntityManager.GetComponentData<FrameControlComponent>(entity).trackSpeeds.x;
                        // Only a positive master track speed counts; 0 or less leaves the speed at
                        // 1.
                        if (master > 0f)
                        {
                            speed = master;
                        }
                    }

                    // A unit the level speeds up moves its frames as much faster as it walks.
                    float levelSpeed = EntityManager.GetComponentData<UnitMoveComponent>(entity).levelSpeedMod;
                    if (levelSpeed > 0f)
                    {
                        speed *= levelSpeed;
                    }

                    // Example: 30 frames per second, deltaTime 0.02 and speed 1.5 add 0.9 frames.
                    float frameRate = data != null && data.frameRate > 0f ? data.frameRate : 30f;
                    animator.stateFrame += deltaTime * frameRate * speed;

                    var state = FindState(data, animator.currentState);
                    float length = state != null ? state.frameEnd - state.frameStart : 0f;
                    // A looping state keeps the overshoot: length 20 and stateFrame 21.5 give 1.5.
                    // A non-looping, zero-length or unknown state goes to nextState at frame 0 and
                    // drops the overshoot.
                    if (animator.stateFrame >= length)
                    {
                        if (state != null && state.loop && length > 0f)
                        {
                            animator.stateFrame %= length;
                        }
                        else
                        {
                            EnterState(entity, ref animator, data, animator.nextState, 0f);
                        }
                    }
                }

                // Looked up again because EnterState may have changed the state; frameStart 40 and
                // stateFrame 1.5 show frame 41.5.
                var current = FindState(data, animator.currentState);
                animator.currentFrame = (current != null ? current.frameStart : 0) + animator.stateFrame;
                EntityManager.SetComponentData(entity, animator);
            }

            entities.Dispose();
        }

        /// <summary>Switches to the state; its nextState comes from the data (IDLE when it has none), and on a change of state the track speeds go back to 1.</summary>
        private void EnterState(Entity entity, ref AnimatorComponent animator, FrameAnimationData data, AnimStateID stateID, float startFrame)
        {
            var state = FindState(data, stateID);
            // Compared before the assignment, so re-entering the current state keeps the track
            // speeds.
            bool changed = animator.currentState != stateID;
            animator.currentState = stateID;
            animator.nextState = state != null ? state.nextState : AnimStateID.IDLE;
            // The start frame is clamped to [0, length]; with length 20, a start of 25 becomes 20,
            // and the next advance wraps or ends the state.
            animator.stateFrame = state != null ? math.clamp(startFrame, 0f, math.max(0f, state.frameEnd - state.frameStart)) : 0f;

            if (changed && EntityManager.HasComponent<FrameControlComponent>(entity))
            {
                // The whole component is replaced, so any other field of FrameControlComponent
                // goes back to its default.
                EntityManager.SetComponentData(entity, new FrameControlComponent { trackSpeeds = new float3(1f) });
            }
        }

        private static FrameAnimationData.AnimationStateData FindState(FrameAnimationData data, AnimStateID stateID)
        {
            if (data == null)
            {
                return null;
            }

            int index = data.GetStateIndex(stateID);
            return index >= 0 ? data.animationStates[index] : null;
        }

        private void UpdateScales(float deltaTime)
        {
            var entities = EntityManager.CreateEntityQuery(typeof(ScaleUpDownComponent)).ToEntityArray(Allocator.Temp);
            foreach (var entity in entities)
            {
                var scale = EntityManager.GetComponentData<ScaleUpDownComponent>(entity);
                if (!scale.canScale)
                {
                    continue;
                }

                // An all-zero start scale means none was captured yet; it is taken from
                // NonUniformScale, or (1, 1, 1) without one.
                if (scale.startScaleValue.x == 0f && scale.startScaleValue.y == 0f && scale.startScaleValue.z == 0f)
                {
                    scale.startScaleValue = EntityManager.HasComponent<NonUniformScale>(entity)
                        ? EntityManager.GetComponentData<NonUniformScale>(entity).Value
                        : new float3(1f);
                }

                // A non-positive duration defaults to 0.5 seconds and a non-positive peak to 1.2.
                float duration = scale.duration > 0f ? scale.duration : 0.5f;
                float peak = scale.maxScale > 0f ? scale.maxScale : 1.2f;
                scale.currentTime += deltaTime;
                float progress = math.clamp(scale.currentTime / duration, 0f, 1f);
                float eased = Ease(scale.scalePattern, progress);
                // Up runs 1 to peak, down runs peak back to 1; with peak 1.2 and eased 0.5 going
                // up, the factor is 1.1.
                float factor = scale.scaleUp ? 1f + (peak - 1f) * eased : peak + (1f - peak) * eased;
                scale.scaleValueTemp = scale.startScaleValue * factor;

                // A pulse has two phases, each lasting duration. After the up phase the clock
                // resets for the down phase; after the down phase the pulse stops at the start
                // scale with scaleUp left false, so a new pulse must set it again.
                if (progress >= 1f)
                {
                    scale.currentTime = 0f;
                    if (scale.scaleUp)
                    {
                        scale.scaleUp = false;
                    }
                    else
                    {
                        scale.canScale = false;
                        scale.scaleValueTemp = scale.startScaleValue;
                    }
                }

                EntityManager.SetComponentData(entity, new NonUniformScale { Value = scale.scaleValueTemp });
                EntityManager.SetComponentData(entity, scale);
            }

            entities.Dispose();
        }

        private static float Ease(ScalePattern pattern, float t)
        {
            switch (pattern)
            {
                // This curve runs a little below 0 and above 1 near its ends, so the factor
                // briefly passes the peak or drops under 1.
                case ScalePattern.EaseInOutBack:
                {
                    const float c1 = 1.70158f;
                    const float c2 = c1 * 1.525f;
                    return t < 0.5f
                        ? (Pow(2f * t, 2f) * ((c2 + 1f) * 2f * t - c2)) / 2f
                        : (Pow(2f * t - 2f, 2f) * ((c2 + 1f) * (t * 2f - 2f) + c2) + 2f) / 2f;
                }
                case ScalePattern.EaseInOutQuint:
                    // 16t^5 on the first half with its mirror on the second, so t = 0.5 gives 0.5.
                    return t < 0.5f ? 16f * t * t * t * t * t : 1f - Pow(-2f * t + 2f, 5f) / 2f;
                default:
                    return t;
            }
        }

        /// <summary>
        /// The power is computed in double precision and cast back to float.
        /// </summary>
        private static float Pow(float x, float y) => (float)System.Math.Pow(x, y);

        /// <summary>
        /// Drives the body's linear velocity along forceVector, from force down to 0 over duration,
        /// then removes the push. The physics step that moves bodies is not part of the world.
        /// </summary>
        private void UpdateForces(float deltaTime)
        {
            var entities = EntityManager.CreateEntityQuery(typeof(AddForceComponent)).ToEntityArray(Allocator.Temp);
            foreach (var entity in entities)
            {
                var push = EntityManager.GetComponentData<AddForceComponent>(entity);
                var velocity = EntityManager.GetComponentData<PhysicsVelocity>(entity);
                // A zero duration ends the push on its first update, before the division below is
                // ever reached.
                if (push.elapsed >= push.duration)
                {
                    velocity.Linear = float3.zero;
                    EntityManager.SetComponentData(entity, velocity);
                    EntityManager.RemoveComponent<AddForceComponent>(entity);
                    continue;
                }

                // forceVector is not normalized, so its length scales the speed; force 10,
                // duration 0.5 and elapsed 0.25 give 5 times forceVector.
                velocity.Linear = push.forceVector * (push.force * (1f - push.elapsed / push.duration));
                EntityManager.SetComponentData(entity, velocity);
                // elapsed advances after the velocity is set, so the first update applies the full
                // force.
                push.elapsed += deltaTime;
                EntityManager.SetComponentData(entity, push);
            }

            entities.Dispose();
        }
    }
}
