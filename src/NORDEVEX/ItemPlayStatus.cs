namespace NORDEVEX
{
    /// <summary>
    /// Play state of a mounted item: Deactivated (0) or Selected (its model glows).
    /// </summary>
    public enum ItemPlayStatus
    {
        Deactivated = 0,
        Selected
    }
}
