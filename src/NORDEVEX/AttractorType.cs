namespace NORDEVEX
{
    /// <summary>
    /// What a pickup gives when it reaches the hero: Bonus adds gold, MetaCurrency adds the
    /// run's meta currency.
    /// </summary>
    public enum AttractorType
    {
        Bonus = 0,
        MetaCurrency = 1,
    }
}
