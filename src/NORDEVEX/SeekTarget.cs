using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// How an enemy moves toward the hero: its speed (defaultSpeed is the speed it was spawned
    /// with), its wandering and keep-distance behaviour, and an angle its heading is offset by,
    /// damped out within directionOffsetDampingDistance of the hero. The UnitMoveSystem moves the
    /// unit by it.
    /// </summary>
    public struct SeekTarget : IComponentData
    {
        public float speed;
        public float defaultSpeed;
        public WanderingBehavior wanderingBehavior;
        /// <summary>How far from where it stands a wandering unit picks its next point.</summary>
        public float wanderingRadius;
        /// <summary>A wandering unit wanders once the hero is this close, and seeks him while he is farther.</summary>
        public float wanderingActivationDistance;
        /// <summary>A wandering unit breaks off to chase once the hero is this close.</summary>
        public float wanderingBreakDistance;
        /// <summary>The point a wandering unit walks to, while hasWanderingPoint.</summary>
        public float3 wanderingPoint;
        public bool hasWanderingPoint;
        public KeepDistanceBehavior keepDistanceBehavior;
        public float keepDistance;
        /// <summary>In radians.</summary>
        public float directionOffsetAngle;
        public float directionOffsetDampingDistance;
    }
}
