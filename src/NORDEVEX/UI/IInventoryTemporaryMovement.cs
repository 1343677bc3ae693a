using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// Controller navigation among the spare slots: the selected item, dragging it, and moving
    /// the selection. Implemented by InventoryTemporaryMovement.
    /// </summary>
    public interface IInventoryTemporaryMovement
    {
        bool IsDragging { get; }
        GameObject ItemSelected { get; set; }
        bool OpenContextMenu { get; set; }

        void MoveToIndex(int index, List<PositionShop3DData> list);
        void MoveUp();
        void DelayMove(float delayTime);
        void HighlightItemSelected();
        void PutBackToTemporary();
    }
}
