/*
 * Scales the character's dodge count for the current floor by value, and renders a colored tooltip
 * line for the bonus.
 */
using System;
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/Resolver/DodgePerFloorConverter")]
	public class DodgePerFloorConverter : DynamicPowerUpResolver
	{
		public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
		{
			// Example: 3 dodges on this floor and a value of 0.02 give 0.06.
			return statProvider.DodgeCountPerFloor * this.value;
		}
		public override string GetDescription(PowerUpStatID powerUpStatID)
		{
			UITooltipStyleManifest uITooltipStyleManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
			if (uITooltipStyleManifest == null)
			{
				return "";
			}
			Color color = (this.value > 0f) ? uITooltipStyleManifest.colorTextStatBonus : uITooltipStyleManifest.colorPanelTextStatValueNegative;
			string termTranslationSafe = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(powerUpStatID.ToString()));
			// For percent-suffixed stats, a fractional value is shown as whole percents, so 0.05
			// reads as +5; any other value prints unchanged.
			bool flag = Powerup.GetSuffix(powerUpStatID, false) == "%";
			this.isTranslate = true;
			return TranslationUtil.GetTermTranslationSafe("BEHAVIOR_DodgeIncreasePowerup_InOneFloor").Replace("{0}", string.Format("<color=#{0}>{1}{2}{3} {4}</color>", new object[]
			{
				RGUtility.ColorToHex(color),
				(this.value > 0f) ? "+" : "",
				((Mathf.Abs(this.value) < 1f & flag) ? Mathf.RoundToInt(this.value * 100f) : this.value),
				Powerup.GetSuffix(powerUpStatID, false),
				termTranslationSafe
			}));
		}
	}
}
