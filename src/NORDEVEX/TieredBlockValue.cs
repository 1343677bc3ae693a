using System;

namespace NORDEVEX
{
    /// <summary>
    /// A shield's block value for one rarity tier, optionally growing with a character stat
    /// (scaleID, None for no scaling) at scale per point.
    /// </summary>
    [Serializable]
    public class TieredBlockValue
    {
        public ItemRarity tier;
        public float value;
        public PowerUpStatID scaleID;
        public float scale;
    }
}
