/*
 * Contributes no numeric bonus; instead it hands its configured item tag to callers through
 * ResolveDynamicTag, and describes itself by the tag's translated name.
 */
using UnityEngine;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/Resolver/DynamicAddTagResolver")]
	public class DynamicAddTagResolver : DynamicPowerUpResolver
	{
		public ItemTag itemTag;

		public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
		{
			return 0f;
		}
		public override string GetDescription(PowerUpStatID powerUpStatID)
		{
			this.isTranslate = true;
			return TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemTag(this.itemTag._id, false));
		}
		public override ItemTag ResolveDynamicTag()
		{
			return this.itemTag;
		}
	}
}
