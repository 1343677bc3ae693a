/*
 * Contract for highlighting items and cells in the armory shop grid. A highlight starts from a
 * placed item, with or without a world position, or is built from a direction, grid origin and
 * item data. It is moved by screen point, grid cell or item, and callers can lock, pin or clear
 * it.
 */
using UnityEngine;
using NORDEVEX.UI;

namespace NORDEVEX
{
    public interface IArmoryShopHighlighter
    {
        void Highlight(GridPlacedItem placedItem, bool isTempItem = false);
        void CreateHighlight(Dir dir, Vector2Int gridOrigin, InventoryItemData itemData, Vector3 position, bool isTempItem = false);
        /// <summary>
        /// Unlike the first overload, isTempItem has no default here, so every caller must pass it.
        /// </summary>
        void Highlight(GridPlacedItem placedItem, Vector3 position , bool isTempItem);
        void Unhighlight();
        void UpdateHighlight(Vector2 screenPoint);
        void UpdateHighlight(Vector2Int gridPosition);
        void UpdateHighlight(GridPlacedItem gridPlacedItem);
        GridPlacedItem CurrentHighlightedItem { get; }
        bool UseCustomHighlightColor { get; set; }
        void RefreshHighlight();
        void LockHighlight(GridPlacedItem placedItem);
        void LockHighlight(bool lockHighlight);
        void UnlockHighlight();
        void Pin(GridPlacedItem placedItem);
        void UnPin();
        void UpdateHighlightCell(Vector2Int gridPosition);
        void ActiveHideTooltip(GridPlacedItem placedItem);
        void UnHighlightObject();
        void OnHighlightCell();
        GameObject HighlightCellObject { get; }
    }
}
