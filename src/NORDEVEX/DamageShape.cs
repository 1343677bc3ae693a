namespace NORDEVEX
{
    /// <summary>
    /// Area an enemy projectile damages: None hits on contact, AOE hits everything in its radius.
    /// </summary>
    public enum DamageShape
    {
        None,
        AOE
    }
}
