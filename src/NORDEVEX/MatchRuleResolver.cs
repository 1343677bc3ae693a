/*
 * Carries a combination rule and a flag as asset data; as a resolver it contributes 0 and an empty
 * description.
 */
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/MatchRuleResolver")]
    public class MatchRuleResolver : DynamicPowerUpResolver
    {
        public CombinationRule matchRule;
        public bool negateAllOtherResolvers;

        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            return 0;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            return "";
        }
    }
}
