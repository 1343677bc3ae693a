namespace NORDEVEX
{
    /// <summary>
    /// Where physics props land: anywhere inside the room, or in a band along its walls.
    /// </summary>
    public enum PositionSpawnPattern
    {
        Random,
        Edge
    }
}
