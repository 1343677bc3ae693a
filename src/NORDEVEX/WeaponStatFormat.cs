using System;

namespace NORDEVEX
{
    /// <summary>
    /// The number format of one weapon stat in tooltips (a .NET format string such as "F1" or
    /// "0.##"; empty shows the number as is).
    /// </summary>
    [Serializable]
    public class WeaponStatFormat
    {
        public WeaponStatType type;
        public string typeFormat;

        public WeaponStatFormat(WeaponStatType type, string typeFormat)
        {
            this.type = type;
            this.typeFormat = typeFormat;
        }

        public string GetStringValueWeaponStat(float value)
        {
            return string.IsNullOrEmpty(typeFormat) ? value.ToString() : value.ToString(typeFormat);
        }
    }
}
