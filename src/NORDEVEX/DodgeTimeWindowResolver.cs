/*
 * Grants the flat value only during a time window after the character's last dodge, and formats a
 * tooltip naming the item stat and the window length in seconds.
 */
using System;
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/Resolver/DodgeTimeWindowResolver")]
	public class DodgeTimeWindowResolver : DynamicPowerUpResolver
	{
		public float dodgeTimeWindow = 2f;

		public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
		{
			// With the default window of 2, a dodge at 10s gives the bonus until just before 12s;
			// after that the result is 0.
			if (Time.time < statProvider.DodgeTime + this.dodgeTimeWindow)
			{
				return this.value;
			}
			return 0f;
		}
		public override string GetDescription(PowerUpStatID powerUpStatID)
		{
			UITooltipStyleManifest uITooltipStyleManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
			if (uITooltipStyleManifest == null)
			{
				return "";
			}
			string termTranslationSafe = TranslationUtil.GetTermTranslationSafe("DodgeTimeWindowResolver");
			Color color = (this.value > 0f) ? uITooltipStyleManifest.colorTextStatBonus : uITooltipStyleManifest.colorPanelTextStatValueNegative;
			StatDisplayMode displayMode = Powerup.GetDisplayMode(this.itemStatID);
			string termTranslationSafe2 = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(this.itemStatID, false));
			// Percentage stats below 1 are shown multiplied by 100, so 0.15 reads as +15. Negative
			// values get no plus sign and use the negative color.
			string arg = string.Format("<color=#{0}>{1}{2}{3}</color> {4}", new object[]
			{
				RGUtility.ColorToHex(color),
				(this.value > 0f) ? "+" : "",
				((displayMode == StatDisplayMode.Percentage && this.value < 1f) ? (this.value * 100f) : this.value),
				Powerup.GetSuffix(this.itemStatID, false),
				termTranslationSafe2
			});
			termTranslationSafe = termTranslationSafe.Replace("{0}", arg ?? "").Replace("{1}", this.dodgeTimeWindow.ToString());
			return termTranslationSafe;
		}
	}
}
