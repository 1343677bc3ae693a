namespace NORDEVEX
{
    /// <summary>
    /// The source of a runtime stat bonus. Sources are compared with Equals, so two sources with
    /// the same data are the same source and share one entry per stat.
    /// </summary>
    public abstract class BonusPowerUpRuntimeType
    {
    }
}
