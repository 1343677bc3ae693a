using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// The playable rectangle of the current floor as (x, z origin, width, depth).
    /// </summary>
    public interface ILevelLayoutProvider
    {
        float4 GetLevelLayoutRect();
        void SetLevelLayoutRect(float4 rect);
        bool IsWithinLevelLayout(float3 position);
    }
}
