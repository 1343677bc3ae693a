using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// A unit found by a proximity query.
    /// </summary>
    public struct Target
    {
        public Entity entity;
        public float3 position;
    }
}
