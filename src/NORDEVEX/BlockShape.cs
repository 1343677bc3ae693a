namespace NORDEVEX
{
    /// <summary>
    /// The footprint of a piece that enemies avoid.
    /// </summary>
    public enum BlockShape
    {
        Square,
        Circle,
    }
}
