namespace NORDEVEX
{
    /// <summary>
    /// Permanent upgrades bought with meta currency. Saves store the number, so values must not
    /// change.
    /// </summary>
    public enum PassiveID
    {
        MoreInventorySpace = 0,
        ItemTier = 1,
        AttachSellIncrease = 2,
        BabushkaClownDoll = 3,
        PASSIVE_Unlock_OptimisationMode = 4,
    }
}
