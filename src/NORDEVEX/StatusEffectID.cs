namespace NORDEVEX
{
    /// <summary>
    /// Status effects carried by units. Kill tables key them by their number, and the
    /// bullet-curse kill count is read under key 10, which is CurseDamageBase.
    /// </summary>
    public enum StatusEffectID
    {
        None = 0,
        Burn = 1,
        Poison = 2,
        Paralysis = 3,
        Wet = 4,
        StackUp = 5,
        StackDoubleUp = 6,
        BounceBomb = 7,
        Hemorrhagic = 8,
        MarkEnemy = 9,
        CurseDamageBase = 10,
        EliteStatus = 11,
    }
}
