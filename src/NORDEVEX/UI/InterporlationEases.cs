namespace NORDEVEX.UI
{
    /// <summary>
    /// Easing curves that InterpolationKit.Ease applies.
    /// </summary>
    public enum InterporlationEases
    {
        Linear = 0,
        InQuad = 1,
        OutQuad = 2,
        InOutQuad = 3,
        InCubic = 4,
        OutCubic = 5,
        InOutCubic = 6,
        InSine = 7,
        OutSine = 8,
        InOutSine = 9
    }
}
