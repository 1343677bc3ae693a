namespace NORDEVEX.UI
{
    /// <summary>
    /// Sign of a bonus stat. None is 0.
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
