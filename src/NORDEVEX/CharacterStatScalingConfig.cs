/*
 * Holds the tuning constants for stat scaling and turns a few of them into lookups. When the asset
 * is enabled, the shield-at-start-floor entries are sorted by magicPowerRangeMin and turned into
 * consecutive ranges. The last range is open up to Int32.MaxValue. Disabling the asset clears the
 * ranges, so enabling it again rebuilds them without duplicates. Armor and attack speed values are
 * looked up by index in their stream arrays, and indexes past the end use the last entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityAtoms.BaseAtoms;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/CharacterStatScalingConfig")]
    public class CharacterStatScalingConfig : ScriptableObject
    {
        public VectorStream armorValueMapping;
        public VectorStream attackSpeedValueMapping;

        public GoldGivingOnHit goldGivingOnHitConfig;
        public MarkedEnemyConfig markedEnemyConfig;
        public float heroScaleBiggerLimit;
        public GoldGivingOnHit goldGivingWhenKillNormalEnemyConfig;
        public GoldGivingOnHit goldGivingWhenKillEliteEnemyConfig;

        [Tooltip("Ratio: x * gold = y * hp")] 
        public Vector2 goldToHpRatio;
        
        public Vector2  priceToHpRatio;
        
        public float limitHealthWhenPayHpToBuyItem;

        public CurseStatusData curseStatusData;
        public LampStatusData lampStatusData;
        
        public PoisonCloudData poisonCloudData;

        public GrantShieldAtStartFloorConfig shieldStartFloorData;
        
        /// <summary>
        /// Built in OnEnable from shieldStartFloorData and used by FindMatchingShieldValueConvert.
        /// </summary>
        List<ShieldValueConvertSelector> _shieldStartFloorConvertData = new();

        #region Stats

        public float damageIncrease = 0.01f;
        public float strengthIncrease = 1f;
        public float dexterityIncrease = 1f;
        public float magicIncrease = 1f;
        public float attackSpeedIncrease = 0.01f;
        public float minAttackSpeed = 0.1f;
        public float minAttackSpeedForHyperFastWeapon = 0.05f;
        public float hyperFastWeaponSpeedThreshold = 0.2f;
        public float regenIncrease = 1f;
        public float rangeIncrease = 1f;
        public float knockbackIncrease = 1f;
        public float critChanceIncrease = 0.01f;
        public float critModifierIncrease = 0.01f;
        public float areaOfEffectIncrease = 0.01f;
        public float lifeStealChanceIncrease = 0.01f;
        public float dodgeChanceIncrease = 0.01f;
        public float maxDodgeChance = 0.8f;
        public float maxDodgeChanceFinal = 0.96f;
        public float enemySpeedModifier = 0.01f;
        public float enemyAmountModifier = 0.01f;
        public float experienceGainIncrease = 0.01f;
        public float pierceDamageReduce = -50f;
        [Range(0, 100)] public int barrelIncrease = 1;
        
        #endregion

        void OnEnable()
        {
            var orderedConvert = shieldStartFloorData.convertData
                .OrderBy(x => x.magicPowerRangeMin).ToList();
            // With fewer than two entries the error is logged, but the ranges are still built from
            // whatever entries exist.
            if (orderedConvert.Count < 2)
            {
                Debug.LogError("Shield at start floor not configured");
            }

            for (int i = 0; i < orderedConvert.Count; i++)
            {
                // The highest entry covers every magic power from its minimum up to
                // Int32.MaxValue.
                if (i == orderedConvert.Count - 1)
                {
                    _shieldStartFloorConvertData.Add(new ShieldValueConvertSelector
                    {
                        min = orderedConvert[i].magicPowerRangeMin,
                        max = Int32.MaxValue,
                        shieldValue = orderedConvert[i].shieldValue,
                    });
                }
                else
                {
                    // Each range ends 0.1 below the next minimum. For example, minimums 0, 10 and
                    // 25 give the ranges [0, 9.9], [10, 24.9] and [25, Int32.MaxValue].
                    _shieldStartFloorConvertData.Add(new ShieldValueConvertSelector
                    {
                        min = orderedConvert[i].magicPowerRangeMin,
                        max = orderedConvert[i+1].magicPowerRangeMin - 0.1f,
                        shieldValue = orderedConvert[i].shieldValue,
                    });
                }
            }
        }

        void OnDisable()
        {
            _shieldStartFloorConvertData.Clear();
        }

        /// <summary>
        /// Returns the matching range's shieldValue multiplied by the magic power. With shieldValue
        /// 0.5 and magic power 12 in [10, 24.9], the result is 6. A value that falls in no range
        /// returns 0.
        /// </summary>
        public float FindMatchingShieldValueConvert(float magicPowerValue)
        {
            for (int i = 0; i < _shieldStartFloorConvertData.Count; i++)
            {
                if (magicPowerValue >= _shieldStartFloorConvertData[i].min && magicPowerValue <= _shieldStartFloorConvertData[i].max)
                {
                    return _shieldStartFloorConvertData[i].shieldValue * magicPowerValue;
                }
            }

            return 0f;
        }

        /// <summary>
        /// A negative armor value is looked up by its absolute value and negated. With a five-entry
        /// stream, armor 7 gives the last entry and armor -2 gives -stream[2].
        /// </summary>
        public float GetArmorValueMapping(int armor)
        {
            if (armor < 0)
            {
                return -1
                       * (Mathf.Abs(armor) < armorValueMapping.stream.Length
                           ? armorValueMapping.stream[Mathf.Abs(armor)]
                           : armorValueMapping.stream.Last());
            }

            return armor < armorValueMapping.stream.Length
                ? armorValueMapping.stream[armor]
                : armorValueMapping.stream.Last();
        }

        /// <summary>
        /// Works the same way as the armor lookup. A negative attack speed returns the negated
        /// entry at its absolute value, and indexes past the end use the last entry.
        /// </summary>
        public float GetAttackSpeedMapping(int atkSpeed)
        {
            if (atkSpeed < 0)
            {
                return -1
                       * (Mathf.Abs(atkSpeed) < attackSpeedValueMapping.stream.Length
                           ? attackSpeedValueMapping.stream[Mathf.Abs(atkSpeed)]
                           : attackSpeedValueMapping.stream.Last());
            }

            return atkSpeed < attackSpeedValueMapping.stream.Length
                ? attackSpeedValueMapping.stream[atkSpeed]
                : attackSpeedValueMapping.stream.Last();
        }
    }
}
