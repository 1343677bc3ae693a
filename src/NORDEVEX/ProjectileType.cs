/*
 * Two projectile kinds; DefaultProjectile is 0, so it is the default.
 */
namespace NORDEVEX
{
    [System.Serializable]
    public enum ProjectileType
    {
        DefaultProjectile,
        HomingProjectile,
    }
}
