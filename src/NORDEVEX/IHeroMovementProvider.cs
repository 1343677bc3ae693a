namespace NORDEVEX
{
    /// <summary>
    /// The hero's movement state, and the lock that keeps it from acting.
    /// </summary>
    public interface IHeroMovementProvider
    {
        bool IsStationary { get; }
        float AccelerationTimer { get; }
        bool IsActionLocked { get; set; }
    }
}
