/*
 * Plain serializable container that holds an item identifier, inventory data, an instanced item, a
 * condition flag with a requirement, and a material, with no behavior of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using NORDEVEX.UI;

namespace NORDEVEX
{
    [System.Serializable]
    public class ArmoryShopItemData
    {
        public ItemID itemID;

        public InventoryItemData inventoryItemData;

        public InstancedItem instancedItem;

        public bool haveCondition;
        
        public Requirement requirement;

        public Material lockMaterial;
    }
}
