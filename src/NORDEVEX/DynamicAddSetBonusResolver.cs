/*
 * Carries set-bonus settings instead of a stat value. Resolve yields 0, and callers that see
 * IsDynamicAddSetBonus read the count, effectiveness and affected tags through
 * ResolveDynamicAddSetBonus. The description states a plain increase or reduction by the count,
 * or, when tags are listed, an effectiveness percentage for those tags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/Resolver/DynamicAddSetBonusResolver")]
	public class DynamicAddSetBonusResolver : DynamicPowerUpResolver
	{
		public float bonusEffectiveness;
		public List<ItemTag> affectCategories;

		public override bool IsDynamicAddSetBonus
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
		public override int ResolveDynamicAddSetBonus(out float bonusEffectiveness, out List<ItemTag> affectCategories)
		{
			bonusEffectiveness = this.bonusEffectiveness;
			// Callers get an empty list when none is configured; otherwise they receive this
			// asset's own list instance.
			affectCategories = new List<ItemTag>();
			if (this.affectCategories != null)
			{
				affectCategories = this.affectCategories;
			}
			// The count is value floored, so 2.7 gives 2 and -0.5 gives -1.
			return Mathf.FloorToInt(this.value);
		}

		public override string GetDescription(PowerUpStatID powerUpStatID)
		{
			string result = "";
			// A value of exactly zero selects the reduction wording.
			string key = (double)this.value > 0.0 ? "AddSetBonusResolver_Increases" : "AddSetBonusResolver_Reduces";
			result = TranslationUtil.GetTermTranslationSafe(key);
			result = result.Replace("{0}", Mathf.FloorToInt(this.value).ToString());
			// When any tags are set, the count text is discarded and replaced by the by-tag
			// template.
			if (this.affectCategories != null && this.affectCategories.Count > 0)
			{
				key = "AddSetBonusResolver_Increases_ByTag";
				string text = "";
				for (int i = 0; i < this.affectCategories.Count; i++)
				{
					text = text + TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemTag(this.affectCategories[i]._id.ToString(), false)) + ((i != this.affectCategories.Count - 1) ? ", " : "");
				}
				result = TranslationUtil.GetTermTranslationSafe(key);
				// An effectiveness of 0.25 reads as +25%; zero or negative effectiveness shows the
				// bare floored number with no sign or percent.
				string text2 = string.Format("{0}", Mathf.FloorToInt(this.bonusEffectiveness * 100f));
				if (this.bonusEffectiveness > 0f)
				{
					text2 = "+" + text2 + "%";
				}
				result = result.Replace("{0}", text2);
				result = result.Replace("{1}", text);
			}
			return result;
		}
	}
}
