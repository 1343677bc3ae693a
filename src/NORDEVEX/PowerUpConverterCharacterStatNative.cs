/*
 * Power-up resolver that scales its value by the character's current amount of another stat, plus
 * the rich-text tooltip for it. With a dynamic stat ID set, the result comes from the stat
 * provider's dynamic solver. Otherwise the secondary stat's resolved value is divided by
 * secondaryValue and multiplied by value, and only when that stat has the sign isPositive asks
 * for. GetDescription fills the "{0}" and "{1}" placeholders of a localized template with colored
 * value strings.
 */
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/PowerUpConverterCharacterStatNative")]
    public class PowerUpConverterCharacterStatNative : DynamicPowerUpResolver
    {
        public DynamicStatID dynamicStatID;
        public PowerUpStatID secondaryStatID;
        public float secondaryValue;
        public bool isPositive;

        public override bool ModifyCharacterStat => true;
        public bool IsUsingDynamicStatID => dynamicStatID != DynamicStatID.None;


        public override float ResolveCharacterStat(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider,
            InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            // A zero secondaryValue returns early, which also keeps the division at the end from
            // dividing by zero.
            if (secondaryValue == 0)
            {
                return 0;
            }

            if (IsUsingDynamicStatID)
            {
                var s = new DynamicPowerup();
                s.secondaryStatID = secondaryStatID;
                s.secondaryValue = secondaryValue;
                
                // Passes secondaryStatID and secondaryValue to the provider's dynamic solver and
                // scales its result by value; the sign checks below do not apply on this path.
                return statProvider.SolveDynamicPowerUp(dynamicStatID, s) * value;
            }

            var characterStat = statProvider.CharacterStat;
            // When isPositive is false the resolved stat must be strictly negative, and when true
            // strictly positive; a stat of zero always yields 0.
            if (!isPositive)
            {
                if (statProvider.ResolveDynamic(characterStat.GetStatByID(secondaryStatID), this.secondaryStatID) >= 0)
                {
                    return 0;
                }
            }

            if (isPositive)
            {
                if (statProvider.ResolveDynamic(characterStat.GetStatByID(secondaryStatID), this.secondaryStatID) <= 0)
                {
                    return 0;
                }
            }

            float d = this.secondaryValue;

            // d ends up positive when isPositive and negative otherwise, matching the stat's sign
            // enforced above, so stat / d is positive.
            if (secondaryValue > 0 && !isPositive || secondaryValue < 0 && isPositive)
            {
                d = -1f * d;
                
            }


            // Example: isPositive false, resolved stat -30, secondaryValue 10, value 2 gives d =
            // -10 and -30 / -10 * 2 = 6.
            return statProvider.ResolveDynamic(characterStat.GetStatByID(secondaryStatID), this.secondaryStatID) / d *
                   value;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            // Maps a stat's display mode to "%" for percent and int_percent, and to an empty
            // suffix otherwise.
            string GetSuffix(PowerUpStatID powerUpStatID)
            {
                var dm = Powerup.GetDisplayMode(powerUpStatID);
                string suffix;
                switch (dm)
                {
                    case StatDisplayMode.raw:
                        suffix = "";
                        break;
                    case StatDisplayMode.percent:
                        suffix = "%";
                        break;
                    case StatDisplayMode.int_percent:
                        suffix = "%";
                        break;
                    default:
                        suffix = "";
                        break;
                }

                return suffix;
            }

            // Colors come from the tooltip style manifest under Resources; without it the
            // description is empty.
            var styleManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (styleManifest == null)
            {
                return "";
            }

            var cc0 = TranslationUtil.GetTermTranslationSafe("PowerUp_Converter");

            var suffixRoundTrip = I2TermsUtility.GetPowerup(powerupStatID.ToString());
            var secondaryStatModefier = Powerup.GetDisplayMode(powerupStatID);

            // A value between 0 and 1 is shown as a bonus of 1 per value1 / value source points, rounded.
            // For example, value 0.5 with secondaryValue 10 reads "+1 per 20".
            var inPercent = this.value > 0 && this.value < 1;

            var itemname = TranslationUtil.GetTermTranslationSafe(suffixRoundTrip);

            // A positive value uses the bonus color, zero or negative the negative-value color.
            var color0 = (this.value > 0 ? styleManifest.colorTextStatBonus : styleManifest.colorPanelTextStatValueNegative);
            var value0 = this.value;
            var value1 = this.secondaryValue;

            // Flips value1's sign by the same rule as d in ResolveCharacterStat, so the shown
            // divisor matches the one used; the dynamic-stat text keeps the raw secondaryValue.
            if (secondaryValue > 0 && !isPositive || secondaryValue < 0 && isPositive)
            {
                if (!IsUsingDynamicStatID)
                {
                    value1 = -1f * value1;
                }
                
            }
            
            if (inPercent)
            {
                value0 = 1;
            }

            // ss0 reads like "+2%" in the chosen color; "+" is added only for positive values
            // since negatives already print a minus.
            var ss0 = string.Format("<color=#{0}>{1}{2}{3}</color>",
                RGUtility.ColorToHex(color0), this.value > 0 ? "+" : "", value0, GetSuffix(powerupStatID));
            cc0 = cc0.Replace("{0}", ss0 + " " + itemname);

            var sname = TranslationUtil.GetTermTranslationSafe(
                I2TermsUtility.GetPowerup(secondaryStatID.ToString()));

            var ss1 = string.Format("<color=#{0}>{1}{2}</color>",
                RGUtility.ColorToHex(styleManifest.colorTextStatValue), inPercent ? Mathf.RoundToInt(value1 / this.value) : value1, GetSuffix(secondaryStatID));
            cc0 = cc0.Replace("{1}", ss1 + " " + sname);

            // For a dynamic stat the text built above is replaced by a per-stat template named
            // PowerUp_Converter_DynamicStat_ plus the enum name, and {1} gets the bare divisor
            // with no stat name or suffix.
            if (IsUsingDynamicStatID)
            {
                cc0 = TranslationUtil.GetTermTranslationSafe("PowerUp_Converter_DynamicStat_" + dynamicStatID.ToString());
                cc0 = cc0.Replace("{0}",ss0 + " " + itemname);

                var ss2 = string.Format("<color=#{0}>{1}</color>",
                    RGUtility.ColorToHex(styleManifest.colorTextStatValue),
                    inPercent ? Mathf.RoundToInt(value1 / this.value) : value1);

                cc0 = cc0.Replace("{1}", ss2);
            }

            isTranslate = true;
            return cc0;
        }

        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider,
            InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            return 0f;
        }
    }
}
