namespace NORDEVEX
{
    /// <summary>
    /// Kinds of custom description values of a weapon.
    /// </summary>
    public enum CustomDesType
    {
        FireDamage = 0,
        IceDamage = 1
    }
}
