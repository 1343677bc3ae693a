namespace NORDEVEX
{
    /// <summary>
    /// The hero's run modifiers on wave generation: extra enemy amount (0.2 is 20% more) and extra
    /// elites per level.
    /// </summary>
    public interface IWaveGenenerationModifier
    {
        float EnemyAmountModifier { get; }
        int EliteCountBonus { get; }
    }
}
