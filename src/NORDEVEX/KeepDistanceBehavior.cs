namespace NORDEVEX
{
    /// <summary>
    /// Whether an enemy holds itself at keepDistance from the hero; kept on the SeekTarget
    /// component.
    /// </summary>
    public enum KeepDistanceBehavior
    {
        None,
        KeepDistance
    }
}
