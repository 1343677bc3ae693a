namespace NORDEVEX
{
    /// <summary>
    /// Switches the marking of enemies on and off and tells whether a marked enemy is alive.
    /// </summary>
    public interface IMarkedEnemyManager
    {
        bool CanMarkedEnemy { get; set; }
        bool MarkedEnemy { get; }
        string DebugEnemyMarked { get; }
    }
}
