using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// An area that weapons of the given priority aim at until its life runs out.
    /// </summary>
    public struct PrioritySpot
    {
        public float3 center;
        public float radius;
        public int priority;
        public float life;
    }
}
