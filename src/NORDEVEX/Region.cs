namespace NORDEVEX
{
    /// <summary>
    /// The part of the inventory screen that keyboard/controller navigation is in. None (0) is
    /// "nowhere". The upper-case and other names the screens use for the same part share its
    /// value (CHARACTERGRID is Inventory, BUTTON_REROLL is Roll, CONTEXTMENU is Menu...). The
    /// shop's offers stand on the chest left of the grid, so Shop and ShopItem3D are Chest.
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
        ShopItem3D = Chest,
        Shop = Chest,
        CONTEXTMENU = Menu,
        Item_Set = Menu
    }
}
