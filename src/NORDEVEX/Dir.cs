namespace NORDEVEX
{
    /// <summary>
    /// Facing of an item on the grid, in clockwise rotation order: Down (0, unrotated), Left (90),
    /// Up (180), Right (270). Bot, UP and RIGHT are other names used for Down, Up and Right.
    /// </summary>
    public enum Dir
    {
        Down = 0,
        Left = 1,
        Up = 2,
        Right = 3,

        Bot = Down,
        UP = Up,
        RIGHT = Right
    }
}
