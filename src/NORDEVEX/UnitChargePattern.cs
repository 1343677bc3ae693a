namespace NORDEVEX
{
    /// <summary>
    /// How a charge moves the unit: Breakthrough rushes along chargeDirection; Rotate turns the
    /// unit in place by parameters.x degrees, spawning the ability's entity at intervals.
    /// </summary>
    public enum UnitChargePattern
    {
        Breakthrough = 0,
        Rotate = 1,
    }
}
