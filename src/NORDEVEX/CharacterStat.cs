using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A character's stats. The serialized fields are the stat values; a power-up stat that has a
    /// field of its own (matched by name, or through the few renamed ones below) is kept there,
    /// any other power-up stat in a side table. Runtime bonuses from the bonus provider are added
    /// when a stat is read by ID.
    /// </summary>
    [Serializable]
    public class CharacterStat
    {
        [Header("Health")]
        public float maxHealthBase = 10f;
        /// <summary>
        /// Max health gained on top of the base (the HealHP power-up).
        /// </summary>
        public float maxHealth;
        public float recovery;
        public float lifeSteal;
        public float healthGainPerFloor;
        public float vitalityGainPerFloor;
        public int revival;
        public int attackNullifyCount;

        [Header("Defense")]
        public float armor;
        public float dodgeChance;
        public float maxDodgeBonus;

        [Header("Offense")]
        public float damage;
        public float meleePower;
        public float projectilePower;
        public float magicPower;
        public float attackSpeed;
        public float critChance;
        public float critModifier;
        public float range;
        public float knockback;
        public float areaOfEffect;
        public float pierce;
        public float curse;

        [Header("Movement")]
        public float moveSpeed;

        [Header("Economy")]
        public int goldStart;
        public float goldPercentBonus;
        public float luck;
        public float expGain;
        public float itemPrice;
        public float consumableItemsPrice;
        public int freeRoll;
        public float preferredItemChanceBonus;
        public float barrelsBonus;
        public int weaponTierStartingBonus;

        [Header("Enemies")]
        public float enemySpeed;
        public float enemyAmount;
        public float eliteCount;

        /// <summary>
        /// Power-up stats without a field of their own.
        /// </summary>
        [NonSerialized] private Dictionary<PowerUpStatID, float> _otherStats = new Dictionary<PowerUpStatID, float>();

        [NonSerialized] private IBonusPowerUpRuntimeProvider _bonusProvider;

        /// <summary>
        /// Power-up stats whose field has another name.
        /// </summary>
        private static readonly Dictionary<PowerUpStatID, string> RenamedFields = new Dictionary<PowerUpStatID, string>
        {
            { PowerUpStatID.HealHP, nameof(maxHealth) },
            { PowerUpStatID.Dodge, nameof(dodgeChance) },
            { PowerUpStatID.Piece, nameof(pierce) },
        };

        private static List<FieldInfo> _statFields;
        private static Dictionary<PowerUpStatID, FieldInfo> _fieldsByStatID;

        /// <summary>
        /// The stat fields, in declaration order.
        /// </summary>
        private static List<FieldInfo> StatFields
        {
            get
            {
                if (_statFields == null)
                {
                    _statFields = new List<FieldInfo>();
                    foreach (var field in typeof(CharacterStat).GetFields(BindingFlags.Instance | BindingFlags.Public))
                    {
                        if (field.FieldType == typeof(float) || field.FieldType == typeof(int))
                        {
                            _statFields.Add(field);
                        }
                    }
                }

                return _statFields;
            }
        }

        private static Dictionary<PowerUpStatID, FieldInfo> FieldsByStatID
        {
            get
            {
                if (_fieldsByStatID == null)
                {
                    _fieldsByStatID = new Dictionary<PowerUpStatID, FieldInfo>();
                    foreach (PowerUpStatID statID in Enum.GetValues(typeof(PowerUpStatID)))
                    {
                        if (statID == PowerUpStatID.None || _fieldsByStatID.ContainsKey(statID))
                        {
                            continue;
                        }

                        var fieldName = RenamedFields.TryGetValue(statID, out var renamed) ? renamed : statID.ToString();
                        var field = StatFields.Find(x => string.Equals(x.Name, fieldName, StringComparison.OrdinalIgnoreCase));
                        if (field != null)
                        {
                            _fieldsByStatID.Add(statID, field);
                        }
                    }
                }

                return _fieldsByStatID;
            }
        }

        /// <summary>
        /// Move speed as a factor of the base speed: +20 move speed gives 1.2, never below 0.
        /// </summary>
        public float MoveSpeedMod => Mathf.Max(0f, 1f + GetStatByID(PowerUpStatID.MoveSpeed) / 100f);

        /// <summary>
        /// Gold gains as a factor: +10% gold gives 1.1, never below 0.
        /// </summary>
        public float ResourceGainMod => Mathf.Max(0f, 1f + GetStatByID(PowerUpStatID.goldPercentBonus) / 100f);

        public void SetBonusProvider(IBonusPowerUpRuntimeProvider bonusProvider)
        {
            _bonusProvider = bonusProvider;
        }

        /// <summary>
        /// A copy with the same values and bonus provider.
        /// </summary>
        public CharacterStat Clone()
        {
            var clone = (CharacterStat)MemberwiseClone();
            clone._otherStats = new Dictionary<PowerUpStatID, float>(OtherStats);
            return clone;
        }

        /// <summary>
        /// Takes every stat value of the source; this stat's bonus provider is kept.
        /// </summary>
        public void CopyStats(CharacterStat source)
        {
            foreach (var field in StatFields)
            {
                field.SetValue(this, field.GetValue(source));
            }

            OtherStats.Clear();
            foreach (var pair in source.OtherStats)
            {
                OtherStats.Add(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Adds the power-up's value to its stat, scaled by the stat mod; whole-number stats are
        /// rounded.
        /// </summary>
        public void AddPowerup(Powerup powerup, CharacterStatMod statMod)
        {
            if (powerup.powerupStatID == PowerUpStatID.None)
            {
                return;
            }

            var value = statMod != null ? statMod.Apply(powerup.powerupStatID, powerup.value) : powerup.value;
            SetStatBase(powerup.powerupStatID, GetStatBaseByID(powerup.powerupStatID) + value);
        }

        /// <summary>
        /// Replaces the stat's value, scaled by the stat mod like a gain.
        /// </summary>
        public void SetStatValue(PowerUpStatID powerUpStatID, float value, CharacterStatMod statMod)
        {
            if (powerUpStatID == PowerUpStatID.None)
            {
                return;
            }

            SetStatBase(powerUpStatID, statMod != null ? statMod.Apply(powerUpStatID, value) : value);
        }

        /// <summary>
        /// The stat's own value plus every runtime bonus for it.
        /// </summary>
        public float GetStatByID(PowerUpStatID powerUpStatID)
        {
            var value = GetStatBaseByID(powerUpStatID);
            if (_bonusProvider != null && powerUpStatID != PowerUpStatID.None)
            {
                value += _bonusProvider.GetBonusPowerUpRunTime(powerUpStatID, true);
            }

            return value;
        }

        /// <summary>
        /// The stat's own value, without runtime bonuses.
        /// </summary>
        public float GetStatBaseByID(PowerUpStatID powerUpStatID)
        {
            if (powerUpStatID == PowerUpStatID.None)
            {
                return 0f;
            }

            if (FieldsByStatID.TryGetValue(powerUpStatID, out var field))
            {
                return Convert.ToSingle(field.GetValue(this));
            }

            return OtherStats.TryGetValue(powerUpStatID, out var value) ? value : 0f;
        }

        /// <summary>
        /// The name of the field holding the power-up stat, or null when it has none.
        /// </summary>
        public string GetStatNameByID(PowerUpStatID powerUpStatID)
        {
            return FieldsByStatID.TryGetValue(powerUpStatID, out var field) ? field.Name : null;
        }

        /// <summary>
        /// The names of the stat fields.
        /// </summary>
        public List<string> GetListStat()
        {
            return StatFields.ConvertAll(x => x.Name);
        }

        /// <summary>
        /// Each stat field's name with its value (a float, or an int for whole-number stats).
        /// </summary>
        public static Dictionary<string, object> GetListStat(CharacterStat characterStat)
        {
            var result = new Dictionary<string, object>();
            foreach (var field in StatFields)
            {
                result.Add(field.Name, field.GetValue(characterStat));
            }

            return result;
        }

        private Dictionary<PowerUpStatID, float> OtherStats
        {
            get
            {
                if (_otherStats == null)
                {
                    _otherStats = new Dictionary<PowerUpStatID, float>();
                }

                return _otherStats;
            }
        }

        private void SetStatBase(PowerUpStatID powerUpStatID, float value)
        {
            if (FieldsByStatID.TryGetValue(powerUpStatID, out var field))
            {
                if (field.FieldType == typeof(int))
                {
                    field.SetValue(this, Mathf.RoundToInt(value));
                }
                else
                {
                    field.SetValue(this, value);
                }

                return;
            }

            OtherStats[powerUpStatID] = value;
        }
    }
}
