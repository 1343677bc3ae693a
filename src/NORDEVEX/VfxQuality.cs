/*
 * Two VFX quality levels; Low is 0, so it is the default.
 */
namespace NORDEVEX
{
    public enum VfxQuality
    {
        Low,
        High
    }
}
