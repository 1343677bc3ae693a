namespace NORDEVEX
{
    /// <summary>
    /// Camera shake strength for a single hit feedback.
    /// </summary>
    public enum ShakeType
    {
        Light,
        Heavy,
    }
}
