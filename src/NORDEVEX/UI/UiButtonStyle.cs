/*
 * Nine button styles, from Sell at 0, the default, to Search at 8.
 */
using FlexFramework.Excel;

namespace NORDEVEX.UI
{
    public enum UIButtonStyle
    {
        Sell,
        Buy,
        Cancel,
        Combine,
        MoveToTemporary,
        MoveBackToInventory,
        Use,
        Upgrade,
        Search
    }
}
