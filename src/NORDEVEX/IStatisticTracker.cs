/*
 * Read-only run totals for gold, damage and kills sit beside Add methods, so callers report spawns
 * and kills here and never set the totals directly.
 */
namespace NORDEVEX
{
    /// <summary>
    /// The statistics of the current run.
    /// </summary>
    public interface IStatisticTracker
    {
        int GoldEarned { get; }
        float TotalDamageInARun { get; }
        int KillCount { get; }
        void AddEnemySpawn(EnemyID enemyID, int exp);
        void AddKillCount(int c, bool killWhileStationary);
        void AddEliteKillCount(int c);
        void AddSuccubusKillCount(int c);
    }
}
