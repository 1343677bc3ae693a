using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// A push: for duration seconds the AnimatorSystem sets the body's linear velocity along
    /// forceVector, from force easing down to 0.
    /// </summary>
    public struct AddForceComponent : IComponentData
    {
        public float force;
        public float3 forceVector;
        public float duration;
        public float elapsed;
    }
}
