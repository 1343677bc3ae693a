/*
 * Applies stat bonuses whenever elite enemies are killed and builds a coloured, translated tooltip
 * listing those bonuses. OnEliteKilled adds each entry of eliteKillBonus as a permanent power-up,
 * with its value scaled by the number of elites killed in that event. Description loads the
 * tooltip style manifest, formats every bonus through TranslationPowerup, joins them with commas
 * and substitutes the result into the translated behaviour text.
 */
using System.Collections.Generic;
using UnityEngine;
using NORDEVEX.UI;
using System.Text;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/BloodyTeethItemBehavior")]
    public class BloodyTeethItemBehavior : ItemBehaviorRoutine
    {
        /// <summary>
        /// Bonuses granted per elite kill; each entry's value is multiplied by the kill count
        /// before it is applied.
        /// </summary>
        public List<Powerup> eliteKillBonus;

        /// <summary>
        /// count is the number of elites killed in this event. With a bonus value of 2 and count 3,
        /// the actor receives a permanent +6.
        /// </summary>
        public override void OnEliteKilled(ICharacterStatProvider statProvider, ICharacterActor characterActor, InstancedItem instancedItem, int count)
        {
            foreach(var t in eliteKillBonus)
            {
               var p = t;
               p.value *= count;
               characterActor.AddPermanentPowerUp(p);
            }
        }

        public override string Description()
        {
            var styleManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            // Without the style manifest no colours can be resolved, so an empty description is
            // returned rather than partial text.
            if (styleManifest == null) return "";

            string _bace = "";
            _bace = TranslationUtil.GetTermTranslationSafe("BEHAVIOR_BloodyTeethItem");

            var suffix = TranslationUtil.GetTermTranslationSafe("BehaviorRoutine_Stacking");

            var effect = new StringBuilder();

            // The first bonus is written without a separator and every later one is prefixed with
            // ", ", so two bonuses read "A, B". An empty list leaves {0} empty.
            if (eliteKillBonus.Count > 0)
            {
                effect.Append($"{TranslationPowerup(eliteKillBonus[0], styleManifest)}");
                for (int i = 0; i < eliteKillBonus.Count; ++i)
                {
                    if (i != 0)
                    {
                        effect.Append($", {TranslationPowerup(eliteKillBonus[i], styleManifest)}");
                    }
                }
            }

            // {0} receives the joined bonus list and {1} receives the translated stacking suffix.
            _bace = _bace
                .Replace("{0}", $"{effect}")
                .Replace("{1}", suffix);

            // Marks the returned text as already translated.
            isTranslate = true;

            return _bace;
        }

        /// <summary>
        /// Formats one bonus as coloured signed text followed by the translated stat name. For
        /// example, a value of 5 on a percentage stat gives "+5%" in the bonus colour.
        /// </summary>
        private string TranslationPowerup(Powerup powerup, UITooltipStyleManifest styleManifest)
        {
            var powerupName = TranslationUtil.GetTermTranslationSafe(powerup.powerupStatID.ToString().GetPowerup());
            // Positive values use the bonus colour. Zero and negative values use the negative
            // colour and get no "+" sign.
            var color = powerup.value > 0 ? styleManifest.colorTextStatBonus : styleManifest.colorPanelTextStatValueNegative;
            var display = Powerup.GetDisplayMode(powerup.powerupStatID);
            // Both percentage display modes get a "%" suffix. Any other display mode shows the
            // bare number.
            var suffix = StatDisplayMode.Percentage == display || StatDisplayMode.PositivePercentage == display ? "%" : "";
            return $"<color=#{RGUtility.ColorToHex(color)}>{(powerup.value > 0 ? "+" : "")}{powerup.value}{suffix}</color> {powerupName}";
        }
    }
}
