/*
 * Contract for inventory highlighting. It matches the armory shop highlighter, but item highlights
 * also take a scale, and a context menu can be switched on or off. A highlight starts from a
 * placed item or is built from direction, origin and item data. It is updated by screen point,
 * cell or item, and can be locked, pinned or cleared.
 */
using UnityEngine;
using NORDEVEX.UI;

namespace NORDEVEX
{
    public interface IInventoryHighlighter
    {
        /// <summary>
        /// Scale is optional here; passing null leaves the scale to the implementation.
        /// </summary>
        void Highlight(GridPlacedItem placedItem, Vector3? scale = null,bool isTempItem = false);
        void CreateHighlight(Dir dir, Vector2Int gridOrigin, InventoryItemData itemData, Vector3 position, Vector3 scale, bool isTempItem = false);
        void Highlight(GridPlacedItem placedItem, Vector3 position , Vector3 scale ,bool isTempItem);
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
        void ActiveContextMenu(bool isActive);
        GameObject HighlightCellObject { get; }
    }
}
