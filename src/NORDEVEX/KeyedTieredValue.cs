using System;

namespace NORDEVEX
{
    /// <summary>
    /// A weapon's secondary stat value for one rarity tier, keyed by the item stat it sets.
    /// </summary>
    [Serializable]
    public class KeyedTieredValue
    {
        public ItemRarity tier;
        public ItemStatID statID;
        public float value;
    }
}
