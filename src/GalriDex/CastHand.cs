/*
 * Enum naming the casting hand; RightHand is 0, so it is the default.
 */
namespace GalriDex
{
    public enum CastHand
    {
        RightHand,
        LeftHand
    }
}
