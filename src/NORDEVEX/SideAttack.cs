/*
 * Two attack sides; Left is 0, so it is the default.
 */
namespace NORDEVEX
{
    public enum SideAttack
    {
        Left,
        Right,
    }
}
