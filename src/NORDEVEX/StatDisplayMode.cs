namespace NORDEVEX
{
    /// <summary>
    /// How a stat value is shown. Integer (0) is a plain number and Percentage a fraction shown
    /// times 100 with "%". The other names the code uses for a plain number (raw, Flat, Base,
    /// Distance, Meters) or for a percent (Percent, percent, PercentClean, PositivePercentage,
    /// PercentAdditive, StatIncreaseScaled) share those values, since the tooltip only formats the
    /// base modes.
    /// </summary>
    public enum StatDisplayMode
    {
        Integer = 0,
        Percentage,
        PercentageMultiply,
        IndividualCostPercentageMultiply,
        Seconds,
        Invert,
        AngularVelocity,
        OnlyText,
        int_percent,
        StatIncreaseRaw,

        raw = Integer,
        Flat = Integer,
        Base = Integer,
        Distance = Integer,
        Meters = Integer,
        Percent = Percentage,
        percent = Percentage,
        PercentClean = Percentage,
        PositivePercentage = Percentage,
        PercentAdditive = Percentage,
        StatIncreaseScaled = Percentage
    }
}
