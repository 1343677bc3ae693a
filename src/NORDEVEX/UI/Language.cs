/*
 * Supported languages; None is 0, the value an unset field holds, and English follows at 1.
 */
namespace NORDEVEX.UI
{
    public enum Language
    {
        None,
        English,
        Japanese,
        Korean,
        Russian,
        SimplifiedChinese,
        TraditionalChinese,
        German,
        Vietnamese
    }
}
