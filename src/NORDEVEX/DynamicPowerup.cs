using System;

namespace NORDEVEX
{
    /// <summary>
    /// A bonus to a character stat that scales with a run quantity (dynamicStatID): value per
    /// unit, with the extra data some quantities need (a secondary stat and its step, a weapon
    /// category, a rarity to count).
    /// </summary>
    [Serializable]
    public class DynamicPowerup
    {
        public PowerUpStatID powerupStatID;
        public DynamicStatID dynamicStatID;
        public float value;
        public PowerUpStatID secondaryStatID;
        public float secondaryValue;
        public ItemTag weaponCategory;
        public ItemRarity rarityValue;
        public bool invertRarity;
    }
}
