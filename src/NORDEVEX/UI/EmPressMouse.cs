namespace NORDEVEX.UI
{
    /// <summary>
    /// Mouse button index as the engine numbers it: LEFT 0, RIGHT 1.
    /// </summary>
    public enum EmPressMouse
    {
        LEFT = 0,
        RIGHT = 1
    }
}
