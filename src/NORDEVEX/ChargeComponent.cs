using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// A charge in progress, run by the CastingSystem while the unit's UnitMoveComponent has
    /// chargeSystem set; it clears charging and chargeSystem when the charge ends.
    /// Breakthrough: parameters = (speed, unused, angle range, hit distance), additionalParameters.x
    /// = duration in seconds. Rotate: parameters = (rotate angle, unused, frames, start frame),
    /// additionalParameters.x = frames between two spawns.
    /// </summary>
    public struct ChargeComponent : IComponentData
    {
        public UnitChargePattern chargePattern;
        public UnitChargeBehaviour chargeBehaviour;
        public float3 chargeDirection;
        public quaternion currentQuaternion;
        public float4 parameters;
        public float4 additionalParameters;
        /// <summary>Set once the charge has hit the hero, so one charge hits once.</summary>
        public bool boolParameter;

        public float timer;
        public float spawnCounter;
    }
}
