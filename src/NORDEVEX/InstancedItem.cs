using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// One owned or offered copy of an item: its data, its tier, and the state the run gives it
    /// (kills, the power-ups and tags its grid neighbours grant, the floor it was bought on). The
    /// tier is the base tier raised by any tier modifier, capped at the top tier.
    /// </summary>
    public class InstancedItem
    {
        private static int _nextInstanceID = 1;

        private readonly InventoryItemData _itemData;
        private readonly int _instanceID;
        private ItemRarity _baseRarity;
        private int _tierModifier;

        private readonly List<ItemTag> _dynamicTags = new List<ItemTag>();
        private readonly List<TieredDamage> _dynamicTieredDamage = new List<TieredDamage>();
        private List<ItemPowerUp> _powerUps = new List<ItemPowerUp>();
        private List<DynamicPowerUpResolverBase> _dynamicPowerUps = new List<DynamicPowerUpResolverBase>();
        private List<InstancedItem> _components;

        public InstancedItem(InventoryItemData itemData, ItemRarity rarity)
        {
            _itemData = itemData;
            _baseRarity = ClampTier(rarity);
            // Ids start at 1, so 0 and -1 stay free to mean "no item".
            _instanceID = _nextInstanceID++;
        }

        /// <summary>
        /// Unique per instance for the whole session.
        /// </summary>
        public int InstanceID => _instanceID;
        public InventoryItemData ItemData => _itemData;

        /// <summary>
        /// The tier the item was bought or combined to, without placement effects.
        /// </summary>
        public ItemRarity BaseRarity => _baseRarity;

        /// <summary>
        /// Tiers added by placement effects (an up-tier resolver); reset to 0 when none applies.
        /// </summary>
        public int TierModifier
        {
            get => _tierModifier;
            set => _tierModifier = value;
        }

        /// <summary>
        /// The tier the item acts at: BaseRarity plus TierModifier, kept within the tiers.
        /// </summary>
        public ItemRarity Rarity => ClampTier((ItemRarity)((int)_baseRarity + _tierModifier));

        public int KillCount { get; set; }
        public float DamageBonusPerKill { get; set; }

        /// <summary>
        /// Percent taken off the weapon's damage; 25 removes a quarter.
        /// </summary>
        public float DamageReduced { get; set; }

        /// <summary>
        /// The floor (level) the item was acquired on.
        /// </summary>
        public int AcquiredAtFloor { get; set; }

        /// <summary>
        /// Flat damage the weapon adds at its tier (its WeaponDamageBonus stat).
        /// </summary>
        public float DamageBonus
        {
            get
            {
                GetIntrinsicStat(ItemStatID.WeaponDamageBonus, out var value);
                return value;
            }
        }

        /// <summary>
        /// Attack speed percent the weapon adds at its tier (its WeaponAttackSpeedBonus stat).
        /// </summary>
        public float AttackSpeedBonus
        {
            get
            {
                GetIntrinsicStat(ItemStatID.WeaponAttackSpeedBonus, out var value);
                return value;
            }
        }

        /// <summary>
        /// Gold price at the current tier.
        /// </summary>
        public int Price => _itemData.Price(Rarity);

        /// <summary>
        /// Item power-ups the grid last resolved for this item.
        /// </summary>
        public List<ItemPowerUp> PowerUps
        {
            get => _powerUps;
            set => _powerUps = value ?? new List<ItemPowerUp>();
        }

        /// <summary>
        /// Dynamic resolvers the grid last resolved for this item.
        /// </summary>
        public List<DynamicPowerUpResolverBase> DynamicPowerUps
        {
            get => _dynamicPowerUps;
            set => _dynamicPowerUps = value ?? new List<DynamicPowerUpResolverBase>();
        }

        /// <summary>
        /// Tags the item gets from its placement, on top of its data tags.
        /// </summary>
        public List<ItemTag> DynamicTags => _dynamicTags;

        /// <summary>
        /// Damage scalings added by placement, summed onto the weapon's tier damage.
        /// </summary>
        public List<TieredDamage> DynamicTieredDamage => _dynamicTieredDamage;

        public IncreaseSetBonusData IncreaseSetBonusData { get; set; }

        public DynamicSecondaryDamageData DynamicSecondaryDamageData { get; set; }

        /// <summary>
        /// The weapons a composite weapon mounts as; null until InitializeComponents.
        /// </summary>
        public List<InstancedItem> Components => _components;

        public static ItemRarity MaxTier()
        {
            return ItemRarity.Legendary;
        }

        /// <summary>
        /// Raises the base tier by one, up to the top tier.
        /// </summary>
        public void UpTier()
        {
            _baseRarity = ClampTier(_baseRarity + 1);
        }

        public void AddDynamicTag(ItemTag tag)
        {
            if (tag != null && !_dynamicTags.Contains(tag))
            {
                _dynamicTags.Add(tag);
            }
        }

        public void AddDynamicTieredDamage(TieredDamage tieredDamage)
        {
            if (tieredDamage != null)
            {
                _dynamicTieredDamage.Add(tieredDamage);
            }
        }

        /// <summary>
        /// True when the item's data or its placement gives it the tag.
        /// </summary>
        public bool HasTag(ItemTag tag)
        {
            if (tag == null)
            {
                return false;
            }

            return (_itemData != null && _itemData.HasTag(tag)) || _dynamicTags.Contains(tag);
        }

        /// <summary>
        /// Every tag of the item once: data tags, meta tags, then dynamic tags.
        /// </summary>
        public List<ItemTag> ListTag()
        {
            var result = new List<ItemTag>();
            if (_itemData != null)
            {
                AddDistinct(result, _itemData.tags);
                AddDistinct(result, _itemData.metaTags);
            }

            AddDistinct(result, _dynamicTags);
            return result;
        }

        /// <summary>
        /// Localisation keys of the data tags and dynamic tags, for the tooltip subtitle.
        /// </summary>
        public List<string> ListKeyTag()
        {
            var tags = new List<ItemTag>();
            if (_itemData != null)
            {
                AddDistinct(tags, _itemData.tags);
            }

            AddDistinct(tags, _dynamicTags);
            return tags.ConvertAll(tag => I2TermsUtility.GetItemTag(tag.Id));
        }

        /// <summary>
        /// The stat the weapon has by itself at its current tier (its keyed secondary stats).
        /// False, with 0, for a stat the weapon lacks and for items that are not weapons.
        /// </summary>
        public bool GetIntrinsicStat(ItemStatID itemStatID, out float value)
        {
            value = 0f;
            if (_itemData is InventoryWeaponData weaponData)
            {
                return InventoryItemData.GetKeyedTieredValue(weaponData.secondaryStats, Rarity, itemStatID, out value);
            }

            return false;
        }

        /// <summary>
        /// The largest power scaling of the weapon's damage at its tier, placement additions
        /// included; secondary damage from tags is scaled by it. 1 for items that are not weapons.
        /// </summary>
        public float GetMaxDamageScale()
        {
            if (!(_itemData is InventoryWeaponData weaponData))
            {
                return 1f;
            }

            var damage = InventoryItemData.GetTieredDamage(weaponData.damage, Rarity, 0f);
            var strength = damage.strengthScale;
            var dexterity = damage.dexterityScale;
            var magic = damage.magicScale;
            foreach (var dynamicDamage in _dynamicTieredDamage)
            {
                strength += dynamicDamage.strengthScale;
                dexterity += dynamicDamage.dexterityScale;
                magic += dynamicDamage.magicScale;
            }

            return Mathf.Max(strength, Mathf.Max(dexterity, magic));
        }

        /// <summary>
        /// Creates the component weapons of a composite weapon (once), and keeps their tier in
        /// step with this item's.
        /// </summary>
        public void InitializeComponents()
        {
            if (!(_itemData is InventoryWeaponData weaponData) || !weaponData.hasComponent ||
                weaponData.componentData == null || weaponData.componentData.components == null)
            {
                return;
            }

            if (_components == null)
            {
                _components = new List<InstancedItem>();
                foreach (var componentData in weaponData.componentData.components)
                {
                    _components.Add(new InstancedItem(componentData, _baseRarity));
                }
            }

            foreach (var component in _components)
            {
                component._baseRarity = _baseRarity;
                component._tierModifier = _tierModifier;
            }
        }

        private static ItemRarity ClampTier(ItemRarity rarity)
        {
            if (rarity < ItemRarity.Common)
            {
                return ItemRarity.Common;
            }

            return rarity > MaxTier() ? MaxTier() : rarity;
        }

        private static void AddDistinct(List<ItemTag> target, List<ItemTag> source)
        {
            if (source == null)
            {
                return;
            }

            foreach (var tag in source)
            {
                if (tag != null && !target.Contains(tag))
                {
                    target.Add(tag);
                }
            }
        }
    }
}
