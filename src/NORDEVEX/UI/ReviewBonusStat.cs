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
        /// <summary>
        /// FormatLineStat's names judge the base value against the real one: BUFF when the base is
        /// the better of the two (damage fell, or a time in seconds grew), so the real value is a
        /// loss; DEBUFF when the real value is the better one.
        /// </summary>
        BUFF = Negative,
        DEBUFF = Positive
    }
}
