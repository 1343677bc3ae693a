/*
 * Injects part of one power-up into another effect in two ways. Resolve scales an
 * item-count-by-category result from the stat provider by value. GetInjectValue scales the
 * affected item's own power-up of sourceStatID, optionally only while the hero is stationary. The
 * description chooses a translated template from addItemPowerUp and the condition flags, falling
 * back to descriptionText.
 */
using System;
using NORDEVEX.UI;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/Resolver/DynamicItemPowerUpInjector")]
	public class DynamicItemPowerUpInjector : DynamicPowerUpResolver
	{
		public string descriptionText;
		public PowerUpStatID sourceStatID;
		public DynamicStatID dynamicStatID;
		public bool addItemPowerUp;
		public ItemTag weaponCategory;
		public bool requireCondition;
		public bool requireStationary;
		public bool IsItemCountByCateGory
		{
			get
			{
				return this.dynamicStatID == DynamicStatID.ItemCountByCategory;
			}
		}
		public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
		{
			float num = 0f;
			// Only the item-count-by-category mode yields anything; any other dynamic stat returns
			// 0.
			if (this.IsItemCountByCateGory)
			{
				DynamicPowerup dynamicPowerups = new DynamicPowerup
				{
					weaponCategory = this.weaponCategory
				};
				num = statProvider.SolveDynamicPowerUp(this.dynamicStatID, dynamicPowerups);
			}
			// Example: a solved amount of 3 and a value of 0.1 give 0.3.
			return num * this.value;
		}
		public float GetInjectValue(InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
		{
			// The stationary check runs only when both flags are set, and it reads the movement
			// provider from the shared container.
			if (this.requireCondition && this.requireStationary)
			{
				if (!CoreLifetimeScope.SharedContainer.Resolve<IHeroMovementProvider>().IsStationary)
				{
					return 0f;
				}
			}
			if (affectedInstancedItem.ItemData.powerups != null)
			{
				// Only the first entry in the item data's power-ups with sourceStatID counts; a
				// value of 0.5 on a 20-point power-up injects 10.
				int index = affectedInstancedItem.ItemData.powerups.FindIndex((Powerup x) => x.powerupStatID == this.sourceStatID);
				if (index != -1)
				{
					return affectedInstancedItem.ItemData.powerups[index].value * this.value;
				}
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
			string powerupKey = I2TermsUtility.GetPowerup(this.powerupStatID.ToString());
			string itemStatKey = I2TermsUtility.GetItemStat(this.itemStatID, false);
			Color color = (this.value > 0f) ? uITooltipStyleManifest.colorTextStatBonus : uITooltipStyleManifest.colorPanelTextStatValueNegative;
			string text = "";
			// The value always shows as a percent, so 0.25 reads as +25%. The power-up name wins
			// when both IDs are set; with neither, the slot stays empty.
			if (powerupStatID != PowerUpStatID.None)
			{
				text = string.Format("<color=#{0}>{1}{2}%</color> {3}", new object[]
				{
					RGUtility.ColorToHex(color),
					(this.value > 0f) ? "+" : "",
					this.value * 100f,
					TranslationUtil.GetTermTranslationSafe(powerupKey)
				});
			}
			else if (itemStatID != ItemStatID.None)
			{
				text = string.Format("<color=#{0}>{1}{2}%</color> {3}", new object[]
				{
					RGUtility.ColorToHex(color),
					(this.value > 0f) ? "+" : "",
					this.value * 100f,
					TranslationUtil.GetTermTranslationSafe(itemStatKey)
				});
			}
			if (!this.addItemPowerUp)
			{
				// requireCondition without requireStationary matches no template and falls through
				// to descriptionText.
				if (this.requireCondition)
				{
					if (this.requireStationary)
					{
						string termTranslationSafe3 = TranslationUtil.GetTermTranslationSafe("DynamicItemPowerUpInjector_Condition_Stationary");
						this.isTranslate = true;
						return termTranslationSafe3.Replace("{0}", text);
					}
				}
				else
				{
					string termTranslationSafe4 = TranslationUtil.GetTermTranslationSafe("DynamicItemPowerUpInjector_Not_Condition");
					string termTranslationSafe5 = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(this.sourceStatID.ToString()));
					this.isTranslate = true;
					return termTranslationSafe4.Replace("{0}", text).Replace("{1}", termTranslationSafe5);
				}
			}
			else if (this.IsItemCountByCateGory)
			{
				string termTranslationSafe6 = TranslationUtil.GetTermTranslationSafe("DynamicItemPowerUpInjector_ItemCountByCategory");
				string itemTagTranslateKey = I2TermsUtility.GetItemTag(this.weaponCategory._id, false);
				this.isTranslate = true;
				return termTranslationSafe6.Replace("{0}", text).Replace("{1}", TranslationUtil.GetTermTranslationSafe(itemTagTranslateKey));
			}
			return this.descriptionText;
		}
	}
}
