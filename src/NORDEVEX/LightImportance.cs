namespace NORDEVEX
{
    /// <summary>
    /// How much a light matters to a room; each room data gives the chance to keep each level on.
    /// </summary>
    public enum LightImportance
    {
        High,
        Medium,
        Low,
    }
}
