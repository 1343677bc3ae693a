/*
 * Converts another power-up stat into this one. It asks the stat provider to solve a
 * ConvertPowerUp dynamic stat with the configured source stat and conversion value, then scales
 * the result by value.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/Resolver/DynamicConvertStatToStat")]
	public class DynamicConvertStatToStat : DynamicPowerUpResolver
	{
		public PowerUpStatID powerUpStatIDToConvert;
		public float convertValue;
		public string descriptionText;
		public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
		{
			// secondaryValue carries the conversion rate into the solver; value is applied
			// afterwards.
			return statProvider.SolveDynamicPowerUp(DynamicStatID.ConvertPowerUp, new DynamicPowerup
			{
				secondaryStatID = this.powerUpStatIDToConvert,
				secondaryValue = this.convertValue
			}) * this.value;
		}
		public override string GetDescription(PowerUpStatID powerUpStatID)
		{
			string termTranslationSafe = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(this.powerUpStatIDToConvert.ToString()));
			string termTranslationSafe2 = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(this.powerupStatID.ToString()));
			// In the template, {0} is the stat being converted and {1} is the stat that receives
			// it; no numbers are shown.
			string termTranslationSafe3 = TranslationUtil.GetTermTranslationSafe("DynamicConvertStatToStat_ConvertAll").Replace("{0}", termTranslationSafe).Replace("{1}", termTranslationSafe2);
			this.isTranslate = true;
			return termTranslationSafe3;
		}
	}
}
