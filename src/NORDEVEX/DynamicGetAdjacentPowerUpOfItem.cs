/*
 * Adds to a character stat rather than an item stat: ModifyCharacterStat is true,
 * ResolveCharacterStat does the work, and Resolve gives 0. It finds the configured secondary stat
 * among the affected item's power-ups and passes that power-up's value through the stat provider's
 * shield conversion.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/Resolver/DynamicGetAdjacentPowerUpOfItem")]
	public class DynamicGetAdjacentPowerUpOfItem : DynamicPowerUpResolver
	{
		public PowerUpStatID secondaryStatID;
		public string description;
		public override bool ModifyCharacterStat
		{
			get
			{
				return true;
			}
		}
		public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
		{
			return 0f;
		}
		public override float ResolveCharacterStat(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
		{
			List<Powerup> allPowerUpOfItem = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>().GetAllPowerUpOfItem(affectedInstancedItem);
			// Only the first matching power-up counts; if none matches, the result is 0.
			int index = allPowerUpOfItem.FindIndex((Powerup pU) => pU.powerupStatID == this.secondaryStatID);
			if (index != -1)
			{
				return statProvider.FindMatchingShieldValueConvert(allPowerUpOfItem[index].value);
			}
			return 0f;
		}
		public override string GetDescription(PowerUpStatID powerUpStatID = PowerUpStatID.None)
		{
			// Only shield capacity uses a translated template; any other stat falls back to the
			// raw description field.
			if (this.powerupStatID == PowerUpStatID.ShieldCapacity)
			{
				return TranslationUtil.GetTermTranslationSafe("DynamicGetAdjacentPowerUpOfItem_EnergyShield").Replace("{0}", TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(this.secondaryStatID.ToString())));
			}
			return this.description;
		}
	}
}
