/*
 * Adds a flat amount to the healing factor for every restoration source and describes the bonus as
 * a percentage. The max-clamp argument is left unchanged.
 */
using UnityEngine;
using NORDEVEX.UI;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/HealingEffectRoutine")]
    public class HealingEffectRoutine : ItemBehaviorRoutine
    {
        public float healingEffect;

        /// <summary>
        /// Returns the incoming factor plus healingEffect. For example, 1.0 with 0.25 gives 1.25.
        /// </summary>
        public override float ResolveHealingEffect(InstancedItem sourceItem, HealthRestorationSource restorationSource, float currentHealingFactor, ref float healingFactorMaxClamp)
        {
            return currentHealingFactor + healingEffect;
        }

        public override string Description()
        {
            var styleManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (styleManifest == null) return "";

            var color = healingEffect > 0 ? styleManifest.colorTextStatBonus : styleManifest.colorPanelTextStatValueNegative;

            var str = TranslationUtil
                .GetTermTranslationSafe("BEHAVIOR_HealingEffect_AllMethods")
                .Replace("{0}", $"<color=#{RGUtility.ColorToHex(color)}>{(healingEffect > 0 ? "+" : "")}{healingEffect*100}%</color>");

            isTranslate = true;

            return str;
        }
    }
}
