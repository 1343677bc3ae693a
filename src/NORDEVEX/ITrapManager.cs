using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// Trap counts per level and the damage entities a trap casts.
    /// </summary>
    public interface ITrapManager
    {
        int GetTrapCount(int level);
        void SpawnSpikesCasting(TrapID trapID, float3 position, quaternion rot);
    }
}
