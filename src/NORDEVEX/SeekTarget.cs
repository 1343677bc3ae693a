using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// How an enemy moves toward the hero: its speed (defaultSpeed is the speed it was spawned
    /// with), its wandering and keep-distance behaviour, and an angle its heading is offset by,
    /// damped out within directionOffsetDampingDistance of the hero.
    /// </summary>
    public struct SeekTarget : IComponentData
    {
        public float speed;
        public float defaultSpeed;
        public WanderingBehavior wanderingBehavior;
        public float wanderingRadius;
        public float wanderingActivationDistance;
        public float wanderingBreakDistance;
        public KeepDistanceBehavior keepDistanceBehavior;
        public float keepDistance;
        /// <summary>In radians.</summary>
        public float directionOffsetAngle;
        public float directionOffsetDampingDistance;
    }
}
