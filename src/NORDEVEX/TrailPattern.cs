namespace NORDEVEX
{
    /// <summary>
    /// Shape of the trail a weapon leaves: along the slash curve or in a straight line.
    /// </summary>
    public enum TrailPattern
    {
        Curve,
        Straight
    }
}
