namespace NORDEVEX
{
    /// <summary>
    /// What a wave's rate limit counts: every live enemy, or only live enemies of its type.
    /// </summary>
    public enum RateLimitType
    {
        BasedByAliveEnemies = 0,
        BasedByEnemyType = 1,
    }
}
