using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// A priority target kept from the last proximity pass, with its distance to the query origin.
    /// </summary>
    public struct CachedTarget
    {
        public Entity entity;
        public float3 position;
        public float distance;
    }
}
