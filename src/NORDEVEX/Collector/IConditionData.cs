namespace NORDEVEX.Collector
{
    /// <summary>
    /// Read-only view of a condition's runtime state.
    /// </summary>
    public interface IConditionData
    {
        Condition Condition { get; }
        UnlockableScriptableObject UnlockItem { get; }
    }
}
