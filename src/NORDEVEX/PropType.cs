namespace NORDEVEX
{
    /// <summary>
    /// How a physics prop entry is spawned: skipped, as one prop, or as a pile whose children are
    /// spawned one by one.
    /// </summary>
    public enum PropType
    {
        None,
        Physics,
        Piles
    }
}
