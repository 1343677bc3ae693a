using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A placement rule of an item: which items it looks for (by id, tag, weapon or not) inside
    /// its mask, and what it grants when they are there (character power-ups, and with
    /// modifyWeapons item power-ups and resolvers). A negated rule grants when no matching item is
    /// inside the mask.
    /// </summary>
    [Serializable]
    public class CombinationRule
    {
        public CombinationEffectType effectType;
        public GridMatchingMask mask = new GridMatchingMask();
        public bool negate;

        [Header("Match")]
        public List<ItemID> matchItems = new List<ItemID>();
        public List<ItemTag> matchTags = new List<ItemTag>();
        public bool matchAllTags;
        public bool matchWeaponsOnly;

        [Header("Effect")]
        public List<Powerup> powerUps = new List<Powerup>();
        public bool modifyWeapons;
        public List<ItemPowerUp> itemPowerUps = new List<ItemPowerUp>();
        public List<DynamicPowerUpResolver> itemDynamicPowerUps = new List<DynamicPowerUpResolver>();
        public EffectEveryFloorType effectEveryFloor;

        /// <summary>
        /// True when the item passes every set condition: a weapon when matchWeaponsOnly, one of
        /// matchItems when listed, and any (or with matchAllTags, every) tag of matchTags when
        /// listed. A rule with no condition matches every item.
        /// </summary>
        public bool Match(InstancedItem item)
        {
            if (item == null || item.ItemData == null)
            {
                return false;
            }

            if (matchWeaponsOnly && !(item.ItemData is InventoryWeaponData))
            {
                return false;
            }

            if (matchItems != null && matchItems.Count > 0 && !matchItems.Contains(item.ItemData.ItemID))
            {
                return false;
            }

            if (matchTags != null && matchTags.Count > 0)
            {
                return matchAllTags ? matchTags.TrueForAll(item.HasTag) : matchTags.Exists(item.HasTag);
            }

            return true;
        }
    }
}
