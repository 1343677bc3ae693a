using Unity.Collections;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// Target finding for the hero's weapons, filtered by the aiming mode.
    /// </summary>
    public interface IProximityProvider
    {
        NativeList<float3> NearestPriorityTargets(int priority, float minDistance, float maxDistance,
            int maxResults = 0, Allocator allocatorType = Allocator.TempJob);

        NativeList<CachedTarget> NearestPriorityCachedTargets(int priority, float minDistance, float maxDistance,
            int maxResults = 0, Allocator allocatorType = Allocator.TempJob);
    }
}
