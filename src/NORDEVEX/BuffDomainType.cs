namespace NORDEVEX
{
    /// <summary>
    /// The kind of area an enemy spreads around itself to buff the enemies inside it.
    /// </summary>
    public enum BuffDomainType
    {
        None = 0,
        HealthLink = 1,
    }
}
