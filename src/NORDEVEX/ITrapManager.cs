namespace NORDEVEX
{
    /// <summary>
    /// Trap counts per level.
    /// </summary>
    public interface ITrapManager
    {
        int GetTrapCount(int level);
    }
}
