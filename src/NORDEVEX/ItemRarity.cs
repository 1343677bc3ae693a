namespace NORDEVEX
{
    /// <summary>
    /// Item tier. The tiers are ordered and contiguous from Common (0, shown as "Tier 1") to
    /// Legendary, so they can be compared, incremented and cast to a tier index. None (-1) marks
    /// "no tier". NORMAL, Tier_1 and Base are other names of the first tier.
    /// </summary>
    public enum ItemRarity
    {
        None = -1,
        Common = 0,
        Rare = 1,
        Epic = 2,
        Legendary = 3,

        NORMAL = Common,
        Tier_1 = Common,
        Base = Common
    }
}
