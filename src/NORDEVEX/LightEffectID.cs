/*
 * Declares the light effect ids; Default is currently the only value.
 */
namespace NORDEVEX
{
    public enum LightEffectID
    {
        Default,
    }
}
