namespace NORDEVEX
{
    /// <summary>
    /// How a melee weapon attacks. The boss skills name some patterns by what the skill does
    /// (ToPlayerInArea, SetupThrust, Rest, GyrateWeapon, Penetrate); those names share the value of
    /// the sword move that carries them out, so FinalBossSwordWeapon.SetAttack runs that move.
    /// </summary>
    public enum AttackPattern
    {
        Slash,
        Thrust,
        BossThrustFollowDirection,
        BossThrustFollowDirection2Start,
        BossThrustFollowDirection2End,
        BossGyrate,
        BossChargeAtHero,

        ToPlayerInArea = Slash,
        SetupThrust = BossThrustFollowDirection2Start,
        Rest = BossThrustFollowDirection2End,
        GyrateWeapon = BossGyrate,
        Penetrate = BossChargeAtHero
    }
}
