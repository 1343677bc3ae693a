using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// The item player of a blocking shield: when the hero is hit, the first ready shield is
    /// activated and takes its block value off the damage.
    /// </summary>
    public class StandardShieldPlayer : ItemPlayerBase
    {
        [Inject] private IWeaponStatProvider _weaponStatProvider;

        /// <summary>
        /// The damage this shield takes off a hit, from its tier and the hero's stats.
        /// </summary>
        public float BlockValue
        {
            get
            {
                var item = InstancedItem;
                if (item == null || _weaponStatProvider == null || !(item.ItemData is InventoryWeaponData weaponData))
                {
                    return 0f;
                }

                return _weaponStatProvider.GetShieldBlockValue(weaponData, item.Rarity, item);
            }
        }
    }
}
