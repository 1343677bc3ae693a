using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace NORDEVEX
{
    /// <summary>
    /// Data asset of a weapon (or shield): the per-tier stats, the player prefab that attacks, and
    /// the optional component weapons it splits into when mounted.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Inventory/Weapon")]
    public class InventoryWeaponData : InventoryItemData
    {
        /// <summary>
        /// The weapons a composite weapon mounts as, one slot each.
        /// </summary>
        [Serializable]
        public class ComponentData
        {
            public List<InventoryWeaponData> components = new List<InventoryWeaponData>();
        }

        /// <summary>
        /// A value shown in the item description: a fraction of a kind (e.g. fire damage as a
        /// share of the base damage) and how long it lasts.
        /// </summary>
        [Serializable]
        public class CustomDesData
        {
            public CustomDesType type;
            public float value;
            public float duration;
        }

        [Header("Weapon")]
        public AssetReference playerPrefabRef;
        public List<TieredDamage> damage = new List<TieredDamage>();
        public List<TieredDamage> secondaryDamage = new List<TieredDamage>();
        public List<TieredValue> attackSpeed = new List<TieredValue>();
        public List<TieredValue> critChance = new List<TieredValue>();
        public List<TieredValue> critModifier = new List<TieredValue>();
        public List<TieredValue> range = new List<TieredValue>();
        public List<TieredValue> lifeSteal = new List<TieredValue>();
        public List<TieredValue> knockback = new List<TieredValue>();
        public List<TieredValue> areaOfEffect = new List<TieredValue>();
        public List<KeyedTieredValue> secondaryStats = new List<KeyedTieredValue>();
        public List<CustomDesData> customDesDatas = new List<CustomDesData>();

        [Header("Shield")]
        public bool isShieldItem;
        public List<TieredBlockValue> blockValues = new List<TieredBlockValue>();

        [Header("Kill count")]
        public float damageBonusPerKill;
        public float attackSpeedBonusPerKill;

        [Header("Components")]
        public bool hasComponent;
        public ComponentData componentData = new ComponentData();

        /// <summary>
        /// True when the weapon grows with its own kills, so its kill count is worth showing.
        /// </summary>
        public bool IsKillCount()
        {
            return damageBonusPerKill != 0f || attackSpeedBonusPerKill != 0f;
        }
    }
}
