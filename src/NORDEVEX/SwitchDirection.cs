/*
 * Switch directions, with None at 0, then Left and Right.
 */
namespace NORDEVEX
{
    public enum SwitchDirection
    {
        None,
        Left,
        Right
    }
}
