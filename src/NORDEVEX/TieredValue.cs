using System;

namespace NORDEVEX
{
    /// <summary>
    /// A weapon stat value for one rarity tier.
    /// </summary>
    [Serializable]
    public class TieredValue
    {
        public ItemRarity tier;
        public float value;
    }
}
