using Unity.Collections;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// Plays impact and muzzle effects and turns impacts into gold or poison clouds.
    /// </summary>
    public interface IImpactSpawner
    {
        void SpawnImpacts(ImpactPoint ipoint);

        void SpawnImpacts(NativeList<ImpactPoint> impactPoints);

        void SpawnMuzzle(MuzzleID muzzleID, float3 position, quaternion rotation);

        /// <summary>Handles the kills made while the enemy carried a status effect, keyed by the status.</summary>
        void SpawnItemByKillWithStatusData(NativeParallelMultiHashMap<int, EnemyKilledData> killWithStatusData);
    }
}
