/*
 * Scales the character's gold by the configured value to get a bonus, and builds a tooltip that
 * reads as one unit of the target stat per some amount of gold.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/Resolver/AccumulatedGoldConverter")]
	public class AccumulatedGoldConverter : DynamicPowerUpResolver
	{
		public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
		{
			// A zero or negative value yields no bonus rather than a negative one.
			if (this.value <= 0f)
			{
				return 0f;
			}
			return (float)statProvider.Gold * this.value;
		}
		public override string GetDescription(PowerUpStatID powerUpStatID)
		{
			string termTranslationSafe = TranslationUtil.GetTermTranslationSafe("PowerUp_Converter_Gold");
			string termTranslationSafe2 = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(this.powerupStatID.ToString()));
			string str = termTranslationSafe.Replace("{0}", "1" + Powerup.GetSuffix(powerUpStatID, false) + " " + termTranslationSafe2);
			// Gold per point is the reciprocal of value, rounded, so a value of 0.05 reads as 1
			// per 20.
			string newValue = Mathf.RoundToInt(1f / this.value).ToString();
			string str2 = str.Replace("{1}", newValue);
			this.isTranslate = true;
			return str2;
		}
	}
}
