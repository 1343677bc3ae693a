using System;
using System.Collections.Generic;
using NORDEVEX.Collector;

namespace NORDEVEX
{
    /// <summary>
    /// A flat bonus to one character stat. A value type, so a copy can be scaled without touching
    /// the asset's list. The statics tell how a stat is displayed.
    /// </summary>
    [Serializable]
    public struct Powerup
    {
        public PowerUpStatID powerupStatID;
        public float value;

        public override string ToString()
        {
            return powerupStatID + " " + value;
        }

        /// <summary>
        /// Percentage for the stats that read as a percent (speeds, chances, scalings, bonuses),
        /// Integer for the flat ones.
        /// </summary>
        public static StatDisplayMode GetDisplayMode(PowerUpStatID powerUpStatID)
        {
            switch (powerUpStatID)
            {
                case PowerUpStatID.Attackspeed:
                case PowerUpStatID.MoveSpeed:
                case PowerUpStatID.Dodge:
                case PowerUpStatID.LifeSteal:
                case PowerUpStatID.Damage:
                case PowerUpStatID.BasicDamagePower:
                case PowerUpStatID.IncreaseBasicDamagePower:
                case PowerUpStatID.IncreaseDamagePowerBonus:
                case PowerUpStatID.StrengthScale:
                case PowerUpStatID.DexterityScale:
                case PowerUpStatID.MagicScale:
                case PowerUpStatID.PierceDamageReduction:
                case PowerUpStatID.HeroScaleBonus:
                case PowerUpStatID.EliteSpawnChance:
                case PowerUpStatID.goldPercentBonus:
                case PowerUpStatID.MoreMoneyFromEverything:
                    return StatDisplayMode.Percentage;
                default:
                    return StatDisplayMode.Integer;
            }
        }

        // Sets rather than switch labels, since some item stat names may share a value.
        private static readonly HashSet<ItemStatID> PercentItemStats = new HashSet<ItemStatID>
        {
            ItemStatID.CritChance, ItemStatID.CritModifier, ItemStatID.CritProbability, ItemStatID.CriticalHitChance,
            ItemStatID.CriticalHitBonus, ItemStatID.LifeSteal, ItemStatID.Lifesteal, ItemStatID.LifeStealChanceOnHit,
            ItemStatID.BurnChance, ItemStatID.BounceChance, ItemStatID.SecondaryDamagePercent,
            ItemStatID.WeaponAttackSpeedBonus, ItemStatID.IncreaseWeaponSpeed, ItemStatID.PierceDamageReduction,
            ItemStatID.IncreasedGold
        };

        private static readonly HashSet<ItemStatID> SecondsItemStats = new HashSet<ItemStatID>
        {
            ItemStatID.AttackSpeed, ItemStatID.ReloadTime, ItemStatID.Buffduration, ItemStatID.Buffinterval
        };

        /// <summary>
        /// Percentage for chances, multipliers and bonuses, Seconds for times, Integer otherwise.
        /// </summary>
        public static StatDisplayMode GetDisplayMode(ItemStatID itemStatID)
        {
            if (PercentItemStats.Contains(itemStatID))
            {
                return StatDisplayMode.Percentage;
            }
            if (SecondsItemStats.Contains(itemStatID))
            {
                return StatDisplayMode.Seconds;
            }
            return StatDisplayMode.Integer;
        }

        /// <summary>
        /// "%" for percent stats, else "". Base damage (isDamageBase on a damage stat) has none.
        /// </summary>
        public static string GetSuffix(PowerUpStatID powerUpStatID, bool isDamageBase = false)
        {
            if (isDamageBase && (powerUpStatID == PowerUpStatID.Damage || powerUpStatID == PowerUpStatID.FlatDamage))
            {
                return "";
            }
            return GetDisplayMode(powerUpStatID) == StatDisplayMode.Percentage ? "%" : "";
        }

        /// <summary>
        /// "%" for percent item stats, "s" for times, else "". Base damage has none.
        /// </summary>
        public static string GetSuffix(ItemStatID itemStatID, bool isDamageBase = false)
        {
            if (isDamageBase && (itemStatID == ItemStatID.Damage || itemStatID == ItemStatID.BaseValue))
            {
                return "";
            }
            switch (GetDisplayMode(itemStatID))
            {
                case StatDisplayMode.Percentage:
                    return "%";
                case StatDisplayMode.Seconds:
                    return "s";
                default:
                    return "";
            }
        }

        /// <summary>
        /// The suffix shown after a fixed (perk) bonus of the stat.
        /// </summary>
        public static string GetPowerUpStaticSuffix(PowerUpStatID powerUpStatID)
        {
            return GetSuffix(powerUpStatID, false);
        }

        /// <summary>
        /// True for the stats where a higher value is worse for the player, so a positive bonus
        /// takes the negative colour.
        /// </summary>
        public static bool IsUseReverseColor(PowerUpStatID powerUpStatID)
        {
            switch (powerUpStatID)
            {
                case PowerUpStatID.Curse:
                case PowerUpStatID.EnemyAmount:
                case PowerUpStatID.EliteCount:
                case PowerUpStatID.EliteSpawnChance:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The collector event that tracks the stat's value: the event type of the same name, when
        /// the collector has one.
        /// </summary>
        public static bool StatIDToCollectorEventType(PowerUpStatID powerUpStatID, out CollectorEventType collectorEventType)
        {
            collectorEventType = default(CollectorEventType);
            if (powerUpStatID == PowerUpStatID.None)
            {
                return false;
            }
            return Enum.TryParse(powerUpStatID.ToString(), false, out collectorEventType)
                   && Enum.IsDefined(typeof(CollectorEventType), collectorEventType);
        }
    }
}
