/*
 * Enum with a single member, Single, at value 0.
 */
namespace NORDEVEX.Collector
{
    public enum AchievementRank
    {
        Single,
    }
}
