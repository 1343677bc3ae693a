/*
 * Grants a temporary stat bonus on each dodge when configured for the current floor, and describes
 * it. The effect and the translated description both apply only when isInOneFloor is set.
 * Otherwise the raw description field is shown and dodging does nothing.
 */
using UnityEngine;
using NORDEVEX.UI;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/DodgeIncreasePowerup")]
    public class DodgeIncreasePowerup : ItemBehaviorRoutine
    {
        public PowerUpStatID powerUpStatID;
        public float value;
        /// <summary>
        /// When false, OnDodge returns immediately and Description falls back to the raw text.
        /// </summary>
        public bool isInOneFloor;
        public string description;

        public override void OnDodge(ICharacterStatProvider statProvider, ICharacterActor characterActor, InstancedItem instancedItem)
        {
            if (!isInOneFloor) return;

            // Each dodge adds another temporary bonus of the configured value.
            characterActor.AddTemporaryPowerUp(new Powerup { powerupStatID = powerUpStatID, value = value }, 1);
        }

        public override string Description()
        {
            var styleManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (styleManifest == null) return description;

            var color = value > 0 ? styleManifest.colorTextStatBonus : styleManifest.colorPanelTextStatValueNegative;
            var stat = TranslationUtil.GetTermTranslationSafe(powerUpStatID.ToString().GetPowerup());
            var isPercentage = Powerup.GetSuffix(powerUpStatID) == "%";

            if (isInOneFloor)
            {
                isTranslate = true;

                return TranslationUtil
                    .GetTermTranslationSafe("BEHAVIOR_DodgeIncreasePowerup_InOneFloor")
                    .Replace("{0}", $"<color=#{RGUtility.ColorToHex(color)}>{(value > 0 ? "+" : "")}{(Mathf.Abs(value) < 1f && isPercentage ? Mathf.RoundToInt(value * 100f) : value)}{Powerup.GetSuffix(powerUpStatID)} {stat}</color>");
            }

            return description;
        }
    }
}
