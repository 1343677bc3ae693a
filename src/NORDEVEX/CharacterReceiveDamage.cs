/*
 * Grants a temporary stat change each time the character takes damage and describes that change in
 * a coloured, translated tooltip. OnReceiveDamage hands a single power-up to the actor's debuff
 * manager for a fixed number of seconds. Description builds the signed value, stat name and
 * duration from the same fields the effect uses.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using NORDEVEX.UI;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/CharacterReceiveDamage")]
    public class CharacterReceiveDamage : ItemBehaviorRoutine
    {
        public PowerUpStatID powerUpStatID;
        public float value;
        public float duration;
        /// <summary>
        /// Untranslated text, returned when the tooltip style manifest cannot be loaded.
        /// </summary>
        public string description;

        public override bool IsContinuousUpdating => true;

        public override void OnReceiveDamage(ICharacterStatProvider statProvider, ICharacterActor characterActor, InstancedItem instancedItem)
        {
            // Each hit adds its own timed bonus for duration seconds.
            characterActor.DebuffManager.AddPowerupBonus(new Powerup { powerupStatID = powerUpStatID, value = value }, duration);
        }

        public override string Description()
        {
            var styleManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if(styleManifest == null) return description;

            var color = value > 0 ? styleManifest.colorTextStatBonus : styleManifest.colorPanelTextStatValueNegative;
            var stat = TranslationUtil.GetTermTranslationSafe(powerUpStatID.ToString().GetPowerup());
            var isPercentage = Powerup.GetSuffix(powerUpStatID) == "%";

            isTranslate = true;

            // For a percentage stat with a magnitude below 1, the value is shown multiplied by 100
            // and rounded. For example, -0.2 becomes "-20%" in the negative colour. A duration of
            // 3 fills {1} with "3s".
            return TranslationUtil
                .GetTermTranslationSafe("BEHAVIOR_CharacterReceiveDamage")
                .Replace("{0}", $"<color=#{RGUtility.ColorToHex(color)}>{(value > 0 ? "+" : "")}{(Mathf.Abs(value) < 1f && isPercentage ? Mathf.RoundToInt(value * 100f) : value)}{Powerup.GetSuffix(powerUpStatID)} {stat}</color>")
                .Replace("{1}", duration.ToString() + "s");
        }
    }
}
