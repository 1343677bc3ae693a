namespace NORDEVEX
{
    /// <summary>
    /// Difficulty levels, lowest first; the value is the level (0 is the first difficulty, and a
    /// character's saved maxDifficulty is one past the highest it has beaten). None is another
    /// name of the first level, so stepping below it stays there.
    /// </summary>
    public enum DifficultyID
    {
        Normal = 0,
        GrandMaster = 5,

        None = Normal
    }
}
