namespace NORDEVEX
{
    /// <summary>
    /// What must hold, besides the cooldown, for an ability to become ready. The radius is the
    /// ability's withinRadius, measured to the hero.
    /// </summary>
    public enum UnitAbilityActivationCondition
    {
        Always = 0,
        HeroWithinRadius = 1,
        HeroOutsideRadius = 2,
    }
}
