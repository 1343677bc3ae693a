/*
 * Two translation kinds; Localization is 0, so it is the default.
 */
namespace NORDEVEX
{
    public enum TranslationType
    {
        Localization,
        Translation
    }
}
