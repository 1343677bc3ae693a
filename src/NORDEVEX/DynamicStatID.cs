namespace NORDEVEX
{
    /// <summary>
    /// The run quantity a dynamic power-up, perk or resolver scales with (item counts, kills,
    /// conversions from another stat...). None means no dynamic stat.
    /// </summary>
    public enum DynamicStatID
    {
        None = 0,
        WeaponCount,
        UniqueWeaponCount,
        EquipmentCount,
        ItemCount,
        ItemCountByCategory,
        GridOpenSlotCount,
        GridExpandedSlotCount,
        EmptyOpenSlotCount,
        WeaponCategoryCount,
        WeaponCountExceptSingle,
        WeaponCountWithSpecificRare,
        EquipmentCountWithSpecificRare,
        ItemCountWithSpecificRare,
        ItemRarityRestriction,
        StatConversion,
        ConvertPowerUp,
        Converter,
        FractionPowerUp,
        SecondaryPowerUpStat,
        ValuePowerUpStat,
        TradeStat1ForStat2,
        TotalKillCount,
        KillCount,
        Multikill,
        Score,
        HurtCount,
        TotalAmountHealingOverflowed,
        TotalAmountHealthLostOnLevel,
        GainStatPerRewardWaveCompleted,
        WeaponTagBonus,
        UpgradeRarityValue,
        UpgradeRaritySecondaryValue
    }
}
