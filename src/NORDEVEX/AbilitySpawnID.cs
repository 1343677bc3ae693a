namespace NORDEVEX
{
    /// <summary>
    /// Which entity an ability spawns. The casting system spawns a projectile for Projectile and
    /// ProjectileHoming (the homing one turns toward the hero) and a short melee strike in front of
    /// the unit for the Attack IDs. None spawns nothing.
    /// </summary>
    public enum AbilitySpawnID
    {
        None = 0,
        Projectile = 1,
        ProjectileHoming = 2,
        AttackLeft = 3,
        AttackRight = 4,
    }
}
