/*
 * Identifies a runtime bonus source by the exact resolver and item objects it came from, so the
 * same resolver on two different items counts as two sources.
 */
namespace NORDEVEX
{
    /// <summary>
    /// A runtime bonus set by a dynamic resolver, for the item it belongs to (null for a
    /// character perk's resolver).
    /// </summary>
    public class BonusPowerUpRuntimeDynamicResolverType : BonusPowerUpRuntimeType
    {
        public DynamicPowerUpResolver dynamicPowerUpResolver;
        public InstancedItem instancedItem;

        public BonusPowerUpRuntimeDynamicResolverType(DynamicPowerUpResolver dynamicPowerUpResolver, InstancedItem instancedItem)
        {
            this.dynamicPowerUpResolver = dynamicPowerUpResolver;
            this.instancedItem = instancedItem;
        }

        public override bool Equals(object obj)
        {
            // References, not contents, decide equality; a null item matches only another null
            // item.
            return obj is BonusPowerUpRuntimeDynamicResolverType other
                   && ReferenceEquals(other.dynamicPowerUpResolver, dynamicPowerUpResolver)
                   && ReferenceEquals(other.instancedItem, instancedItem);
        }

        public override int GetHashCode()
        {
            // RuntimeHelpers.GetHashCode ignores any GetHashCode override, keeping hashes
            // consistent with the reference equality above; a null reference hashes as 0.
            int hash = dynamicPowerUpResolver is null ? 0 : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(dynamicPowerUpResolver);
            int itemHash = instancedItem is null ? 0 : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(instancedItem);
            return hash * 31 + itemHash;
        }
    }
}
