/*
 * Moves part of a weapon's damage scaling from one attribute to another. ResolverTieredDamage
 * reads the affected weapon's tiered damage and returns a new TieredDamage that holds value times
 * the source scale in the target attribute only. Resolve contributes 0, so the effect comes only
 * through that method. The description names both scales using keys from
 * GetKeyPowerupWithScalingType.
 */
using System;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/Resolver/DynamicAddTieredDamage")]
	public class DynamicAddTieredDamageResolver : DynamicPowerUpResolver
	{
		public ScalingType fromScalingType;
		public ScalingType toScalingType;
		public string description;
		public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
		{
			return 0f;
		}
		public TieredDamage ResolverTieredDamage(InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
		{
			// Items whose data is not weapon data get an empty TieredDamage.
			InventoryWeaponData data = affectedInstancedItem.ItemData as InventoryWeaponData;
			if (data != null)
			{
				// The stat provider comes from the shared container rather than a parameter; the
				// multiplier of 1 applies to the item's damage at its rarity.
				TieredDamage tieredDamage = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>().GetTieredDamage(data.damage, affectedInstancedItem.Rarity, 1f);
				float s = 0f;
				// Example: a strength scale of 0.8 and a value of 0.5 give 0.4. An unlisted
				// scaling type leaves the amount at 0.
				switch (this.fromScalingType)
				{
				case ScalingType.StrengthScale:
					s = tieredDamage.strengthScale * this.value;
					break;
				case ScalingType.MagicScale:
					s = tieredDamage.magicScale * this.value;
					break;
				case ScalingType.DexterityScale:
					s = tieredDamage.dexterityScale * this.value;
					break;
				}
				// Only the target field receives the moved amount; the other fields keep their
				// defaults.
				TieredDamage result = new TieredDamage();
				switch (this.toScalingType)
				{
				case ScalingType.StrengthScale:
					result.strengthScale = s;
					break;
				case ScalingType.MagicScale:
					result.magicScale = s;
					break;
				case ScalingType.DexterityScale:
					result.dexterityScale = s;
					break;
				}
				return result;
			}
			return new TieredDamage();
		}
		public override string GetDescription(PowerUpStatID powerUpStatID = PowerUpStatID.None)
		{
			string termTranslationSafe = TranslationUtil.GetTermTranslationSafe("DynamicAddTieredDamageResolver");
			string keyPowerupWithScalingType = this.GetKeyPowerupWithScalingType(this.fromScalingType);
			string keyPowerupWithScalingType2 = this.GetKeyPowerupWithScalingType(this.toScalingType);
			string termTranslationSafe2 = TranslationUtil.GetTermTranslationSafe(keyPowerupWithScalingType);
			string termTranslationSafe3 = TranslationUtil.GetTermTranslationSafe(keyPowerupWithScalingType2);
			// Values above 1 print unchanged, while values of 1 or less print as whole percents,
			// so 0.3 reads as 30%.
			string newValue = string.Format("{0} = {1}%", termTranslationSafe3, ((double)this.value > 1.0) ? this.value : Mathf.RoundToInt(this.value * 100f));
			string result = termTranslationSafe.Replace("{0}", newValue).Replace("{1}", termTranslationSafe2);
			this.isTranslate = true;
			return result;
		}
		/// <summary>
		/// Maps a scaling type to the power-up translation key of the matching stat; an unlisted
		/// type gives an empty key.
		/// </summary>
		private string GetKeyPowerupWithScalingType(ScalingType type)
		{
			string result = "";
			switch (type)
			{
			case ScalingType.StrengthScale:
				return I2TermsUtility.GetPowerup(PowerUpStatID.StrengthScale.ToString());
			case ScalingType.MagicScale:
				return I2TermsUtility.GetPowerup(PowerUpStatID.MagicScale.ToString());
			case ScalingType.DexterityScale:
				return I2TermsUtility.GetPowerup(PowerUpStatID.DexterityScale.ToString());
			}
			return result;
		}
	}
}
