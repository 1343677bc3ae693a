/*
 * Four events tell listeners when the character loads or when its health, gold or stats change;
 * the other members are queries. Health, SetShieldVFX and TakeDamagedOnFloor also have setters, so
 * code that changes those values writes straight through this interface.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Read access to the hero's character, stats, health, gold and the values derived from them.
    /// </summary>
    public interface ICharacterStatProvider
    {
        event Action eventCharacterLoaded;
        event Action eventCharacterHealthUpdated;
        /// <summary>
        /// Gold updates carry an int and stat updates a CharacterStat. The load and health events
        /// carry nothing, so their listeners read the properties instead.
        /// </summary>
        event Action<int> eventCharacterGoldUpdated;
        event Action<CharacterStat> eventCharacterStatUpdated;

        CharacterData CharacterData { get; }
        CharacterDataManifest CharacterDataManifest { get; }
        CharacterStat CharacterStat { get; }
        Character Character { get; }

        Vector3 HeroPosition { get; }
        Transform HeroTransform { get; }
        GameObject InventoryGrid { get; }

        float Health { get; set; }
        float MaxHealth { get; }
        float Armor { get; }
        float MaxDodgeChance { get; }
        bool HaveShield { get; }
        bool SetShieldVFX { get; set; }
        int TakeDamagedOnFloor { get; set; }
        int DodgeCountPerFloor { get; }
        float DodgeTime { get; }

        int Gold { get; }
        int InventoryPointCount { get; }
        float BarrelBonus { get; }
        bool CanPayHpToBuyItem { get; }
        Vector2 GoldToHpRatio { get; }
        /// <summary>
        /// CheckConditionPayHpToBuyItem takes a float price, while GetNumberHpConvertFromPrice
        /// takes an int gold amount, so a caller holding the other type converts before calling.
        /// </summary>
        bool CheckConditionPayHpToBuyItem(float buyPrice);
        float GetNumberHpConvertFromPrice(int goldAmount);

        float EnemySpeedMod { get; }
        float MarkedEnemyHealthMod { get; }
        float MarkedEliteHealthMod { get; }
        float MarkedEnemySpeedMod { get; }
        int NumberGoldGivingOnHit { get; }
        int GoldGainOnHitAmount { get; }
        Vector2Int GoldGivingWhenKillNormalEnemyData { get; }
        Vector2Int GoldGivingWhenKillEliteEnemyData { get; }
        PoisonCloudData GetPoisonCloudData { get; }

        /// <summary>
        /// ResolveDynamic takes a stat value with its id, while ResolveDynamicArmor takes no
        /// arguments. GetBonusPowerUpRunTime has the same signature as the runtime bonus table's
        /// method.
        /// </summary>
        float ResolveDynamic(float statValue, PowerUpStatID statID);
        float ResolveDynamicArmor();
        float SolveDynamicStat(DynamicStatID dynamicStatID);
        float SolveDynamicPowerUp(DynamicStatID dynamicStatID, DynamicPowerup dynamicPowerUp);
        float GetBonusPowerUpRunTime(PowerUpStatID powerUpStatID, bool containPerk);
        int GetCurrentNumberKill(StatusEffectID statusEffectID);
        float FindMatchingShieldValueConvert(float value);
        TieredDamage GetTieredDamage(List<TieredDamage> values, ItemRarity rarity, float defaultValue);
    }
}
