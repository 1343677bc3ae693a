namespace NORDEVEX
{
    /// <summary>
    /// Identifies a playable character. Saves and the collector store it as a number; the unlock
    /// cheat covers the IDs below 39.
    /// </summary>
    public enum CharacterID
    {
        INVALID = -1,
        None = 0,
        Base = 1,
        Yurij = 2,
    }
}
