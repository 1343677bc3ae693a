/*
 * Chooses which entity type a broken object drops. Awake builds one chance table per profile
 * referenced by the rule: the default profile and each selector's profile, keyed by the profile
 * asset. GetRandomType then walks the selectors in order against the hero's current health stats,
 * and rolls the chosen profile's table with a single seeded random source. Attract distance and
 * prop data lookups are forwarded to the EntityPropManifest loaded from Resources in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    public class BreakableDropRuleProcessor : MonoBehaviour, IBreakableEntityProvider
    {
        [SerializeField] private BreakableDropRule rules;
        private URandom _random;
        private Dictionary<BreakableDropProfile, ChancefTable<BreakableEntityType>> _chanceTables;
        private ICharacterStatProvider _characterStatProvider;
        private EntityPropManifest _entityPropManifest;

        private void Awake()
        {
            _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            _entityPropManifest = Resources.Load<EntityPropManifest>("Manifests/EntityPropManifest");
            // Created once and reused by every roll, so successive drops come from one seeded
            // sequence.
            _random = URandom.CreateSeeded();
            _chanceTables = new Dictionary<BreakableDropProfile, ChancefTable<BreakableEntityType>>();
            // The default table is registered first. A selector that reuses the same profile asset
            // overwrites that entry with a table built from the same data.
            _chanceTables[rules.defaultProfile] = BuildChanceTable(rules.defaultProfile);
            foreach (var selector in rules.selectors)
            {
                _chanceTables[selector.profile] = BuildChanceTable(selector.profile);
            }
        }

        private ChancefTable<BreakableEntityType> BuildChanceTable(BreakableDropProfile profile)
        {
            var newTable = new ChancefTable<BreakableEntityType>();
            foreach (var dropRate in profile.chances)
            {
                // Entries are added in the profile's list order, one call per chance entry.
                newTable.AddRange(dropRate.dropChance, dropRate.type);
            }

            return newTable;
        }

        private BreakableDropProfile CurrentMatchingProfile()
        {
            foreach (var selector in rules.selectors)
            {
                if (IsMatch(in selector))
                {
                    return selector.profile;
                }
            }

            return rules.defaultProfile;
        }

        private bool IsMatch(in BreakableDropRule.ProfileSelector selector)
        {
            switch (selector.selectorType)
            {
                case BreakableDropRule.SelectorType.HealthRatioBelow:
                    // The MaxHealth > 0 check avoids dividing by zero. With a zero or negative max
                    // health, this selector never matches.
                    if (_characterStatProvider.MaxHealth > 0 &&
                        (_characterStatProvider.Health / _characterStatProvider.MaxHealth < selector.value))
                    {
                        return true;
                    }

                    break;
            }

            // Any selector type not handled by the switch falls through to no match.
            return false;
        }

        public BreakableEntityType GetRandomType()
        {
            var currentProfile = CurrentMatchingProfile();
            // Every profile CurrentMatchingProfile can return was registered in Awake, so this
            // lookup finds a table as long as the rule's lists are unchanged after Awake.
            return _chanceTables[currentProfile].RollWithinMaxRange(_random);
        }

        public float GetAttractDistance(BreakableEntityType breakableEntityType)
        {
            return _entityPropManifest.GetBreakableEntityTypeData(breakableEntityType).attractDistance;
        }

        public BreakablePropID GetBreakableEntityTypeData(BreakableEntityType breakableEntityType)
        {
            return _entityPropManifest.GetBreakableEntityTypeData(breakableEntityType);
        }
    }
}
