using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// An enemy's ability, run by the CastingSystem: it becomes ready when its cooldown has passed
    /// and its condition holds while the unit is in sourceAnimStateID, then triggers
    /// targetAnimStateID and fires (at once, or at targetFrame of that state). Each firing adds one
    /// to activationCount.
    /// </summary>
    public struct AbilityComponent : IComponentData
    {
        public UnitAbilityActivationType activationType;
        public UnitAbilityActivationCondition activationCondition;
        public UnitAbilityType abilityType;
        public float cooldownTime;
        public float withinRadius;
        public AbilitySpawnID spawnID;
        public AbilityActionID actionID;

        public AnimStateID sourceAnimStateID;
        public AnimStateID targetAnimStateID;
        /// <summary>State triggered when the action starts (e.g. the charge loop); IDLE for none.</summary>
        public AnimStateID additionalTargetAnimStateID;
        public int targetTrackId;
        public bool smoothWrapAnimation;
        /// <summary>Frame of targetAnimStateID, counted from the state's first frame, at which the ability fires.</summary>
        public float targetFrame;
        /// <summary>When set, the triggered state starts at targetFrame instead of its first frame.</summary>
        public bool useSeekFrame;
        public float abilityDuration;
        /// <summary>For a charge: (speed, unused, angle range, hit distance).</summary>
        public float4 abilityParameter;

        public int activationCount;
        public float cooldownTimer;
        public bool isCasting;
        public float castTimer;
    }
}
