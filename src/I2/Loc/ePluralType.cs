/*
 * Plural categories with explicit values 0 to 5, so integer casts map directly.
 */
namespace I2.Loc
{
    public enum ePluralType
    {
        Zero = 0,
        One = 1,
        Two = 2,
        Few = 3,
        Many = 4,
        Plural = 5
    }
}
