/*
 * Byte-backed flags on separate bits, 1 and 2; no member is 0.
 */
using UnityEngine;

namespace I2.Loc
{
    public enum TranslationFlag : byte
    {
        Normal = 0x1,
        AutoTranslated = 0x2,
    }
}
