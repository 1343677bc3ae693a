/*
 * Bit values 1, 2 and 4 that can be combined; no member is 0.
 */
namespace I2.Loc
{
    public enum eLanguageDataFlags
    {
        DISABLED = 0x0001,
        KEEP_LOADED = 0x0002,
        NOT_LOADED = 0x0004
    }
}
