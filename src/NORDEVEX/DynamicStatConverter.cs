/*
 * Converts a dynamic quantity supplied by the stat provider into a bonus and writes matching
 * tooltip text. For the SecondaryPowerUpStat ID, Resolve passes a secondary stat and value for the
 * provider to solve; for any other ID it asks the provider for that dynamic stat. In both cases it
 * multiplies by value and can cap the result. GetDescription picks a translation template by the
 * same ID and fills it with colored amounts, rewriting small fractional values as "one per N"
 * phrasing. HeroStationaryResolver derives from this class and reuses both methods.
 */
using UnityEngine;
using I2.Loc;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/DynamicStatConverter")]
    public class DynamicStatConverter : DynamicPowerUpResolver
    {
        public DynamicStatID dynamicStatID;
        public PowerUpStatID secondaryStatID;
        public float secondaryValue;

        /// <summary>
        /// When set, a Damage stat is named with the base-damage term and takes the base-damage
        /// suffix.
        /// </summary>
        public bool isDamageBase = false;

        public string descriptionText;
        public bool hasUpperLimit;
        public float upperLimit;



        public bool IsUsingSecondaryStatID => dynamicStatID == DynamicStatID.SecondaryPowerUpStat;

        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            float val = 0;
            if (IsUsingSecondaryStatID)
            {
                // The secondary stat and value travel in a new DynamicPowerup so the provider can
                // solve against them.
                val = statProvider.SolveDynamicPowerUp(dynamicStatID, new DynamicPowerup { secondaryStatID = secondaryStatID,secondaryValue = secondaryValue});
            }
            else
            {
                val = statProvider.SolveDynamicStat(dynamicStatID);
            }
            float result = val * value;
            // The cap only bounds from above: with val 40, value 0.25 and upperLimit 8, the result
            // of 10 becomes 8, and negative results pass through unchanged.
            if (hasUpperLimit)
            {
                result = Mathf.Min(result, upperLimit);
            }
            return result;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            var tooltipStyleManifest = Resources.Load<UI.UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipStyleManifest == null)
            {
                return "";
            }
            var desc = "";
            Color valueColor = value > 0 ? tooltipStyleManifest.colorTextStatBonus : tooltipStyleManifest.colorPanelTextStatValueNegative;

            // These are term keys, translated later where used; base damage replaces the usual
            // Damage name for both the powerup stat and the item stat.
            string powerupName = (powerupStatID == PowerUpStatID.Damage && isDamageBase)? "PowerUpStat_DamageBase" : I2TermsUtility.GetPowerup(powerupStatID.ToString());
            string itemName = (itemStatID == ItemStatID.Damage && isDamageBase) ? "PowerUpStat_DamageBase" : I2TermsUtility.GetItemStat(itemStatID);

            if (IsUsingSecondaryStatID)
            {
                desc = TranslationUtil.GetTermTranslationSafe("PowerUp_Converter");

                var powerupState = Powerup.GetDisplayMode(powerupStatID);
                var powerupPrimaryName = TranslationUtil.GetTermTranslationSafe(powerupName);




                string effectValue = $"<color=#{RGUtility.ColorToHex(valueColor)}>{(value > 0 ? "+" : "")}{(powerupState == StatDisplayMode.Percentage ? value * 100f : value)}</color>";
                string staticValue = $"<color=#{RGUtility.ColorToHex(tooltipStyleManifest.colorTextStatValue)}>{(IsUsingSecondaryStatID ? secondaryValue : 1)}{Powerup.GetSuffix(secondaryStatID,false)}</color>";

                var powerupSecondaryName = TranslationUtil.GetTermTranslationSafe(IsUsingSecondaryStatID ? I2TermsUtility.GetPowerup(secondaryStatID.ToString()) : I2TermsUtility.GetPowerup(dynamicStatID.ToString()));


                //standard desc
                if (value > 0f && value <= 0.5f)
                {
                    // For 0 < value <= 0.5 the text is inverted to +1 per N secondary units, with
                    // N = round(1 / value): value 0.25 reads +1 per 4 and value 0.3 reads +1 per
                    // 3.
                    float newValue = 1;
                    float newStaticValue = Mathf.RoundToInt( 1/ value);

                    effectValue = $"<color=#{RGUtility.ColorToHex(valueColor)}>{(newValue > 0 ? "+" : "")}{(powerupState == StatDisplayMode.Percentage ? newValue * 100f : newValue)}</color>";
                    staticValue = $"<color=#{RGUtility.ColorToHex(tooltipStyleManifest.colorTextStatValue)}>{newStaticValue}{Powerup.GetSuffix(secondaryStatID, false)}</color>";
                }

                // {0} takes the effect with its suffix and the primary stat name, and {1} the
                // secondary amount with its name.
                desc = desc.Replace("{0}", effectValue + Powerup.GetSuffix(powerupStatID, isDamageBase) + " " + powerupPrimaryName);
                desc = desc.Replace("{1}", staticValue + " " + powerupSecondaryName);

                // Curse replaces the whole text with its own template and uncolored numbers: value
                // 0.2 gives 1 per 5, while value 2 gives 2 per secondaryValue.
                if(powerupStatID == PowerUpStatID.Curse)
                {
                    desc = TranslationUtil.GetTermTranslationSafe("PowerUp_Converter_CurseStatus");

                    bool isBelowOne = value < 1f;
                    staticValue = IsUsingSecondaryStatID ? $"{(isBelowOne ? Mathf.RoundToInt(1/value) : secondaryValue)}{Powerup.GetSuffix(secondaryStatID, false)}" : "1";

                    desc = desc.Replace("{0}", $"{(isBelowOne ? 1f : value)}");
                    desc = desc.Replace("{1}", staticValue + " " + powerupSecondaryName);
                }

                isTranslate = true;
            }
            else
            {
                //Define name destination
                var templateName = $"DynamicStatConverter_{dynamicStatID}";
                var prefix = "";
                var suffix = "";
                var destinationName = "";


                // The template key is built from the dynamicStatID name, so each ID reads its own
                // DynamicStatConverter_ term.
                desc = TranslationUtil.GetTermTranslationSafe(templateName);

                // A set powerup stat takes priority over the item stat for the suffix and
                // destination name; with neither set, both stay empty.
                if (powerupStatID != PowerUpStatID.None)
                {
                    suffix = Powerup.GetSuffix(powerupStatID, isDamageBase);
                    destinationName = TranslationUtil.GetTermTranslationSafe(powerupName);
                }
                else if (itemStatID != ItemStatID.None)
                {
                    suffix = Powerup.GetSuffix(itemStatID, isDamageBase);
                    destinationName = TranslationUtil.GetTermTranslationSafe(itemName);
                }


                // Non-percent values below 1 display as 1 in the generic prefix.
                float realVal = value;
                if (suffix != "%" && value < 1f)
                {
                    realVal = 1f;
                }

                prefix = $"<color=#{RGUtility.ColorToHex(valueColor)}>{(value > 0 ? "+" : "")}{realVal}{suffix}</color> {destinationName}";

                if(dynamicStatID == DynamicStatID.KillCount)
                {
                    isTranslate = true;
                    // Kill count reads +1 per N kills with N = round(1 / value): value 0.2 gives
                    // 5, and an upper limit of 10 then shows as 5 * 10 = 50 kills.
                    var staticValue = Mathf.RoundToInt(1 / value);
                    var upperStr = "";
                    if (hasUpperLimit)
                    {
                        upperStr = "<br>" + TranslationUtil.GetTermTranslationSafe("DynamicStatConverter_KillCount_UpperLimit");
                        upperStr = upperStr.Replace("{0}", Mathf.RoundToInt(staticValue * upperLimit).ToString());
                    }
                    prefix = $"<color=#{RGUtility.ColorToHex(valueColor)}>1{suffix}</color> {destinationName}";
                    desc = desc.Replace("{0}", prefix).Replace("{1}",staticValue.ToString())+"."+ upperStr;
                }
                
                else if(dynamicStatID == DynamicStatID.Multikill)
                {                    
                    isTranslate = true;
                    // {0} gets the signed amount, rounded and at least 1, and {1} gets round(1 /
                    // value) when value < 1, else 1: value 0.5 gives +1 and 2, and value 3 gives
                    // +3 and 1.
                    desc = desc.Replace("{0}", (value > 0 ? "+" : "")+(value > 1 ? Mathf.RoundToInt(value) : 1).ToString()).Replace("{1}",(value < 1? Mathf.RoundToInt(1/value) : 1).ToString());
                }
                else if (dynamicStatID == DynamicStatID.Score)
                {
                    // Score returns only the colored magnitude of value as a percentage, without a
                    // template: value -0.15 gives 15 followed by the suffix.
                    return $"<color=#{RGUtility.ColorToHex(valueColor)}>{Mathf.Abs(Mathf.RoundToInt(value * 100f))}{suffix}</color>";
                }
            }
            return desc;
        }
    }
}
