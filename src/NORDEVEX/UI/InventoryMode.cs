namespace NORDEVEX.UI
{
    /// <summary>
    /// Display modes of a placed item as the tooltip code names them: Grid is the flat (canvas)
    /// grid, the same value as GridPlacedItemMode.TwoD.
    /// </summary>
    public static class InventoryMode
    {
        public const GridPlacedItemMode Grid = GridPlacedItemMode.TwoD;
    }
}
