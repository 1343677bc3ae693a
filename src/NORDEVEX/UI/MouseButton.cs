namespace NORDEVEX.UI
{
    /// <summary>
    /// Mouse button index as the engine numbers it: Left 0, Right 1.
    /// </summary>
    public enum MouseButton
    {
        Left = 0,
        Right = 1
    }
}
