/*
 * Resolver whose character-stat contribution is simply its own value, ignoring the provider and
 * items, so it never depends on the character's state. Resolve adds 0, and GetDescription returns
 * a fixed string instead of a localized one.
 */
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/StaticCharacterStatResolver")]
    public class StaticCharacterStatResolver : DynamicPowerUpResolver
    {
        public override bool ModifyCharacterStat => true;

        public override float ResolveCharacterStat(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider,
            InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            return value;
        }

        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider,
            InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            return 0.0f;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            return "StaticCharacterStatResolver Test";
        }
    }
}
