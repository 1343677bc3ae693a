namespace NORDEVEX
{
    /// <summary>
    /// Which weapon stat a tooltip line shows; picks the number format in the
    /// WeaponStatFormatManifest. None (0) means no special format. Dps, BaseDamage, BlockDmg,
    /// Life and Scale are other names used for DPS, Damage, ShieldBonus, LifeSteal and Range.
    /// </summary>
    public enum WeaponStatType
    {
        None = 0,
        Default,
        Damage,
        DPS,
        AttackSpeed,
        CritChance,
        CritModifier,
        Range,
        LifeSteal,
        ShieldBonus,
        Gold,
        GolemHP,
        SpecialDamage,
        MinDamage,
        MaxDamage,
        ElementalStrength,
        IntNumeric,

        Dps = DPS,
        BaseDamage = Damage,
        BlockDmg = ShieldBonus,
        Life = LifeSteal,
        Scale = Range
    }
}
