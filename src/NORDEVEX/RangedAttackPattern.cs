namespace NORDEVEX
{
    /// <summary>
    /// How a ranged weapon attacks: one volley, a volley whose shots leave one after another, or
    /// the weapon itself thrown at the target.
    /// </summary>
    public enum RangedAttackPattern
    {
        Shot,
        Thrown,
        ShotBurst
    }
}
