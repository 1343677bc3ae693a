namespace NORDEVEX
{
    /// <summary>
    /// Whether decor goes on the wall edges or the floor middle; None skips the entry.
    /// </summary>
    public enum DecorPlacePosition
    {
        None,
        Edge,
        Middle,
    }
}
