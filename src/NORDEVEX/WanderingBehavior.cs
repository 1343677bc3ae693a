namespace NORDEVEX
{
    /// <summary>
    /// Whether an enemy wanders around instead of seeking the hero straight away; kept on the
    /// SeekTarget component.
    /// </summary>
    public enum WanderingBehavior
    {
        None,
        Wandering
    }
}
