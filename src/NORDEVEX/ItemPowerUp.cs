using System;

namespace NORDEVEX
{
    /// <summary>
    /// A bonus to one stat of an item (weapon damage, range, crit chance...).
    /// </summary>
    [Serializable]
    public struct ItemPowerUp
    {
        public ItemStatID itemStatID;
        public float value;

        public override string ToString()
        {
            return itemStatID + " " + value;
        }

        /// <summary>
        /// The value as the item stat displays it: fractions as a percent (0.25 gives "25%"),
        /// times in seconds with one decimal, other stats as whole numbers.
        /// </summary>
        public static string FormatValue(ItemStatID itemStatID, float value)
        {
            switch (Powerup.GetDisplayMode(itemStatID))
            {
                case StatDisplayMode.Percentage:
                    return (value * 100f).ToString("F0") + "%";
                case StatDisplayMode.Seconds:
                    return value.ToString("F1") + "s";
                default:
                    return value.ToString("F0");
            }
        }
    }
}
