/*
 * Six map theme IDs; Default is 0, the value an unset field holds.
 */
namespace NORDEVEX
{
    public enum MapThemeID
    {
        Default,
        Type_A,
        Type_B,
        Type_C,
        Type_D,
        Type_E,
    }
}
