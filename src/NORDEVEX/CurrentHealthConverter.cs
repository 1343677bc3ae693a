/*
 * Computes a power-up bonus from the character's current health fraction under one of three
 * configured health conditions. Default scales a dynamic-stat result from the stat provider by
 * value. GreaterOrEqual grants that result unscaled once health reaches a percentage threshold.
 * MaxHealth, with the current-health-percentage method, pays a boosted amount at full health and a
 * stepped amount below it. GetDescription builds the matching tooltip from translated terms and
 * the tooltip style manifest, and otherwise falls back to descriptionText.
 */
using System;
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/Resolver/CurrentHealthConverter")]
	public class CurrentHealthConverter : DynamicPowerUpResolver
	{
		public HealthCondition healthCondition;
		public float threshold;
		public float valueAtMaxHealth;
		public float bonusMultiplyAtMaxHealth = 1f;
		public HealthCalculationMethod healthCalculationMethod;
		public float healthPercentage;
		public DynamicStatID dynamicStatID;
		public PowerUpStatID secondaryStatID;
		public float secondaryValue;
		public string descriptionText;
		public string devNote;
		public bool IsGreaterOrEqualCondition
		{
			get
			{
				return this.healthCondition == HealthCondition.GreaterOrEqual;
			}
		}
		/// <summary>
		/// True only for the ConvertPowerUp dynamic stat; IsUsingSecondaryValue below tests the
		/// same condition.
		/// </summary>
		public bool IsUsingSecondaryStatID
		{
			get
			{
				return this.dynamicStatID == DynamicStatID.ConvertPowerUp;
			}
		}
		public bool IsUsingSecondaryValue
		{
			get
			{
				return this.dynamicStatID == DynamicStatID.ConvertPowerUp;
			}
		}
		public bool IsMaxHealthCondition
		{
			get
			{
				return this.healthCondition == HealthCondition.MaxHealth;
			}
		}
		public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
		{
			float maxHealth = statProvider.MaxHealth;
			// Health over max health is clamped to 0..1, so health above the maximum still counts
			// as full.
			float healthFraction = Mathf.Clamp01(statProvider.Health / maxHealth);
			float bonus = 0f;
			switch (this.healthCondition)
			{
			case HealthCondition.Default:
			{
				DynamicPowerup dynamicPowerups = new DynamicPowerup
				{
					secondaryStatID = this.secondaryStatID,
					secondaryValue = this.secondaryValue
				};
				bonus = this.value * statProvider.SolveDynamicPowerUp(this.dynamicStatID, dynamicPowerups);
				break;
			}
			case HealthCondition.GreaterOrEqual:
				// threshold is given in percent, so 50 means at least half health.
				if (healthFraction >= this.threshold / 100f)
				{
					DynamicPowerup dynamicPowerups = new DynamicPowerup
					{
						secondaryStatID = this.secondaryStatID,
						secondaryValue = this.secondaryValue
					};
					// Unlike Default, this result is not multiplied by value.
					bonus = statProvider.SolveDynamicPowerUp(this.dynamicStatID, dynamicPowerups);
				}
				break;
			case HealthCondition.MaxHealth:
				// Any other calculation method leaves the MaxHealth bonus at 0.
				if (this.healthCalculationMethod == HealthCalculationMethod.CurrentHealthPercentage)
				{
					float healthStep = this.healthPercentage / 100f;
					if (healthFraction >= 1f)
					{
						DynamicPowerup dynamicPowerups = new DynamicPowerup
						{
							secondaryStatID = this.secondaryStatID,
							secondaryValue = this.secondaryValue
						};
						// At full health the bonus is (valueAtMaxHealth + dynamic result) *
						// bonusMultiplyAtMaxHealth; the default multiplier of 1 leaves the sum
						// unchanged.
						float maxHealthBonus = this.valueAtMaxHealth + statProvider.SolveDynamicPowerUp(this.dynamicStatID, dynamicPowerups);
						bonus = maxHealthBonus * this.bonusMultiplyAtMaxHealth;
					}
					else
					{
						// Below full health the bonus grows per health step. Example: value 2,
						// healthPercentage 10 and half health give 2 * 0.5 / 0.1 = 10.
						bonus = this.value * healthFraction / healthStep;
					}
				}
				break;
			}
			return bonus;
		}
		public override string GetDescription(PowerUpStatID powerUpStatID)
		{
			// Without the style manifest there are no colors to use, so the description is empty.
			UITooltipStyleManifest uITooltipStyleManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
			if (uITooltipStyleManifest == null)
			{
				return "";
			}
			string text = this.descriptionText;
			string termTranslationSafe = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(this.powerupStatID.ToString()));
			Color color = (this.value > 0f) ? uITooltipStyleManifest.colorTextStatBonus : uITooltipStyleManifest.colorPanelTextStatValueNegative;
			// Values below 1 read as "1 per N%": the value slot shows 1 and the percent slot shows
			// 1/value, so 0.25 reads as 1 per 4%. Values of 1 or more show as-is per 1%.
			bool flag = this.value < 1f;
			float num = flag ? 1f : this.value;
			switch (this.healthCondition)
			{
			case HealthCondition.GreaterOrEqual:
			{
				// Fills in the threshold percent, one unit of the passed stat, and one unit of the
				// secondary stat.
				text = TranslationUtil.GetTermTranslationSafe("CurrentHealthConverter_GreaterOrEqual").Replace("{0}", this.threshold.ToString()).Replace("{1}", "1" + Powerup.GetSuffix(powerUpStatID, false) + " " + TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(powerUpStatID.ToString()))).Replace("{2}", "1" + Powerup.GetSuffix(this.secondaryStatID, false) + " " + TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(this.secondaryStatID.ToString())));
				this.isTranslate = true;
				break;
			}
			case HealthCondition.MaxHealth:
				if (this.healthCalculationMethod == HealthCalculationMethod.CurrentHealthPercentage)
				{
					string termTranslationSafe2 = TranslationUtil.GetTermTranslationSafe("CurrentHealthConverter_MaxHealth_CurrentHealthPercentage");
					string newValue = string.Format("<color=#{0}>{1}{2}{3}</color> {4}", new object[]
					{
						RGUtility.ColorToHex(color),
						(this.value > 0f) ? "+" : "",
						num,
						Powerup.GetSuffix(this.powerupStatID, false),
						termTranslationSafe
					});
					string newValue2 = (flag ? (1f / this.value).ToString() : "1") + "%";
					text = termTranslationSafe2.Replace("{0}", newValue).Replace("{1}", newValue2);
					this.isTranslate = true;
				}
				break;
			}
			return text;
		}
	}
}
