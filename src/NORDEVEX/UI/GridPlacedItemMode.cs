/*
 * Item display modes; TwoD is an alias of Canvas, and both are 0.
 */
namespace NORDEVEX.UI
{
    public enum GridPlacedItemMode
    {
        Canvas,
        ThreeD,
        TwoD = Canvas
    }
}
