namespace NORDEVEX
{
    /// <summary>
    /// A character class grouping several aspects (characters). NONE and None are the same value.
    /// </summary>
    public enum CharacterArchetypeID
    {
        NONE = 0,
        None = NONE,
    }
}
