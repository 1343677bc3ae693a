using System;

namespace NORDEVEX
{
    /// <summary>
    /// A resolver applied to one item: the item it affects and the item whose rule brought it
    /// (null for the item's own native resolvers).
    /// </summary>
    [Serializable]
    public struct DynamicPowerUpResolverBase
    {
        public InstancedItem affectedInstancedItem;
        public InstancedItem sourceInstancedItem;
        public DynamicPowerUpResolver dynamicPowerUpResolver;
    }
}
