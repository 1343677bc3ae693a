namespace NORDEVEX.UI
{
    /// <summary>
    /// Sign of a bonus stat, as it reads for the player: Positive is a gain (shown in the bonus
    /// colour), Negative a loss. None is 0.
    /// </summary>
    public enum ReviewBonusStat
    {
        None,
        Positive,
        Negative,
        BUFF = Positive,
        DEBUFF = Negative
    }
}
