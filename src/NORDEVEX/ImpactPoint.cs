using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// An impact to play at a location.
    /// </summary>
    public struct ImpactPoint
    {
        public ImpactType impactType;
        public float3 location;
    }
}
