/*
 * Internal enum of description keys, visible only within its assembly. Names are grouped by prefix
 * and numbered implicitly from 0, so member order fixes each value.
 */
namespace NORDEVEX
{
    internal enum TypeKeyDescription
    {
        /// <summary>
        /// RULE_ItemPowerUp is 0, the value an unset field of this type holds.
        /// </summary>
        RULE_ItemPowerUp,
        RULE_PowerUp,
        STAT_DamageBonusPerKill,
        STAT_AttackSpeedBonusPerKill,
        ITEM_KillCountEnemy,
        ITEM_KillCountAttackSpeed,
        POWERUP_Piece,
        SECONDARY_AttackSpeed,
        SECONDARY_ProcChance,
        SECONDARY_BounceChance,
        SECONDARY_BonusAttackSpeed,
        SECONDARY_BonusDamage,
        SECONDARY_ProcDuration,
        SECONDARY_ProcAmount,
        SECONDARY_SecondaryDamage,
        ICON_MagicPower,
        ICON_MeleePower,
        ICON_ProjectilePower,
        DYNAMIC_POWERUP,
        ELITE_Count,
        POWERUPS_ContextItem,
        CUSTOMDES_FireDamage_Percent,
        CUSTOMDES_IceDamage_Percent,
        CUSTOMDES_FireDamage_Duration,
        CUSTOMDES_FireDamage,
    }
}
