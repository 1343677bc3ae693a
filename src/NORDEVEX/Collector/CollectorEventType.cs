/*
 * Names the kinds of game events that the collector counts toward quest and achievement
 * conditions. A Condition asset picks one kind through its eventType, and a CollectorEvent carries
 * a kind together with the fields that kind fills in.
 */
namespace NORDEVEX.Collector
{
    /// <summary>
    /// What a collector event reports. Values are stored in the condition assets and index the
    /// collector's per-type lookup (which holds 1052 entries), so they stay small and fixed.
    /// </summary>
    public enum CollectorEventType
    {
        /// <summary>
        /// Every member has an explicit number, so renaming a member keeps saved assets pointing at
        /// the same kind, while renumbering one would quietly switch them to another; a new kind
        /// takes the next unused number.
        /// </summary>
        BuyItem = 0,
        COLLECT_GOLD = 1,
        COST_GOLD = 2,
        CharacterFloorClear = 3,
        ConsumablesConsumed = 4,
        DODGE = 5,
        DifferentWeapons = 6,
        EliteKillCount = 7,
        EveryDayBarrelBreak = 8,
        FinalBossDead = 9,
        FinalBossDrop = 10,
        FinalBossStatusEffectCombo = 11,
        GoldEarned = 12,
        HolyBibleKillCount = 13,
        InventoryLevelCap = 14,
        KillCount = 15,
        KillCountWhileStationary = 16,
        KillWithStatusEffectCountEachWeapon = 17,
        LEVEL = 18,
        MaterialChanged = 19,
        MeleeDamageInRun = 20,
        OwnItem = 21,
        OwnItemByItemId = 22,
        OwnWeaponWithTag = 23,
        OwnWeaponWithTagAndRarity = 24,
        PLAY_FAIL = 25,
        PierceChance = 26,
        PurchaseNoWeapons = 27,
        RUN_BLOCKING = 28,
        RUN_HALF_HP = 29,
        RUN_HEAL_HERO = 30,
        RUN_LIFESTEAL = 31,
        RUN_LOW_GOLD = 32,
        RUN_NO_DASH = 33,
        RUN_NO_DMG_FLOOR = 34,
        RUN_NO_DMG_STAGE = 35,
        RUN_NO_LEVELUP = 36,
        RUN_NO_MOVE = 37,
        RUN_RECOVER_LOST = 38,
        RUN_TAKING_DMG = 39,
        RangeDamageInRun = 40,
        SameWeapons = 41,
        SingleRangeWeaponKillCount = 42,
        StatusInflictCount = 43,
        SuccubusKilledCount = 44,
        TAG_COUNT = 45,
        WinDay = 46,
        /// <summary>
        /// This is the highest value, 47, so any per-type table needs more than 47 slots.
        /// </summary>
        WinRunWithCharacter = 47
    }
}
