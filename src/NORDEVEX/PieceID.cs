namespace NORDEVEX
{
    /// <summary>
    /// The kind of a map piece. Corrupt marks an empty grid cell.
    /// ElevatorFloor and Wall1 name the elevator floor piece, which the generator records as
    /// Elevator, so they share its value.
    /// </summary>
    public enum PieceID
    {
        Corrupt,
        Floor,
        Wall,
        WallUp,
        WallDown,
        WallLeft,
        WallRight,
        DeepUp,
        DeepDown,
        DeepLeft,
        DeepRight,
        Door,
        Window,
        Decor,
        Elevator,
        Railing,
        RailingVerticalX,
        RailingVerticalY,
        ElevatorFloor = Elevator,
        Wall1 = Elevator,
    }
}
