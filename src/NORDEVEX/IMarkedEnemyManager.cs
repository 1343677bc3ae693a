namespace NORDEVEX
{
    /// <summary>
    /// Switches the marking of enemies on and off.
    /// </summary>
    public interface IMarkedEnemyManager
    {
        bool CanMarkedEnemy { get; set; }
    }
}
