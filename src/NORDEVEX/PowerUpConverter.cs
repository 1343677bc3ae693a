/*
 * Converts one stat into another: Resolve gives value for every secondaryValue units of the
 * secondary stat, after the stat provider resolves that stat's current value. GetDescription
 * writes the same rule as translated "gain X per Y" text. It does so once for the powerup stat and
 * once more for the item stat when each is set, joining the two with a comma.
 */
using I2.Loc;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/PowerUpConverter")]
    public class PowerUpConverter : DynamicPowerUpResolver
    {
        public PowerUpStatID secondaryStatID;
        public float secondaryValue;
        public bool isDamageBase;

        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            // A zero divisor returns 0 instead of dividing.
            if (secondaryValue == 0)
            {
                return 0;
            }
            
            var instancedItem = statProvider.CharacterStat;

            // A resolved stat of 50 with secondaryValue 10 and value 2 gives 10.
            return statProvider.ResolveDynamic( instancedItem.GetStatByID(secondaryStatID), secondaryStatID )  / secondaryValue * value;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            // Percentage and AngularVelocity stats take a percent suffix, and base damage takes
            // none.
            string GetSuffix(PowerUpStatID v, bool isDamageBase)
            {
                if(v == PowerUpStatID.Damage && isDamageBase)
                {
                    return "";
                }
                var statDisplayMode = Powerup.GetDisplayMode(v);
                return (statDisplayMode == StatDisplayMode.Percentage || statDisplayMode == StatDisplayMode.AngularVelocity) ? "%" : "";
            }
            // Item stats take a percent suffix only for AngularVelocity.
            string GetSuffixItemStat(ItemStatID itemStatID, bool isDamageBase)
            {

                var suffix = Powerup.GetDisplayMode(itemStatID);
                return suffix == StatDisplayMode.AngularVelocity ? "%" : "";
            }

            var tooltipStyleManifest = Resources.Load<UI.UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipStyleManifest == null)
            {
                return "";
            }



            var desc = "";

            Color valueColor = value > 0 ? tooltipStyleManifest.colorTextStatBonus : tooltipStyleManifest.colorPanelTextStatValueNegative;
            if (powerupStatID != PowerUpStatID.None)
            {
                desc = TranslationUtil.GetTermTranslationSafe("PowerUp_Converter");
                var secondaryPowerup = "";

                // Base damage uses its own term in place of the Damage name.
                if (powerupStatID == PowerUpStatID.Damage && isDamageBase)
                {
                    secondaryPowerup = "PowerUpStat_DamageBase";

                }
                else
                {
                    secondaryPowerup = I2TermsUtility.GetPowerup(powerupStatID.ToString());
                }

                var powerupState = Powerup.GetDisplayMode(powerupStatID);
                // Non-percent values below 1 are inverted: the effect shows as +1 and the amount
                // as round(secondaryValue / value), so secondaryValue 5 with value 0.5 reads +1
                // per 10.
                var isBelowOne = GetSuffix(powerupStatID, isDamageBase) != "%" && value < 1f;
                var powerupName = TranslationUtil.GetTermTranslationSafe(secondaryPowerup);
                var realVal = value;
                if (isBelowOne)
                {
                    realVal = 1f;
                }
                // Percentage stats show value * 100, so 0.05 reads +5%.
                var effectValue = $"<color=#{RGUtility.ColorToHex(valueColor)}>{(value > 0 ? "+" : "")}{(powerupState == StatDisplayMode.Percentage ? value * 100f : realVal)}{GetSuffix(powerupStatID, isDamageBase)}</color>";
                desc = desc.Replace("{0}", effectValue + " " + powerupName);

                var powerupDestinationName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(secondaryStatID.ToString()));
                var staticValue = $"<color=#{RGUtility.ColorToHex(tooltipStyleManifest.colorTextStatValue)}>{(isBelowOne ? Mathf.RoundToInt(secondaryValue / value) : secondaryValue)}{GetSuffix(secondaryStatID, false)}</color>";


                desc = desc.Replace("{1}", staticValue + " " + powerupDestinationName);
            }
            // When both stats are set, the item template is appended after a comma. The {0} and
            // {1} replacements below then only hit the appended copy, since the first copy's slots
            // are already filled.
            if (itemStatID != ItemStatID.None)
            {
                var desc2 = TranslationUtil.GetTermTranslationSafe("PowerUp_Converter");
                if (desc != "")
                {
                    desc += ", " + desc2;
                }
                else
                {
                    desc = desc2;
                }


                var itemName = TranslationUtil.GetTermTranslationSafe(this.itemStatID == ItemStatID.Damage && isDamageBase ? "PowerUpStat_DamageBase" : I2TermsUtility.GetItemStat(itemStatID));

                // Percent scaling and inversion are exclusive here: an AngularVelocity item stat
                // below 1 shows value * 100 with %, while any other item stat below 1 shows +1 per
                // round(secondaryValue / value).
                var isBelowOne = GetSuffixItemStat(itemStatID, isDamageBase) != "%" && value < 1f;

                var realVal = value;
                if (isBelowOne)
                {
                    realVal = 1f;
                }

                var effectValue = $"<color=#{RGUtility.ColorToHex(valueColor)}>{(value > 0 ? "+" : "")}{(GetSuffixItemStat(itemStatID, isDamageBase) == "%" && value < 1f ? value * 100f : realVal)}{GetSuffixItemStat(itemStatID, isDamageBase)}</color>";

                desc = desc.Replace("{0}", effectValue + " " + itemName);

                var powerupDestinationName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(secondaryStatID.ToString()));
                var staticValue = $"<color=#{RGUtility.ColorToHex(tooltipStyleManifest.colorTextStatValue)}>{(isBelowOne ? Mathf.RoundToInt(secondaryValue / value) : secondaryValue)}{GetSuffix(secondaryStatID, false)}</color>";


                desc = desc.Replace("{1}", staticValue +" "+ powerupDestinationName);
            }

            isTranslate = true;
            return desc;
        }
    }
}
