using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// Saved form of an inventory grid: its size, its unlocked cells and its placed items.
    /// </summary>
    [Serializable]
    public class SerializableInventoryData
    {
        public int gridWidth;
        public int gridHeight;
        public List<Vector2Int> unlockedCells = new List<Vector2Int>();
        public List<SerializableGridPlacedItem> items = new List<SerializableGridPlacedItem>();
    }
}
