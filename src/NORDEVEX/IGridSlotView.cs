/*
 * Contract for the view of one grid slot: set up from a slot and cell size, then driven through
 * state, tier color and lists of grid positions.
 */
using UnityEngine;

namespace NORDEVEX
{
    public interface IGridSlotView
    {
        public void Setup(NORDEVEX.UI.GridSlot gridSlot, float cellSize);
        void SetState(SlotState state);
        Vector3[] WorldCorners { get; }
        void OnClearPlacedItem();
        void RefreshTransform();
        /// <summary>
        /// Both this and the next method take a list of Vector2Int grid positions.
        /// </summary>
        void ConnectGrid(System.Collections.Generic.List<Vector2Int> gridPositionList);
        void CountAdjacentGrid(System.Collections.Generic.List<Vector2Int> gridPositionList);
        global::InventoryHighlight GetHighlightFrame();
        void SetTierColor(TierScheme.TierColor tierColor);
        void Dispose(); // cleanup
    }
}
