using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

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

        void AddProximitySpot(Vector3 position, float radius, int priority, float maxCooldown);

        NativeList<Target> NearestTargetsAroundLocation(float3 location, float minRadius, float radius, int targetCount);
    }
}
