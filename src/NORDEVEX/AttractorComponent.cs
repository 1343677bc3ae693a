using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// A pickup run by the AttractorSystem: it appears (appearAnimationType) from origin, waits
    /// until the hero comes within attractDistance (or attracted is set), then flies to the hero at
    /// speed and gives its bonus.
    /// </summary>
    public struct AttractorComponent : IComponentData
    {
        public AttractorType attractorType;
        public StreamAnimationType appearAnimationType;
        public float3 origin;
        public quaternion rotation;
        public int streamId;
        /// <summary>Explode: (height, scatter distance, seconds); zeros read as (1, 0.8, 0.35).</summary>
        public float3 animationParams;
        public float attractDistance;
        public float speed;
        public int bonus;
        public float targetScale;
        public bool attracted;

        public float appearTimer;
        public float3 scatterTarget;
    }
}
