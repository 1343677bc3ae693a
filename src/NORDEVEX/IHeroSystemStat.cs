namespace NORDEVEX
{
    /// <summary>
    /// Hero values read by the enemy and boss systems.
    /// </summary>
    public interface IHeroSystemStat
    {
        bool IsHeroDead { get; }
        float DamageReduction { get; }
    }
}
