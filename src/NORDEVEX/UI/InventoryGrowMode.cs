/*
 * Inventory grow modes; None is 0, and GrowFromMask is 1.
 */
namespace NORDEVEX.UI
{
    public enum InventoryGrowMode
    {
        None,
        GrowFromMask
    }
}
