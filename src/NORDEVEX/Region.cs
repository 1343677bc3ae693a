namespace NORDEVEX
{
    /// <summary>
    /// The part of the inventory screen that keyboard/controller navigation is in. None (0) is
    /// "nowhere". The upper-case and other names the screens use for the same part share its
    /// value (CHARACTERGRID is Inventory, BUTTON_REROLL is Roll, CONTEXTMENU is Menu...).
    /// </summary>
    public enum Region
    {
        None = 0,
        Inventory,
        Temporary,
        Chest,
        Roll,
        NextLevel,
        StatPanel,
        ShopItem3D,
        Menu,
        Combination,
        Dragging,
        Sell,
        UpgradeSlot,
        WeaponCapacity,

        NULL = None,
        Default = None,
        CHARACTERGRID = Inventory,
        PlayerInventory = Inventory,
        PlayerInventorySlot = Inventory,
        TEMPORARY_INVENTORY = Temporary,
        TemporaryPosition = Temporary,
        Similar = Temporary,
        BUTTON_REROLL = Roll,
        BUTTON_NEXT_STAGE = NextLevel,
        OtherButtons = NextLevel,
        StatMenu = StatPanel,
        Shop = ShopItem3D,
        CONTEXTMENU = Menu,
        Item_Set = Menu
    }
}
