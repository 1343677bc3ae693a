using Unity.Collections;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// Health links: groups of units that share one pool of health.
    /// </summary>
    public interface ISharedLinkManager
    {
        /// <summary>
        /// Applies the frame's hits on linked units to their shared pools.
        /// </summary>
        void ProcessHealthLinkHits(NativeList<HealthLinkHit> hits);

        /// <summary>
        /// Creates a link with the total health, returning its ID.
        /// </summary>
        int CreateHealthLink(float totalHealth, float3 position, BuffDomainType buffDomainType, float buffDomainRadius);
    }
}
