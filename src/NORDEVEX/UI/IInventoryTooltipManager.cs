/*
 * Interface for inventory tooltips: it resolves a tooltip for item data and exposes lock, drag and
 * context menu state.
 */
using UnityEngine;

namespace NORDEVEX.UI
{
    public interface IInventoryTooltipManager
    {
        ITooltip ResolveTooltip(InventoryItemData itemData);
        /// <summary>
        /// Both parameters are optional, so a bare call passes null and false.
        /// </summary>
        void LockTooltip(GridPlacedItem placedItem = null, bool isLock = false);
        bool CanStartDrag { get; }
        bool IsShowingContextMenu { get; set; }
        bool IsLockTooltip { get; }
        bool IsShowingTooltip { get; set; }
        bool CanActivateContextMenu(GridPlacedItem placedItem);
    }
}
