namespace NORDEVEX
{
    /// <summary>
    /// A decor kind; a major piece lists the kinds it accepts on its cell.
    /// </summary>
    public enum DecorPlaceOptionType
    {
        None,
        Wall,
        Floor,
    }
}
