namespace NORDEVEX
{
    /// <summary>
    /// The cursor images. No state has the value 0, so the first change from a fresh cursor setter
    /// always applies its image. The other names are aliases: the pointer over nothing is the
    /// default arrow; over an item or a shop item it is the hand.
    /// </summary>
    public enum CursorState
    {
        Default = 1,
        Hand = 2,
        HandGrab = 3,

        Normal = Default,
        Pointer = Default,
        PointerItem = Hand,
        Shop = Hand
    }
}
