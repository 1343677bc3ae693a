namespace NORDEVEX
{
    /// <summary>
    /// How an entity whose lifetime ran out leaves: at once, or shrinking to nothing first.
    /// </summary>
    public enum CleanType
    {
        Instant = 0,
        LerpScale = 1,
    }
}
