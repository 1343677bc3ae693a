/*
 * Inventory grid kinds; PlayerInventory is 0, so it is the default.
 */
namespace NORDEVEX.UI
{
    public enum InventoryGridType
    {
        PlayerInventory,
        MerchantInventory
    }
}
