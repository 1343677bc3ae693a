using System;
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
	/// <summary>
	/// Resolve returns secondaryValue directly; value and dynamicStatID only shape the tooltip
	/// text.
	/// </summary>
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
			return this.secondaryValue;
		}
		public override string GetDescription(PowerUpStatID powerUpStatID)
		{
			UITooltipStyleManifest uITooltipStyleManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
			if (uITooltipStyleManifest == null)
			{
				return "";
			}
			string text = "";
			// The damage-base term replaces the normal stat name when isDamageBase is set for flat
			// damage or base value.
			string key = (powerupStatID == PowerUpStatID.FlatDamage && this.isDamageBase) ? "PowerUpStat_DamageBase" : I2TermsUtility.GetPowerup(this.powerupStatID.ToString());
			string key2 = (this.itemStatID == ItemStatID.BaseValue && this.isDamageBase) ? "PowerUpStat_DamageBase" : I2TermsUtility.GetItemStat(this.itemStatID, false);
			bool flag = false;
			if (this.IsUsingSecondaryStatID)
			{
				string text2 = "PowerUp_Converter";
				Color color = (this.value > 0f) ? uITooltipStyleManifest.colorTextStatBonus : uITooltipStyleManifest.colorPanelTextStatValueNegative;
				if (powerupStatID != PowerUpStatID.None)
				{
					text = TranslationUtil.GetTermTranslationSafe(text2);
					StatDisplayMode displayMode = Powerup.GetDisplayMode(powerupStatID);
					// Non-percent stats under 1 are shown as 1 point per N of the secondary stat.
					flag = (Powerup.GetSuffix(powerupStatID, this.isDamageBase) != "%" && this.value < 1f);
					string termTranslationSafe = TranslationUtil.GetTermTranslationSafe(key);
					float num = this.value;
					if (flag)
					{
						num = 1f;
					}
					string text3 = string.Format("<color=#{0}>{1}{2}{3}</color>", new object[]
					{
						RGUtility.ColorToHex(color),
						(this.value > 0f) ? "+" : "",
						(displayMode == StatDisplayMode.Percentage) ? (this.value * 100f) : num,
						Powerup.GetSuffix(powerupStatID, this.isDamageBase)
					});
					text = text.Replace("{0}", text3 + " " + termTranslationSafe);
				}
				else if (this.itemStatID != ItemStatID.None)
				{
					text = TranslationUtil.GetTermTranslationSafe(text2);
					string termTranslationSafe2 = TranslationUtil.GetTermTranslationSafe(key2);
					flag = (Powerup.GetSuffix(this.itemStatID, this.isDamageBase) != "%" && this.value < 1f);
					float num2 = this.value;
					if (flag)
					{
						num2 = 1f;
					}
					string text4 = string.Format("<color=#{0}>{1}{2}{3}</color>", new object[]
					{
						RGUtility.ColorToHex(color),
						(this.value > 0f) ? "+" : "",
						(Powerup.GetSuffix(this.itemStatID, this.isDamageBase) == "%" && this.value < 1f) ? (this.value * 100f) : num2,
						Powerup.GetSuffix(this.itemStatID, this.isDamageBase)
					});
					text = text.Replace("{0}", text4 + " " + termTranslationSafe2);
				}
				string termTranslationSafe3 = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(this.secondaryStatID, false));
				// With that flag, N = secondaryValue / value, rounded. E.g. value 0.2 and
				// secondaryValue 1 reads 1 per 5.
				string text5 = string.Format("<color=#{0}>{1}{2}</color>", RGUtility.ColorToHex(uITooltipStyleManifest.colorTextStatValue), flag ? Mathf.RoundToInt(this.secondaryValue / this.value).ToString() : this.secondaryValue.ToString(), Powerup.GetSuffix(this.secondaryStatID, false));
				text = text.Replace("{1}", text5 + " " + termTranslationSafe3);
				this.isTranslate = true;
			}
			// Without the ConvertPowerUp mode the description stays empty.
			return text;
		}
	}
}
