/*
 * Resolves to the fixed secondaryValue, while the description explains a conversion into points of
 * the target stat per amount of a secondary item stat. Text is produced only in ConvertPowerUp
 * mode; otherwise the description is empty. The target is a power-up stat or, when that is None,
 * an item stat, and isDamageBase swaps in the damage-base term.
 */
using System;
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/Resolver/DynamicItemStatConverter")]
	public class DynamicItemStatConverter : DynamicPowerUpResolver
	{
		public DynamicStatID dynamicStatID;
		public ItemStatID secondaryStatID;
		public float secondaryValue;
		public bool isDamageBase;
		public string descriptionText;
		public bool IsUsingSecondaryStatID
		{
			get
			{
				return this.dynamicStatID == DynamicStatID.ConvertPowerUp;
			}
		}
		public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
		{
			// Ignores value and every provider; value only shapes the description.
			return this.secondaryValue;
		}
		public override string GetDescription(PowerUpStatID powerUpStatID)
		{
			UITooltipStyleManifest styleManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
			if (styleManifest == null)
			{
				return "";
			}
			string text = "";
			// Only the FlatDamage power-up and the BaseValue item stat switch to the damage-base
			// term.
			string key = (powerupStatID == PowerUpStatID.FlatDamage && this.isDamageBase) ? "PowerUpStat_DamageBase" : I2TermsUtility.GetPowerup(this.powerupStatID.ToString());
			string itemStatKey = (this.itemStatID == ItemStatID.BaseValue && this.isDamageBase) ? "PowerUpStat_DamageBase" : I2TermsUtility.GetItemStat(this.itemStatID, false);
			bool isPerSecondaryPoint = false;
			// Outside ConvertPowerUp mode, no template is filled and the empty text is returned.
			if (this.IsUsingSecondaryStatID)
			{
				string converterKey = "PowerUp_Converter";
				Color color = (this.value > 0f) ? styleManifest.colorTextStatBonus : styleManifest.colorPanelTextStatValueNegative;
				if (powerupStatID != PowerUpStatID.None)
				{
					text = TranslationUtil.GetTermTranslationSafe(converterKey);
					StatDisplayMode displayMode = Powerup.GetDisplayMode(powerupStatID);
					// A non-percent stat with a value below 1 reads as one point per several
					// secondary points, so the shown value becomes 1.
					isPerSecondaryPoint = (Powerup.GetSuffix(powerupStatID, this.isDamageBase) != "%" && this.value < 1f);
					string statName = TranslationUtil.GetTermTranslationSafe(key);
					float shownValue = this.value;
					if (isPerSecondaryPoint)
					{
						shownValue = 1f;
					}
					// Percentage display mode always multiplies value by 100 and ignores the
					// per-point 1, so 0.05 reads as 5.
					string valueText = string.Format("<color=#{0}>{1}{2}{3}</color>", new object[]
					{
						RGUtility.ColorToHex(color),
						(this.value > 0f) ? "+" : "",
						(displayMode == StatDisplayMode.Percentage) ? (this.value * 100f) : shownValue,
						Powerup.GetSuffix(powerupStatID, this.isDamageBase)
					});
					text = text.Replace("{0}", valueText + " " + statName);
				}
				else if (this.itemStatID != ItemStatID.None)
				{
					text = TranslationUtil.GetTermTranslationSafe(converterKey);
					string statName = TranslationUtil.GetTermTranslationSafe(itemStatKey);
					isPerSecondaryPoint = (Powerup.GetSuffix(this.itemStatID, this.isDamageBase) != "%" && this.value < 1f);
					float shownValue = this.value;
					if (isPerSecondaryPoint)
					{
						shownValue = 1f;
					}
					// Item stats are multiplied by 100 only when the suffix is % and the value is
					// below 1, so 0.1 reads as 10%.
					string valueText = string.Format("<color=#{0}>{1}{2}{3}</color>", new object[]
					{
						RGUtility.ColorToHex(color),
						(this.value > 0f) ? "+" : "",
						(Powerup.GetSuffix(this.itemStatID, this.isDamageBase) == "%" && this.value < 1f) ? (this.value * 100f) : shownValue,
						Powerup.GetSuffix(this.itemStatID, this.isDamageBase)
					});
					text = text.Replace("{0}", valueText + " " + statName);
				}
				string secondaryStatName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(this.secondaryStatID, false));
				// With isPerSecondaryPoint set, N = secondaryValue / value, rounded. E.g. value 0.2 and
				// secondaryValue 1 reads 1 per 5.
				string secondaryValueText = string.Format("<color=#{0}>{1}{2}</color>", RGUtility.ColorToHex(styleManifest.colorTextStatValue), isPerSecondaryPoint ? Mathf.RoundToInt(this.secondaryValue / this.value).ToString() : this.secondaryValue.ToString(), Powerup.GetSuffix(this.secondaryStatID, false));
				text = text.Replace("{1}", secondaryValueText + " " + secondaryStatName);
				this.isTranslate = true;
			}
			return text;
		}
	}
}
