namespace NORDEVEX
{
    /// <summary>
    /// Easing of a ScaleUpDownComponent pulse.
    /// </summary>
    public enum ScalePattern
    {
        Linear = 0,
        EaseInOutBack = 1,
        EaseInOutQuint = 2,
    }
}
