namespace NORDEVEX
{
    /// <summary>
    /// State of the inventory screen's state machine: Inactive (0, closed), Active (open, items
    /// can be moved and bought), BeginLevelUp (choosing cells to unlock; the grid is locked) and
    /// Combine (choosing the item to combine into). The other names the screens read stand for
    /// one of these four, but CombinationWeapon: the weapon combination screen, during which the
    /// board's highlight stays put, is not the Combine state, where the highlight picks the item
    /// to combine into.
    /// </summary>
    public enum InventoryState
    {
        Inactive = 0,
        Active,
        BeginLevelUp,
        Combine,
        CombinationWeapon,

        NULL = Inactive,
        Battle = Inactive,
        OnInventory = Inactive,
        Normal = Active,
        Opened = Active,
        Inventory = Active,
        Shop = Active,
        Shopping = Active,
        Merchant = Active,
        ShowDescriptionItem = Active,
        LevelUp = BeginLevelUp,
        PlaceItemAfterEffect = BeginLevelUp,
        Return = BeginLevelUp,
        GROUND_CHEST = BeginLevelUp,
        CombineWeapon = Combine,
        Combination = Combine,
        Customize = Combine,
        UpgradeMode = Combine,
        FusionMachine = Combine
    }
}
