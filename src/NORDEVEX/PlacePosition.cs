namespace NORDEVEX
{
    /// <summary>
    /// Where a piece sits: on one of the four room edges (Up is x = 0, Down is x = width, Left is
    /// y = 0, Right is y = length), in the room, or on the floor's centre, corners or border.
    /// </summary>
    public enum PlacePosition
    {
        Center,
        Up,
        Down,
        Left,
        Right,
        CenterRoom,
        Corner,
        Border,
    }
}
