namespace NORDEVEX
{
    /// <summary>
    /// Distance decor keeps its cell to itself: no other Random, Central or Interval decor joins it.
    /// </summary>
    public enum DecorPlaceOption
    {
        None,
        Distance,
    }
}
