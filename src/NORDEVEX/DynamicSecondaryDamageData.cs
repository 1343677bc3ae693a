using System;

namespace NORDEVEX
{
    /// <summary>
    /// Secondary damage that an item tag gives its items: the impact it converts to and the
    /// resolver that sizes it. itemTag is set to the tag the data came from.
    /// </summary>
    [Serializable]
    public class DynamicSecondaryDamageData
    {
        public ItemTag itemTag;
        public ImpactType impactType;
        public DynamicPowerUpResolver dynamicPowerUpResolver;
    }
}
