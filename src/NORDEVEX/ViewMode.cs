namespace NORDEVEX
{
    /// <summary>
    /// Camera views; Normal and Follow are other names of Default (the camera following the hero).
    /// </summary>
    public enum ViewMode
    {
        Default = 0,
        Inventory = 1,
        Armory = 2,

        Normal = Default,
        Follow = Default
    }
}
