/*
 * Contributes no stat and no text; GetModifier reports how many rarity steps an item gains from
 * uptier without passing maxRarity.
 */
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/DynamicUpTierResolver")]
    public class DynamicUpTierResolver : DynamicPowerUpResolver
    {

        public ItemRarity maxRarity = ItemRarity.Legendary;
        public int uptier = 1;

        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            return 0;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            return "";
        }

        public int GetModifier(ItemRarity rarity)
        {
            // Works on the enums' underlying values: rarity 2, uptier 1 and maxRarity 3 give 1,
            // rarity 3 gives 0, and a rarity above maxRarity gives a negative result.
            var val = Mathf.Min((int)rarity + uptier, (int)maxRarity) - (int)rarity;
            return val;
        }
    }
}
