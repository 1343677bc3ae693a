/*
 * Turns a dynamic stat from the stat provider into a bonus equal to that stat times value, capped
 * from above by upperLimit when hasUpperLimit is set. Only the HurtCount ID gets a tooltip, built
 * from a translated template with the signed value, its suffix and the translated stat name inside
 * one color tag. Any other ID describes as an empty string.
 */
using UnityEngine;
using I2.Loc;

namespace NORDEVEX
{
    [CreateAssetMenu( menuName = "Database/Resolver/DynamicTakeDamagedConverter")]
    public class DynamicTakedamagedConverter : DynamicPowerUpResolver
    {
        public DynamicStatID dynamicStatID;
        public PowerUpStatID secondaryStatID;
        public float secondaryValue;

        public bool hasUpperLimit;
        public float upperLimit;
        public string descriptionText;
        public string devNote;
        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            // With a dynamic stat of 12, value 0.5 and upperLimit 5, the product of 6 is capped to
            // 5.
            float result = statProvider.SolveDynamicStat(dynamicStatID) * value;
            if (hasUpperLimit)
            {
                result = Mathf.Min(result, upperLimit);
            }
            return result;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID = PowerUpStatID.None)
        {
            var tooltipStyleManifest = Resources.Load<UI.UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipStyleManifest == null)
            {
                return "";
            }

            string desc = "";


            string powerupName = I2TermsUtility.GetPowerup(powerupStatID.ToString());
            string itemName = I2TermsUtility.GetItemStat(itemStatID);
            Color valueColor = value > 0 ? tooltipStyleManifest.colorTextStatBonus : tooltipStyleManifest.colorPanelTextStatValueNegative;

            if (dynamicStatID == DynamicStatID.HurtCount)
            {
                var template = TranslationUtil.GetTermTranslationSafe("DynamicPowerUpResolver_TakeDamaged");
                var suffix = Powerup.GetSuffix(powerupStatID, false);
                var realVal = value;
                // Small percent values are scaled for display: value 0.05 with a % suffix shows
                // +5%, while 0.6 shows +0.6%.
                if (suffix=="%" && value > 0f && value <= 0.5)
                {
                    realVal = value * 100f;
                }
                var str = $"<color=#{RGUtility.ColorToHex(valueColor)}>{(value > 0 ? "+" : "")}{realVal}{suffix} {TranslationUtil.GetTermTranslationSafe(powerupName)}</color>";

                
                isTranslate = true;

                    return template.Replace("{0}", str);



            }
            return "";
        }

    }
}
