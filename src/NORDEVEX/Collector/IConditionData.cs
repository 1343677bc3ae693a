namespace NORDEVEX.Collector
{
    /// <summary>
    /// Read-only view of a condition's runtime state.
    /// </summary>
    public interface IConditionData
    {
        bool Unlocked { get; }
        Condition Condition { get; }
        UnlockableScriptableObject UnlockItem { get; }
    }
}
