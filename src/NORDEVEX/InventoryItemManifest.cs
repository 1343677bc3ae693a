using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Every item of the game (loaded from Resources "Manifests/InventoryItemManifest"), with the
    /// shop's tier table and the share of the price an item sells for.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Manifest/InventoryItemManifest")]
    public class InventoryItemManifest : ScriptableObject
    {
        public List<InventoryItemData> items = new List<InventoryItemData>();
        public ItemRarityTable itemRarityTable = new ItemRarityTable();

        [Range(0f, 1f)]
        public float sellPriceRatio = 0.5f;

        public IEnumerable<InventoryItemData> AllItems()
        {
            return items;
        }

        /// <summary>
        /// The item with the id, or null when the manifest has none.
        /// </summary>
        public InventoryItemData GetItem(ItemID itemID)
        {
            return items.Find(x => x != null && x.ItemID == itemID);
        }
    }
}
