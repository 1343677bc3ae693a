namespace NORDEVEX
{
    /// <summary>
    /// When a ready ability fires: at once (Instant) or when its target animation reaches the
    /// target frame (AnimationFrame).
    /// </summary>
    public enum UnitAbilityActivationType
    {
        Instant = 0,
        AnimationFrame = 1,
    }
}
