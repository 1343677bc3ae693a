/*
 * Caps the healing factor for player-sourced restoration and describes the cap as a percentage.
 * Other restoration sources pass through unchanged.
 */
using UnityEngine;
using NORDEVEX.UI;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/RecoveryEffectReducedToRoutine")]
    public class RecoveryEffectReducedToRoutine : ItemBehaviorRoutine
    {
        public float value;

        public override float ResolveHealingEffect(InstancedItem sourceItem, HealthRestorationSource restorationSource, float currentHealingFactor, ref float healingFactorMaxClamp)
        {
            if (restorationSource == HealthRestorationSource.Player)
            {
                // Uses Min so the lowest cap among several routines wins. For example, a clamp of
                // 1 with a value of 0.5 becomes 0.5.
                healingFactorMaxClamp = Mathf.Min(healingFactorMaxClamp, value);
            }

            return currentHealingFactor;
        }

        public override string Description()
        {
            var styleManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (styleManifest == null) return "";

            var color = styleManifest.colorPanelTextStatValueNegative;

            var str = TranslationUtil
                .GetTermTranslationSafe("BEHAVIOR_RecoveryEffect_ReducedTo")
                .Replace("{0}", $"<color=#{RGUtility.ColorToHex(color)}>{(value * 100f)}%</color>");

            isTranslate = true;
            
            return str;
        }
    }
}
