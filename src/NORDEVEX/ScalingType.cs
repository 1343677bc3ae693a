/*
 * Four scaling kinds, with None at 0 as the default.
 */
using FlexFramework.Excel;

namespace NORDEVEX
{
    public enum ScalingType
    {
        None,
        StrengthScale,
        MagicScale,
        DexterityScale
    }
}
