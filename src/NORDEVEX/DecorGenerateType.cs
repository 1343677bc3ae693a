namespace NORDEVEX
{
    /// <summary>
    /// How decor is spread: on every slot, on a random count of slots, at random points in the
    /// room, at the room centre, or on a stepped grid.
    /// </summary>
    public enum DecorGenerateType
    {
        Permanent,
        Random,
        RandomRoom,
        Central,
        Interval,
    }
}
