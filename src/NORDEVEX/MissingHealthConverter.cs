/*
 * Scales a bonus by the share of health the character is missing, and describes it as a fixed
 * amount per percent of missing health.
 */
using I2.Loc;
using System;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/MissingHealthConverter")]
    public class MissingHealthConverter : DynamicPowerUpResolver
    {
        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            float num = statProvider.MaxHealth;
            // The result is missing percent times value: max 200 and health 150 give 25 * value.
            // The clamp keeps health above max from going below 0 and treats negative health as
            // fully missing; a zero max returns 0.
            return num == 0f ? 0f : (1f - Mathf.Clamp01(statProvider.Health / num)) * 100f * value;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            var tooltipStyleManifest = Resources.Load<UI.UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipStyleManifest == null)
            {
                return "";
            }

            var isBelowOne = value < 1f;

            var powerupName = I2TermsUtility.GetPowerup(powerupStatID.ToString());
            var languagePowerupName = TranslationUtil.GetTermTranslationSafe(powerupName);
            Color valueColor = value > 0 ? tooltipStyleManifest.colorTextStatBonus : tooltipStyleManifest.colorPanelTextStatValueNegative;

            string effectValue = $"<color=#{RGUtility.ColorToHex(valueColor)}>{(value > 0 ? "+" : "")}{(isBelowOne ? 1f : value)}</color>";
            // Values below 1 invert to +1 per N%, with N = round(1 / value), so value 0.5 reads +1
            // per 2%; otherwise the text reads +value per 1%.
            string staticValue = $"<color=#{RGUtility.ColorToHex(tooltipStyleManifest.colorTextStatValue)}>{(isBelowOne ? Mathf.RoundToInt(1 / value) : 1)}%</color>";
            
            //{0} for statistic id and {1} for staitic %

            var template = TranslationUtil.GetTermTranslationSafe("MissingHealth_Converter").Replace("{0}",effectValue + " " + languagePowerupName).Replace("{1}",staticValue);
            
            isTranslate = true;
            return template;
        }
    }
}
