namespace NORDEVEX
{
    /// <summary>
    /// How a major piece shares its cell with decor: OnlyPlacePosition takes only the decor types
    /// it lists, OnlyPlaceDecor takes none.
    /// </summary>
    public enum PlaceOption
    {
        ApplyPlacePosition,
        OnlyPlacePosition,
        OnlyPlaceDecor,
    }
}
