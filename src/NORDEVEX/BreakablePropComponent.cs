using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// A breakable prop or chest entity. parameters.x holds the tile (the chest prefab id for
    /// chests) that picks its break pieces; forceOrigin is the direction the pieces are pushed.
    /// </summary>
    public struct BreakablePropComponent : IComponentData
    {
        public EntityPropID breakPropID;
        public float hp;
        public float4 parameters;
        public float3 forceOrigin;
        /// <summary>
        /// True on break pieces, false on chests and whole props.
        /// </summary>
        public bool isBreakProp;
        public bool canSpawnDust;
        public bool canDistortion;
    }
}
