namespace NORDEVEX
{
    /// <summary>
    /// How a pickup appears: Explode pops it out from its origin while it grows to its target
    /// scale; None shows it at once.
    /// </summary>
    public enum StreamAnimationType
    {
        None = 0,
        Explode = 1,
    }
}
