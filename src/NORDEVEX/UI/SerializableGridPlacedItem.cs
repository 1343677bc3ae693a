using System;
using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// Saved form of one placed item: which item, its tier, its grid origin and facing.
    /// </summary>
    [Serializable]
    public class SerializableGridPlacedItem
    {
        public ItemID itemID;
        public ItemRarity tier;
        public Vector2Int origin;
        public Dir direction;
    }
}
