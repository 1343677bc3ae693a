/*
 * Pays out gold at level start based on an item's price, while contributing no stat and no
 * description.
 */
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/ItemGoldYielder")]
    public class ItemGoldYielder : DynamicPowerUpResolver
    {
        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            return 0;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            return "";
        }

        public override void OnLevelStart(InstancedItem instancedItem)
        {
            // The int cast truncates toward zero: value 0.15 on a price of 25 gives 3.75, so 3
            // gold.
            float yieldVal = value * instancedItem.Price;

            var actor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();


            actor.AddGold((int)yieldVal);

        }
    }
}
