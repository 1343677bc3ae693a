using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    /// <summary>
    /// One trait of a character: what it does is picked by perkType, and the other fields are the
    /// parameters that type reads.
    /// </summary>
    [Serializable]
    public class CharacterPerk
    {
        /// <summary>
        /// The stat logic reads the upper-case names and the character panel the mixed-case ones.
        /// Where both spellings name the same trait they are one value, so a perk set under either
        /// name is both applied and shown.
        /// </summary>
        public enum PerkType
        {
            GIVE_POWERUPS = 0,
            GIVE_POWERUPS_EVERY_FLOOR = 1,
            GIVE_POWERUPS_WITH_DYNAMIC_STAT = 2,
            GIVE_POWERUPS_WITH_INVULNERABLE = 3,
            DECREASE_POWERUPS_AMOUNT = 4,
            DECREASE_OVERHEAL_EVERY_FLOOR = 5,
            DYNAMIC_POWERUP_CONVERT_BY_STAT = 6,
            ADD_DYNAMIC_WITH_STATID = 7,
            REMOVE_STAT_BEHAVIOR = 8,
            ALL_WEAPON_USES_ATTACK_SPEED_OF_THE_SLOWEST_WEAPON = 9,
            CONVERT_GOLD_TO_HP_ON_EXPANSION = 10,
            GAIN_HP_WHEN_PAY_GOLD_BUY_ITEM = 11,
            INTERVAL_INVENTORY_POINT_INCREASE = 12,
            SHIELD_UNIT = 13,
            STARTING_SHORTCUT_WEAPON = 14,
            WEAPON_KILL_COUNT_GIVING_XP = 15,

            PowerUp = GIVE_POWERUPS,
            PowerUpDynamic = GIVE_POWERUPS_WITH_DYNAMIC_STAT,
            OverhealBehavior = DECREASE_OVERHEAL_EVERY_FLOOR,
            ConvertStatToStat = DYNAMIC_POWERUP_CONVERT_BY_STAT,
            ForbidStat = REMOVE_STAT_BEHAVIOR,
            AllWeaponUseAttackSpeedOfTheSlowestWeapon = ALL_WEAPON_USES_ATTACK_SPEED_OF_THE_SLOWEST_WEAPON,
            FractionGoldToHp = CONVERT_GOLD_TO_HP_ON_EXPANSION,
            PayHpToBuyItem = GAIN_HP_WHEN_PAY_GOLD_BUY_ITEM,
            MultiModifeicationEffectiveness = DECREASE_POWERUPS_AMOUNT,

            PowerUpAttachToSkill = 100,
            PowerUpDynamicAttachToSkill = 101,
            WeaponPowerUp = 102,
            BanWeapon = 103,
            AddInspectModifier = 105,
            DynamicResolver = 106,
            PowerUpOnLoadout = 107,
            AddMoreMaxPowerUp = 108,
            CompleteWaveInstantlyChance = 109,
            ExtraStartingItem = 110,
            AOEFromShield = 111,
            WeaponCategoryGainBonusPowerUpPerKill = 112,
            AccumulatedGoldConverter = 113,
            CatagorizeWeaponKillCount = 114,
            OgreForm = 115,
            StatIncrease = 116,
            DynamicMappingStatPerk = 117,
            DynamicMappingStatPostPowerUpPerk = 118,
            ConvertValueBonusPowerUp = 119,
            RemovePowerUp = 120,
        }

        public PerkType perkType;

        public PowerUpStatID powerupStatID;
        public float value;

        public DynamicStatID dynamicStatID;
        /// <summary>
        /// For a stat conversion, read the secondary stat's base value instead of its current one.
        /// </summary>
        public bool useStatBase;
        public PowerUpStatID secondaryStatID;
        public float secondaryValue;

        public DynamicPowerUpResolver resolver;

        public ItemTag weaponCategory;
        public bool notContainWeaponCategory;
        public List<ItemTag> categories = new List<ItemTag>();
        /// <summary>
        /// For BanWeapon: true when categories lists the only weapon kinds allowed.
        /// </summary>
        public bool exceptCategories;
        public ItemTag forbidWeaponCategory;

        public ItemStatID weaponStatID;
        public ItemID itemID;
        public ItemRarity rarityValue;
    }
}
