/*
 * Interface for an armory tooltip manager. It returns a tooltip and exposes show, lock, delay,
 * hover and current item state, plus a read-only grid item controller.
 */
using UnityEngine;

namespace NORDEVEX.UI
{
    public interface IArmoryRoomTooltipManager
    {
        ITooltip GetTooltip();
        bool IsShowingTooltip { get; set; }
        bool LockTooltip { get; set; }
        ArmoryPlaceItem CurrentItemData { get; set; }
        ArmoryGridItemController ArmoryGridItemController { get; }
        float DelayShow { get; set; }
        bool MouseEnter { get; set; }
    }
}
