using System;
using System.Text;

namespace NORDEVEX
{
    /// <summary>
    /// A weapon's damage for one rarity tier: the base damage and how much of the melee,
    /// projectile and magic power is added, plus an optional extra scaling on any character stat.
    /// </summary>
    [Serializable]
    public class TieredDamage
    {
        public ItemRarity tier;
        public float baseDamage;
        public float strengthScale;
        public float dexterityScale;
        public float magicScale;
        public PowerUpStatID additionalScaleID;
        public float additionalScale;

        /// <summary>
        /// True when an extra stat scaling is set (a stat and a non-zero factor).
        /// </summary>
        public bool HasAdditionalScale => additionalScaleID != PowerUpStatID.None && additionalScale != 0f;

        /// <summary>
        /// True when the damage grows with any stat at all.
        /// </summary>
        public bool HasScale => strengthScale > 0f || dexterityScale > 0f || magicScale > 0f || HasAdditionalScale;

        /// <summary>
        /// The damage as rich text: the base damage, then each main scaling as a percent with its
        /// power icon. E.g. base 20 with strengthScale 0.5 gives "20 + 50% &lt;sprite name=ICON_MeleePower&gt;".
        /// </summary>
        public string ToIcon()
        {
            var text = new StringBuilder(baseDamage.ToString("F0"));
            AppendScaleIcon(text, strengthScale, "ICON_MeleePower");
            AppendScaleIcon(text, dexterityScale, "ICON_ProjectilePower");
            AppendScaleIcon(text, magicScale, "ICON_MagicPower");
            return text.ToString();
        }

        private static void AppendScaleIcon(StringBuilder text, float scale, string icon)
        {
            if (scale > 0f)
            {
                text.Append(" + ").Append((scale * 100f).ToString("F0")).Append("% <sprite name=").Append(icon).Append('>');
            }
        }

        /// <summary>
        /// A full copy, so scalings can be added without touching the shared tier data.
        /// </summary>
        public TieredDamage Clone()
        {
            var copy = CloneMinimal();
            copy.additionalScaleID = additionalScaleID;
            copy.additionalScale = additionalScale;
            return copy;
        }

        /// <summary>
        /// A copy of the tier, base damage and the three main scalings, so they can be changed
        /// without touching the shared tier data. The extra scaling is left unset.
        /// </summary>
        public TieredDamage CloneMinimal()
        {
            return new TieredDamage
            {
                tier = tier,
                baseDamage = baseDamage,
                strengthScale = strengthScale,
                dexterityScale = dexterityScale,
                magicScale = magicScale
            };
        }
    }
}
