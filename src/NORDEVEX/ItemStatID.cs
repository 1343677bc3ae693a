namespace NORDEVEX
{
    /// <summary>
    /// A stat of one item (weapon damage, range, crit...), the key of item power-ups and of a
    /// weapon's keyed tiered values. None (0) is "no stat". Names that the code uses for the same
    /// stat in different places share its value (for example Distance and WeaponRange are Range),
    /// so a bonus written under one name is found under the other.
    /// </summary>
    public enum ItemStatID
    {
        None = 0,
        Damage,
        AttackSpeed,
        CritChance,
        CritModifier,
        Range,
        LifeSteal,
        SecondaryDamage,
        SecondaryDamagePercent,
        AreaOfEffect,
        ProjectileCount,
        ProjectileSpeed,
        PiercingShots,
        PierceDamageReduction,
        ReloadTime,
        AmmoCapacity,
        CooldownSpeed,
        CriticalFocus,
        LifeStealWithMoneyGain,
        IncreasedGold,
        IncreaseGolemHP,
        SpecialDamage1,
        ItemMnDamage,
        ItemMxDamage,
        ElementalStrength,
        WeaponDamageMultiplier,
        WeaponDamageBonus,
        WeaponAttackSpeedBonus,
        BurnChance,
        BounceChance,
        ProcCount,
        RequireGemSlot,
        ManaRegen,
        BaseValue,
        Buffduration,
        Buffinterval,
        BuffDurationPerInterval,

        CritProbability = CritChance,
        CriticalHitChance = CritChance,
        CriticalHitBonus = CritModifier,
        Distance = Range,
        WeaponRange = Range,
        Lifesteal = LifeSteal,
        LifeStealChanceOnHit = LifeSteal,
        IncreaseWeaponSpeed = AttackSpeed,
        SecondaryStats = SecondaryDamage,
        DestructionPower = Damage
    }
}
