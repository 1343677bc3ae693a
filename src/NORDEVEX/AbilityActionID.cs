namespace NORDEVEX
{
    /// <summary>
    /// Action an ability of type Action runs on its own unit. Charge rushes the unit forward
    /// (ChargeComponent, Breakthrough).
    /// </summary>
    public enum AbilityActionID
    {
        None = 0,
        Charge = 1,
    }
}
