using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A permanent upgrade bought with meta currency: its price and value at each level, the
    /// character stat it raises (if any), and how its row looks in the upgrade screen.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Passive/PassiveData")]
    public class PassiveData : ScriptableObject
    {
        /// <summary>
        /// Price and value of one upgrade level.
        /// </summary>
        [Serializable]
        public class PassiveLevel
        {
            public int price;
            public float value;
        }

        /// <summary>
        /// What a passive gives the character stat at some level.
        /// </summary>
        public struct EconomicPassive
        {
            public bool isPowerup;
            public Powerup powerup;
        }

        public PassiveID passiveID;
        public int maxLevel = 1;
        /// <summary>
        /// Level 1 is the first entry. Levels past the list use the last entry.
        /// </summary>
        public List<PassiveLevel> levels = new List<PassiveLevel>();
        /// <summary>
        /// The stat raised by the level's value; None for passives that work some other way.
        /// </summary>
        public PowerUpStatID powerupStatID = PowerUpStatID.None;

        /// <summary>
        /// Written after the value, for example "%".
        /// </summary>
        [Header("Display")]
        public string shortFormat;
        public Sprite icon;
        public Vector2 positionIcon;
        public Vector3 rotationIcon;
        /// <summary>
        /// 0 means unit scale.
        /// </summary>
        public float scaleIcon;

        /// <summary>
        /// The value at the level; 0 at level 0 or below. For display it is rounded to two decimals.
        /// </summary>
        public float GetValuePassive(int level, bool isDisplay = false)
        {
            var entry = GetLevel(level);
            if (entry == null)
            {
                return 0f;
            }

            return isDisplay ? Mathf.Round(entry.value * 100f) / 100f : entry.value;
        }

        /// <summary>
        /// The price of buying the level; 0 at level 0 or below.
        /// </summary>
        public int GetUpgradePrice(int level)
        {
            var entry = GetLevel(level);
            return entry == null ? 0 : entry.price;
        }

        /// <summary>
        /// What was paid for levels 1 to upgradeLevel, given back on a refund.
        /// </summary>
        public int GetPriceRefund(int upgradeLevel)
        {
            var total = 0;
            for (var level = 1; level <= Mathf.Min(upgradeLevel, maxLevel); level++)
            {
                total += GetUpgradePrice(level);
            }

            return total;
        }

        /// <summary>
        /// The stat bonus at the level, for passives that raise a character stat.
        /// </summary>
        public EconomicPassive GetEconomicPassive(int level)
        {
            if (powerupStatID == PowerUpStatID.None || level <= 0)
            {
                return new EconomicPassive { isPowerup = false };
            }

            return new EconomicPassive
            {
                isPowerup = true,
                powerup = new Powerup { powerupStatID = powerupStatID, value = GetValuePassive(level) }
            };
        }

        /// <summary>
        /// "+" before values that are gains, nothing before losses (they carry their own sign).
        /// </summary>
        public string GetStringPositive()
        {
            return GetValuePassive(maxLevel) >= 0f ? "+" : "";
        }

        /// <summary>
        /// The localization term of the passive's name.
        /// </summary>
        public string GetPassiveKeyName(PassiveID id)
        {
            return $"UI_Upgrade_Character_{id}_Name";
        }

        private PassiveLevel GetLevel(int level)
        {
            if (level <= 0 || levels == null || levels.Count == 0)
            {
                return null;
            }

            return levels[Mathf.Min(level, levels.Count) - 1];
        }
    }
}
